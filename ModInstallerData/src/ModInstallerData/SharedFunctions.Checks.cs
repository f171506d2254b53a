using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace ModInstallerData
{
    public partial class SharedFunctions
    {
        private List<BackupListStruct> lastBackups = new List<BackupListStruct>();

        public bool NeedProfileRestore;
        public bool NeedModRestore;
        public bool NeedSaveRestore;
        public bool NeedExeRestore;

        /// <summary>
        /// The saves kept in ModInstallerSavesFC6.bin (saves.xml in its old and new form), keyed by index;
        /// null when there is no saves archive.
        /// </summary>
        public Dictionary<long, SavesEntry> LoadSaves(string profilePath)
        {
            string file = Path.Combine(BaseDir, FCSavesFile);
            if (!File.Exists(file))
            {
                return null;
            }

            Dictionary<long, SavesEntry> saves = new Dictionary<long, SavesEntry>();
            using ZipArchive archive = ZipFile.OpenRead(file);
            ZipArchiveEntry xml = archive.Entries.SingleOrDefault(a => a.FullName.ToLowerInvariant() == "saves.xml");
            if (xml == null)
            {
                return saves;
            }
            XElement root;
            using (Stream stream = xml.Open())
            {
                root = XDocument.Load(stream).Root;
            }

            long index = DateTime.Now.Ticks;
            foreach (XElement item in root.Elements("Save").Reverse())
            {
                SavesEntry save = new SavesEntry();
                if (item.Element("Item") == null)
                {
                    save.Name = item.Attribute("name").Value;
                    save.Index = index++;
                    for (int i = 1; i <= 2; i++)
                    {
                        AddSaveFile(archive, save, savesFiles[i - 1], item.Attribute("changeTime" + i).Value, item.Attribute("file" + i).Value);
                    }
                }
                else
                {
                    save.Name = item.Attribute("Name").Value;
                    save.Index = long.Parse(item.Attribute("Index").Value);
                    foreach (XElement saveItem in item.Elements("Item"))
                    {
                        AddSaveFile(archive, save, saveItem.Attribute("Name").Value, saveItem.Attribute("Time").Value, saveItem.Attribute("ID").Value);
                    }
                }
                saves[save.Index] = save;
            }
            return saves;
        }

        private static void AddSaveFile(ZipArchive archive, SavesEntry save, string name, string time, string id)
        {
            save.Files.Add(name);
            save.Times.Add(time);
            save.Sizes.Add(Helpers.ShowSizekB(archive.GetEntry(id)?.Length ?? 0));
            save.IDs.Add(id);
        }

        /// <summary>
        /// The backups (.rtroBak) the program keeps: game archives beside patch.fat, files of binary packages,
        /// and any in the profile folder or the game's saves folder inside it.
        /// </summary>
        public List<BackupListStruct> ListAllBackups(string profilePath)
        {
            List<BackupListStruct> backups = new List<BackupListStruct>();
            void Add(string dir, BackupKind kind)
            {
                if (dir != "" && Directory.Exists(dir))
                {
                    backups.AddRange(Directory.GetFiles(dir, "*" + RtroBak).Select(b => new BackupListStruct { Backup = b, Original = b.Substring(0, b.Length - RtroBak.Length), Kind = kind }));
                }
            }

            Add(DataDir, BackupKind.Mod);
            if (!string.IsNullOrEmpty(profilePath))
            {
                Add(profilePath, BackupKind.Profile);
                Add(Path.Combine(profilePath, GetLauncherGameID("uplay")), BackupKind.Save);
            }
            foreach (string target in Packages.Where(p => p.Patches.Count > 0).Select(BinaryTarget).Distinct())
            {
                if (File.Exists(target + RtroBak))
                {
                    backups.Add(new BackupListStruct { Backup = target + RtroBak, Original = target, Kind = BackupKind.Exe });
                }
            }
            lastBackups = backups;
            Logging.Write("Backups found: " + backups.Count);
            return backups;
        }

        /// <summary>Sets the Need*Restore flags for the listed backups whose original file is gone.</summary>
        public void CheckMissingDependency()
        {
            List<BackupKind> missing = lastBackups.Where(b => !File.Exists(b.Original)).Select(b => b.Kind).ToList();
            NeedProfileRestore = missing.Contains(BackupKind.Profile);
            NeedModRestore = missing.Contains(BackupKind.Mod);
            NeedSaveRestore = missing.Contains(BackupKind.Save);
            NeedExeRestore = missing.Contains(BackupKind.Exe);
        }

        /// <summary>Game archives that included packages take files from (FromDatFile) and that are missing.</summary>
        public List<string> MissingPaks
        {
            get
            {
                if (DataDir == "")
                {
                    return new List<string>();
                }
                return Packages.Where(p => p.Include && p.Files != null)
                    .SelectMany(p => p.Files)
                    .Select(f => f.FromDatFile.TrimStart('\\'))
                    .Where(f => f != "" && !File.Exists(Path.Combine(DataDir, f.Replace('\\', Path.DirectorySeparatorChar))))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
        }

        /// <summary>FC6's game archives can't be extracted from anything else: the missing ones are logged.</summary>
        public void ExtractAllPaks()
        {
            foreach (string pak in MissingPaks)
            {
                Logging.Write("Game archive is missing and can't be extracted: " + pak);
            }
        }

        /// <summary>Logs the missing files packages name and their replacements.</summary>
        public void GetMissingFilesData()
        {
            foreach (KeyValuePair<string, string> file in PackageMissingFiles)
            {
                Logging.Write("Missing file " + file.Key + " is replaced by " + file.Value);
            }
        }

        /// <summary>The sound bank entries no package changed; FC6 has no sound bank.</summary>
        public static List<string> GetNotModdedSoundBank()
        {
            Logging.Write("No sound bank for this game.");
            return new List<string>();
        }

        public void WriteSoundBankToFile(string path, List<string> bank)
        {
            File.WriteAllLines(path, bank);
        }

        /// <summary>The enemy weapons definition file of another game; FC6 has none.</summary>
        public bool CheckEnemyWeaponsDefFileExists(string dir)
        {
            Logging.Write("No enemy weapons definition file for " + CurrentGame + " in " + dir);
            return false;
        }

        /// <summary>The pre-compiled data of another game; FC6 has none.</summary>
        public bool CheckPreCompExists()
        {
            Logging.Write("No pre-compiled data for " + CurrentGame + ".");
            return false;
        }

        /// <summary>The vanilla XL maps of another game; FC6 has none to restore.</summary>
        public void RestoreAllVanillaXlMaps()
        {
            Logging.Write("No XL maps to restore for " + CurrentGame + ".");
        }
    }
}
