using System.Collections.Generic;

namespace ModInstallerData
{
    /// <summary>One named copy of the game's save files inside the saves archive.</summary>
    public class SavesEntry
    {
        public string Name { get; set; }
        public long Index { get; set; }
        public List<string> Files { get; set; } = new List<string>();
        public List<string> Times { get; set; } = new List<string>();
        public List<string> Sizes { get; set; } = new List<string>();
        public List<string> IDs { get; set; } = new List<string>();
    }

    /// <summary>A backup the program keeps (.rtroBak) and the original it stands for.</summary>
    public struct BackupListStruct
    {
        public string Backup;
        public string Original;
        public BackupKind Kind;
    }

    public enum BackupKind
    {
        Profile,
        Mod,
        Save,
        Exe
    }
}
