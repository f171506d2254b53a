/*
 * Keeps the controls of each option row in four parallel lists. Add appends one item to each list,
 * so index i of every list refers to the same row, provided rows are added only through Add and
 * never removed from one list alone.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace ModInstallerData2
{
    /// <summary>The option rows under the description: one entry per row in each list.</summary>
    public class PackageOptionUI
    {
        public List<ContentControl> PackageOptions { get; } = new List<ContentControl>();
        public List<StackPanel> PackageOptionPanels { get; } = new List<StackPanel>();
        public List<TextBlock> PackageOptionNames { get; } = new List<TextBlock>();
        public List<TextBlock> PackageOptionSelecteds { get; } = new List<TextBlock>();

        public void Add(ContentControl option, StackPanel panel, TextBlock name, TextBlock selected)
        {
            PackageOptions.Add(option);
            PackageOptionPanels.Add(panel);
            PackageOptionNames.Add(name);
            PackageOptionSelecteds.Add(selected);
        }
    }
}
