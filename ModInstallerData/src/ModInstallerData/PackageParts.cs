using System.Collections.Generic;
using System.Linq;

namespace ModInstallerData
{
    public class PackageOption
    {
        public string OptionID { get; set; }
        public string OptionName { get; set; }
        public int OptionInternalID { get; set; }
        public List<string> OptionNames { get; set; } = new List<string>();
        public int OptionSelected { get; set; }

        /// <summary>The value name of the selected index ("" when there are no values).</summary>
        public string SelectedName => OptionSelected >= 0 && OptionSelected < OptionNames.Count ? OptionNames[OptionSelected] : "";
    }

    public class PackageDependency
    {
        public enum DepAction
        {
            Required,
            Selective,
            Conflict
        }

        public DepAction Action { get; set; }

        public string Name { get; set; }

        /// <summary>File names of the packages the dependency names.</summary>
        public List<string> Packages { get; set; } = new List<string>();

        /// <summary>With an Option="ID=index" the dependency applies only while that option has that index.</summary>
        public string OptionID { get; set; }

        public int OptionIndex { get; set; }

        public bool IsAllowedByOption(Package package)
        {
            return OptionID == null || package.Options.Any(o => o.OptionID == OptionID && o.OptionSelected == OptionIndex);
        }
    }

    /// <summary>A Pair of info.xml: Source (in the zip, or in a game archive) written as Target.</summary>
    public class PackageFile
    {
        public string Source { get; set; }
        public string Target { get; set; }
        public string FromDatFile { get; set; } = "";
        public bool UseHD { get; set; }

        /// <summary>With an Option element the pair is used only while option OptionID has index OptionValue.</summary>
        public string OptionID { get; set; }

        public int OptionValue { get; set; }
    }
}
