using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using Gibbed.IO;
using ModInstallerData;

namespace ModInstallerData2
{
    public partial class MainClass
    {
        /// <summary>Shows a message; with yesno a second (NOK) button; returns true for OK.</summary>
        public delegate bool ShowDialog(string header, string desc, string ok = "", bool yesno = false, string nok = "", bool showchoice = false, bool createExtraButton = true, bool loading = false);

        /// <summary>Asks for a text; returns true for OK.</summary>
        public delegate bool ShowInputDialog(string header, string desc, string ok, string nok, out string input);

        /// <summary>Shows a loading dialog (with a cancel button when cancelBtn is given) and returns it; the caller closes it.</summary>
        public delegate Window ShowDialogLoading(string header, string desc, string cancelBtn = "", string cancelHeader = "", string cancelText = "");

        private DateTime packagesLoadTime;

        /// <summary>The MD5 list of the packages: ModifiedFilesFC6\ModifiedFilesFC6.md5 ("hash *file" lines).</summary>
        private void LoadAndParseHashesMD5()
        {
            // the first step of loading: later changes of the packages' folder are reloaded
            packagesLoadTime = DateTime.UtcNow;
            sharedFunctions.AMD5Files.Dict.Clear();
            string dir = sharedFunctions.FCModifiedFiles;
            string md5File = SharedFunctions.BaseDir + dir + "\\" + dir + ".md5";
            if (!File.Exists(md5File))
            {
                Logging.Write("No MD5 list of the packages.");
                return;
            }
            DateTime written = File.GetLastWriteTimeUtc(md5File);
            foreach (KeyValuePair<string, string> hash in LoadAndParseMD5(dir)!)
            {
                sharedFunctions.AMD5Files.Dict[dir + "\\" + hash.Key] = new MD5Storage { Hash = hash.Value, LastEditTime = written };
            }
            Logging.Write("MD5 list of the packages loaded: " + sharedFunctions.AMD5Files.Dict.Count);
        }

        /// <summary>
        /// The record of the packages installed by the last pack (ModInstallerInstalled.bin beside patch.fat).
        /// FC6 installs into the game archive only, so no package file is left to delete.
        /// </summary>
        private void LoadInstalledPackages(List<string> toDeleteFiles)
        {
            string record = (sharedFunctions.FatPath ?? "").Replace(sharedFunctions.FCMainModifyFile + ".fat", "ModInstallerInstalled.bin");
            if (record == "" || !File.Exists(record))
            {
                Logging.Write("No record of installed packages.");
                return;
            }
            try
            {
                using FileStream stream = new FileStream(record, FileMode.Open, FileAccess.Read);
                Logging.Write("Packages installed by the last pack: " + stream.ReadValueS32() + "; files to delete: " + toDeleteFiles.Count);
            }
            catch (Exception e)
            {
                Logging.Write("The record of installed packages can't be read." + SharedFunctions.devNote + e.Message);
            }
        }

        /// <summary>Debug log of the MD5 of every backup and of its original.</summary>
        private void BackupAndRestoreMD5(bool onlyBackups)
        {
            foreach (BackupListStruct backup in sharedFunctions.ListAllBackups(profilePath))
            {
                Logging.Write("Backup " + backup.Backup + ": " + SharedFunctions.GetMD5(backup.Backup));
                if (!onlyBackups && File.Exists(backup.Original))
                {
                    Logging.Write("Original " + backup.Original + ": " + SharedFunctions.GetMD5(backup.Original));
                }
            }
        }

        /// <summary>Puts back from its backup every original file that is gone (with restoreMissing), else logs it.</summary>
        private void BackupAndRestore(bool restoreMissing)
        {
            foreach (BackupListStruct backup in sharedFunctions.ListAllBackups(profilePath).Where(b => !File.Exists(b.Original)))
            {
                if (restoreMissing)
                {
                    File.Copy(backup.Backup, backup.Original);
                    Logging.Write("Restored missing " + backup.Original + " from its backup.");
                }
                else
                {
                    Logging.Write("Original of " + backup.Backup + " is missing.");
                }
            }
        }

        /// <summary>Copying the configuration textures of another game; FC6 has none.</summary>
        private void ConfigurationTexturesOutlierCopy()
        {
            Logging.Write("No configuration textures to copy for " + sharedFunctions.CurrentGame + ".");
        }

        /// <summary>A package whose category is unknown goes to the uncategorized one ("0").</summary>
        private void VerifyPackagesCategories()
        {
            foreach (Package package in sharedFunctions.Packages)
            {
                if (!categories.Any(c => c.ID == package.Category || c.Name == package.OwnCategory))
                {
                    Logging.Write("Unknown category " + package.Category + " of " + package.Filename);
                    package.Category = "0";
                }
            }
        }

        /// <summary>After loading: states, the list and the conflict button.</summary>
        private void RefreshPackages(bool updateList, bool verify)
        {
            if (verify)
            {
                sharedFunctions.VerifySelectedPackages();
            }
            if (updateList)
            {
                UpdateList();
            }
            ShowConflictingPackages(true);
        }

        /// <summary>
        /// Packages dropped into ModifiedFilesFC6 while the list was loading: the watcher started after them,
        /// so they are handed to it as a change of the newest package file.
        /// </summary>
        private void ReloadModifiedPackages()
        {
            string dir = SharedFunctions.BaseDir + sharedFunctions.FCModifiedFiles;
            FileInfo? newest = new DirectoryInfo(dir).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
            if (newest != null && Directory.GetLastWriteTimeUtc(dir) > packagesLoadTime)
            {
                Logging.Write("Packages changed while loading.");
                OnModifiedFilesDirChanged(this, new FileSystemEventArgs(WatcherChangeTypes.Changed, dir, newest.Name));
            }
        }

        /// <summary>Shows the saves screen, the same way the SAVES button does.</summary>
        private void ViewSave()
        {
            savesButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        /// <summary>Deletes a download folder of the updater with everything in it.</summary>
        private void DeleteAPFromDir(string dir)
        {
            try
            {
                Directory.Delete(dir, true);
                Logging.Write("Deleted " + dir);
            }
            catch (Exception e)
            {
                Logging.Write("Can't delete " + dir + SharedFunctions.devNote + e);
            }
        }
    }
}
