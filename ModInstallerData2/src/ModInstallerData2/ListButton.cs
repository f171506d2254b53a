using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ModInstallerData2
{
    /// <summary>States of a list button: ButtonState takes these values.</summary>
    public static class LBState
    {
        public const int Nothing = 0;
        public const int Selected = 1;
        public const int Conflict = 2;
    }

    /// <summary>One row of a list (packages, categories, languages, wiki pages, saves); the styles recolour it by ButtonState.</summary>
    public class ListButton : INotifyPropertyChanged
    {
        private string buttonContent = "";
        private string buttonID = "";
        private int buttonState;
        private Style? buttonStyle;
        private bool buttonIsCollapsed;
        private string buttonOtherData = "";

        public event PropertyChangedEventHandler? PropertyChanged;

        public string ButtonContent { get => buttonContent; set => Set(ref buttonContent, value); }
        public string ButtonID { get => buttonID; set => Set(ref buttonID, value); }
        public int ButtonState { get => buttonState; set => Set(ref buttonState, value); }
        public Style? ButtonStyle { get => buttonStyle; set => Set(ref buttonStyle, value); }
        public bool ButtonIsCollapsed { get => buttonIsCollapsed; set => Set(ref buttonIsCollapsed, value); }
        public string ButtonOtherData { get => buttonOtherData; set => Set(ref buttonOtherData, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>A category of the package list (from config.xml or a package's OwnCategory).</summary>
    public class Category
    {
        public string ID { get; set; } = "";
        public int ListID { get; set; }
        public string Name { get; set; } = "";
        public bool IsCollapsed { get; set; }
    }
}
