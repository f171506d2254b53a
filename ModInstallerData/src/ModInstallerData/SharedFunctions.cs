/*
 * Holds Far Cry 6's file names and paths, the package list with the user's choices, and general
 * helpers for files and checks. ParseJson loads every package archive into Packages, applying
 * saved include and option choices. VerifySelectedPackages then marks conflicts and sets
 * EnablePack. Pack, in the other part of the class, reads Packages, FatPath, DataDir and RtroBak
 * to build the archives. The remaining helpers clear folders, hash files, check XML declarations
 * and test write access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace ModInstallerData
{
    /// <summary>
    /// The game-side work of the installer for one game: its files and folders, the packages, packing and checks.
    /// </summary>
    public partial class SharedFunctions
    {
        /// <summary>Folder of the program, ending with a separator.</summary>
        public static string BaseDir = "";

        /// <summary>
        /// Placed between a log message and exception text to mark the technical part.
        /// </summary>
        public static string devNote = " [DEV NOTE] ";

        /// <summary>Set by the loading dialog's cancel button; packing and updating stop at the next step.</summary>
        public static bool cancelPacking;

        /// <summary>
        /// Set once by the constructor; the no-op steps use it in their log lines.
        /// </summary>
        public readonly GameType CurrentGame;

        /// <summary>
        /// Printed in the credits entry Pack writes.
        /// </summary>
        private readonly string version;

        public string FCExe = "FarCry6.exe";
        public string FCVer = "Far Cry 6";
        public string FCShortCode = "FC6";
        public string FCShortCodeUpd = "FC6";
        public string FCDataPath = "data_final\\pc\\";
        public string FCMainModifyFile = "patch";
        public string FCModifiedFiles = "ModifiedFilesFC6";
        public string FCSettingsFileBase = "SettingsFC6";
        public string FCSettingsFile = "SettingsFC6";
        public string FCSavesFile = "ModInstallerSavesFC6.bin";
        public string MIExe = "FC6ModInstaller";
        /// <summary>
        /// Appended to a full path (.fat, .dat or binary) to name its backup.
        /// </summary>
        public string RtroBak = ".rtroBak";
        /// <summary>
        /// The leading backslash is trimmed by Pack before combining with DataDir.
        /// </summary>
        public string HDFileName = "\\patch_hd.fat";
        public string[] savesFiles = { "1.save", "2.save", "3.save" };

        /// <summary>The game's patch.fat (data_final\pc\patch.fat), as chosen by the user.</summary>
        public string FatPath = "";

        /// <summary>
        /// After ParseJson or VerifyPackages, each package's ID equals its index here.
        /// </summary>
        public List<Package> Packages = new List<Package>();
        /// <summary>
        /// The user's include choice by package file name; used by ParseJson unless it is told to
        /// ignore saved choices.
        /// </summary>
        public Dictionary<string, bool> IncludeFile = new Dictionary<string, bool>();
        /// <summary>
        /// By package file name, then by OptionID, the selected option index.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> IncludeFileOption = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Reset to true and cleared by VerifySelectedPackages when any included package is in
        /// conflict.
        /// </summary>
        public bool EnablePack = true;
        public MD5Files AMD5Files = new MD5Files();
        /// <summary>
        /// Filled by Pack with the names of packages whose Replaces set the same field; a name may
        /// appear many times.
        /// </summary>
        public List<string> ConfigIDCheckerDuplicated = new List<string>();

        // Steps other games reach; FC6 keeps them empty.
        public string ReplaceMissingFilePath = "";
        public Dictionary<string, string> PackageMissingFiles = new Dictionary<string, string>();
        public Dictionary<string, string> MissingHash = new Dictionary<string, string>();
        public int PkgAmountWithModPath;
        public string fileToDelete = "";

        public SharedFunctions(string version, GameType currentGame)
        {
            this.version = version;
            CurrentGame = currentGame;
        }

        /// <summary>
        /// Only its subfolders are removed by ClearBackupDir.
        /// </summary>
        public string modBackupPath => Path.Combine(BaseDir, "Backups");

        /// <summary>Folder of the game archives (beside patch.fat); "" while no patch file is chosen.</summary>
        public string DataDir => string.IsNullOrEmpty(FatPath) ? "" : Path.GetDirectoryName(FatPath);

        public void ConsolePrint(string text)
        {
            Console.WriteLine(text);
        }

        public void PrintLoadedPackages()
        {
            foreach (Package package in Packages)
            {
                ConsolePrint(package.ID + ": " + package.Name + " (" + package.Filename + ")" + (package.Include ? " [included]" : ""));
            }
            Logging.Write("Loaded packages: " + Packages.Count);
        }

        /// <summary>Reads every package archive of the ModifiedFilesFC6 folder into Packages.</summary>
        public void ParseJson(bool disableUserSelectedPackages, List<string> toDeleteFiles)
        {
            // Packages are read only from BaseDir\ModifiedFilesFC6; a missing folder leaves
            // Packages as it was.
            string dir = Path.Combine(BaseDir, FCModifiedFiles);
            if (!Directory.Exists(dir))
            {
                Logging.Write("Folder of packages is missing: " + dir);
                return;
            }

            // Only these extensions count as package archives; other files in the folder are
            // ignored.
            string[] extensions = { ".a3", ".a1", ".a2", ".a4", ".a5", ".bf" };
            // Sorted case-insensitively so package IDs follow file names the same way on every
            // run.
            foreach (string file in Directory.GetFiles(dir).Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                Package package;
                try
                {
                    package = Package.Load(file, FCModifiedFiles, CurrentGame);
                }
                catch (Exception e)
                {
                    // An unreadable package is still listed, named by its file and marked Ignore,
                    // so it shows up instead of vanishing.
                    Logging.Write("Package can't be read: " + file + devNote + e.Message);
                    package = new Package { Name = Path.GetFileName(file), Filename = Path.GetFileName(file), File = FCModifiedFiles + "\\" + Path.GetFileName(file), Internal_ModifiedFilesDir = FCModifiedFiles, Ignore = true };
                }

                package.Include = !disableUserSelectedPackages && IncludeFile.TryGetValue(package.Filename, out bool include) ? include : package.DefaultInclude;
                // Saved option indexes are used only when in range; out-of-range ones keep the
                // package's own selection.
                if (!disableUserSelectedPackages && IncludeFileOption.TryGetValue(package.Filename, out Dictionary<string, int> options))
                {
                    foreach (PackageOption option in package.Options)
                    {
                        if (options.TryGetValue(option.OptionID, out int selected) && selected >= 0 && selected < option.OptionNames.Count)
                        {
                            option.OptionSelected = selected;
                        }
                    }
                }
                package.ID = Packages.Count;
                // The ID set just before equals this index.
                Packages.Add(package);
            }

            // Names are relative to the package folder; names with no file are passed over.
            foreach (string file in toDeleteFiles)
            {
                string path = Path.Combine(dir, file);
                if (File.Exists(path))
                {
                    File.Delete(path);
                    Logging.Write("Deleted package file " + path);
                }
            }
            Logging.Write("Read " + Packages.Count + " package files.");
        }

        /// <summary>Packages in .ini form: FC6 has none, all its packages are archives.</summary>
        public void ParseIni()
        {
            Logging.Write("No ini packages for " + CurrentGame + ".");
        }

        /// <summary>Package IDs become their indexes in Packages (the list shows them by ID).</summary>
        public void VerifyPackages()
        {
            // Renumbers after the list changes so IDs match positions again.
            for (int i = 0; i < Packages.Count; i++)
            {
                Packages[i].ID = i;
            }
        }

        /// <summary>
        /// States of the packages: 0 not included, 1 included, 2 included but in conflict with the rules
        /// (OnlyOne, Conflict, Required (all), Selective (any)). Packing is enabled while none is in conflict.
        /// </summary>
        public void VerifySelectedPackages()
        {
            // Dependencies name packages by file name, matched case-insensitively.
            HashSet<string> included = new HashSet<string>(Packages.Where(p => p.Include).Select(p => p.Filename), StringComparer.OrdinalIgnoreCase);
            // Reset on each call, so clearing a conflict re-enables packing.
            EnablePack = true;
            foreach (Package package in Packages)
            {
                package.State = package.Include ? 1 : 0;
                // Excluded packages keep state 0 and are never checked.
                if (!package.Include)
                {
                    continue;
                }

                // For example, A with OnlyOne {"x"} and B with {"x","y"}, both included, put both
                // A and B in conflict.
                bool conflict = package.OnlyOne.Count > 0 &&
                                Packages.Any(p => p != package && p.Include && p.OnlyOne.Intersect(package.OnlyOne).Any());
                foreach (PackageDependency dep in package.Dependencies ?? new List<PackageDependency>())
                {
                    // A dependency the package's selected options turn off is ignored.
                    if (!dep.IsAllowedByOption(package))
                    {
                        continue;
                    }
                    // Conflict fails if any listed package is included, Required unless all are,
                    // and any other action unless at least one is. For example, Required [a, b]
                    // with only a included is a conflict.
                    conflict |= dep.Action switch
                    {
                        PackageDependency.DepAction.Conflict => dep.Packages.Any(included.Contains),
                        PackageDependency.DepAction.Required => !dep.Packages.All(included.Contains),
                        _ => !dep.Packages.Any(included.Contains)
                    };
                }

                if (conflict)
                {
                    package.State = 2;
                    EnablePack = false;
                }
            }
        }

        public void ClearTempDir(string dir)
        {
            if (Directory.Exists(dir))
            {
                // Only files are deleted; the folder tree stays.
                DeleteFiles(new DirectoryInfo(dir));
            }
        }

        /// <summary>Removes the folders inside the backup folder (the updater's backups of earlier versions).</summary>
        public void ClearBackupDir()
        {
            if (!Directory.Exists(modBackupPath))
            {
                return;
            }
            // Only subfolders are removed, with loose files kept; a folder that can't be deleted
            // is logged and the loop goes on.
            foreach (DirectoryInfo dir in new DirectoryInfo(modBackupPath).GetDirectories())
            {
                try
                {
                    dir.Delete(true);
                }
                catch (Exception e)
                {
                    Logging.Write("Can't delete " + dir.FullName + devNote + e.Message);
                }
            }
        }

        /// <summary>Deletes the files in the folder and its subfolders.</summary>
        public void DeleteFiles(DirectoryInfo dir)
        {
            // Files in all subfolders are included; each failure is logged and the rest are still
            // tried.
            foreach (FileInfo file in dir.GetFiles("*", SearchOption.AllDirectories))
            {
                try
                {
                    file.Delete();
                }
                catch (Exception e)
                {
                    Logging.Write("Can't delete " + file.FullName + devNote + e.Message);
                }
            }
        }

        /// <summary>MD5 of a file in lower-case hex, as md5 lists write it.</summary>
        public static string GetMD5(string path)
        {
            using FileStream stream = File.OpenRead(path);
            // Lower-case hex, matching how md5 lists write it.
            return Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
        }

        public string CalculateMD5File(string path, bool lowerCase = false)
        {
            string hash = GetMD5(path);
            // Upper case unless lowerCase is asked for.
            return lowerCase ? hash : hash.ToUpperInvariant();
        }

        public void CheckXMLDeclaration(XDocument doc, string fileName)
        {
            // Problems are only logged; the document is not changed or rejected.
            if (doc.Declaration == null)
            {
                Logging.Write(fileName + ": XML has no declaration.");
            }
            else if (!string.Equals(doc.Declaration.Encoding, "utf-8", StringComparison.OrdinalIgnoreCase))
            {
                Logging.Write(fileName + ": XML encoding is " + doc.Declaration.Encoding + ", expected utf-8.");
            }
        }

        /// <summary>True when the program may write beside itself and beside the game archives.</summary>
        public bool WritePermission()
        {
            // Empty or missing folders are skipped, so with no patch file chosen only BaseDir is
            // tested.
            foreach (string dir in new[] { BaseDir, DataDir }.Where(d => d != "" && Directory.Exists(d)))
            {
                try
                {
                    string test = Path.Combine(dir, "ModInstallerWriteTest.tmp");
                    File.WriteAllText(test, "");
                    File.Delete(test);
                }
                catch (Exception e)
                {
                    Logging.Write("No write permission in " + dir + devNote + e.Message);
                    // The first folder that can't be written ends the test with false.
                    return false;
                }
            }
            return true;
        }

        /// <summary>The game's folder inside the profile (savegames) folder: FC6 keeps its id with every launcher.</summary>
        public string GetLauncherGameID(string platform)
        {
            // The same value is returned for every platform.
            return "5266";
        }

        /// <summary>Removes the record of the installed packages beside patch.fat.</summary>
        public void InstalledPackagesOps()
        {
            // Lives beside patch.fat; with no patch file chosen, nothing is done.
            string record = Path.Combine(DataDir, "ModInstallerInstalled.bin");
            if (DataDir != "" && File.Exists(record))
            {
                File.Delete(record);
                Logging.Write("Removed the record of installed packages.");
            }
        }
    }
}
