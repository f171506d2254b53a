/*
 * Handles several jobs of the installer's main window. It loads rotating loading-screen texts from
 * config and cycles embedded background images. It moves older settings, save and modified-file
 * names to game-specific names. It runs a self-updater, which compares local files with a remote
 * MD5 manifest, downloads zips, backs up the old files, extracts replacements and then exits the
 * process. It also runs the wiki and saves panels, which build bracket-tag descriptions and hand
 * them to ParseDescription. The methods share instance and static state such as loadingTexts,
 * loadingTextsShown, backgroundImageID, wikiPages, saves, updaterFile, progressValue and the
 * static SharedFunctions.cancelPacking flag. LoadingTextsLoad must fill loadingTexts before
 * LoadingTextSelect returns anything but its input, and WikiLoadPages must fill wikiPages before
 * WikiParseDescription runs.
 */
using System;
using System.Collections.Generic;
using ModInstallerData;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Resources;
using TheArtOfDev.HtmlRenderer.WPF;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Net.Http;
using System.Xml.Linq;
using System.IO.Compression;
using System.Linq;
using System.Globalization;

namespace ModInstallerData2 {
    public partial class MainClass {
        /// <summary>
        /// Fills loadingTexts from the config section for the current game. Each text gets a
        /// sequential integer key starting at 0, so LoadingTextSelect can index it with a random
        /// number in [0, Count).
        /// </summary>
        private void LoadingTextsLoad() {
            string name = "";

            // These checks are independent, but at most one can match. A game not listed here
            // leaves name empty, so the element looked up becomes plain "FC".
            if (sharedFunctions.CurrentGame == GameType.FC3)
                name = "3";
            if (sharedFunctions.CurrentGame == GameType.FC4)
                name = "4";
            if (sharedFunctions.CurrentGame == GameType.FC5)
                name = "5";
            if (sharedFunctions.CurrentGame == GameType.FCND)
                name = "ND";
            if (sharedFunctions.CurrentGame == GameType.FC6)
                name = "6";

            // Running key for loadingTexts. Entries are added in document order, so key 0 is the
            // first LoadingText element.
            int i = 0;
            // For FC5 this reads LoadingTexts/FC5/LoadingText, and for FCND it reads
            // LoadingTexts/FCND/LoadingText.
            var configs = Config.GetConfig("LoadingTexts").Element("FC" + name).Elements("LoadingText");
            if (configs != null)
                foreach (var configElement in configs) {
                    string text = configElement.Value;
                    // An element with no inner text falls back to a localized string looked up by
                    // its stringID attribute. int.Parse throws if that attribute is not a whole
                    // number.
                    if (text == null || text == "")
                        text = Languages.GetString(int.Parse(configElement.Attribute("stringID").Value));
                    loadingTexts.Add(i, text);
                    i++;
                }
        }

        /// <summary>
        /// Returns a random loading text without repeats until every text has been shown once, then
        /// starts a new round. With no texts loaded it returns the caller's own string unchanged.
        /// </summary>
        public static string LoadingTextSelect(string orig) {
            if (!loadingTexts.Any())
                return orig;

            // A new Random is created on every call, and it is used only for the index draws
            // below.
            Random r = new Random();
            int i = r.Next(0, loadingTexts.Count);

            // Clearing the history once every index is used is what lets the loop below end.
            // Example with 3 texts: after 0, 2 and 1 have been shown the count is 3, the list is
            // cleared, and any index may follow.
            if (loadingTextsShown.Count == loadingTexts.Count)
                loadingTextsShown.Clear();

            // Redraws until it hits an index not yet shown this round. With shown {0,2} out of 3,
            // it loops until it draws 1.
            while (loadingTextsShown.Contains(i))
                i = r.Next(0, loadingTexts.Count);

            loadingTextsShown.Add(i);
            return loadingTexts[i];
        }

        /// <summary>
        /// Despite the name, this steps through the game's background list in order, using
        /// backgroundImageID as a 1-based position that advances after each call. Values of 100 or
        /// more pin one image: the position is id/100 and the stored id is not advanced. It expects
        /// backgroundImageID to be at least 1.
        /// </summary>
        private void RandomBackground() {
            string[] images = new string[] { };

            if (sharedFunctions.CurrentGame == GameType.FC5)
                images = new string[] {
                    "tx_mainmenu_fc5_e.jpg",
                    "tx_mainmenu_fc5_john.jpg",
                    "tx_mainmenu_fc5_spreadeagle.jpg",
                    "tx_mainmenu_fc5_faith.jpg",
                    "tx_mainmenu_fc5_bliss.jpg",
                    "tx_mainmenu_fc5_prison.jpg",
                    "tx_mainmenu_fc5_jacob.jpg",
                    "tx_mainmenu_fc5_vetcenter.jpg",
                    "tx_mainmenu_fc5_wolfsden.jpg"
                };

            if (sharedFunctions.CurrentGame == GameType.FCND)
                images = new string[] {
                    "tx_mainmenu_fcnd_e.jpg",
                    "tx_mainmenu_fcnd_train.jpg",
                    "tx_mainmenu_fcnd_25.jpg",
                    "tx_mainmenu_fcnd_ch01.jpg",
                    "tx_mainmenu_fcnd_canyon_c2.jpg",
                    "tx_mainmenu_fcnd_canyon_h2.jpg",
                    "tx_mainmenu_fcnd_ch02.jpg",
                    "tx_mainmenu_fcnd_coast_c2.jpg",
                    "tx_mainmenu_fcnd_coast_c7.jpg",
                    "tx_mainmenu_fcnd_ch03.jpg",
                    "tx_mainmenu_fcnd_swamp_c2.jpg",
                    "tx_mainmenu_fcnd_swamp_c7.jpg",
                    "tx_mainmenu_fcnd_swamp_h2.jpg",
                    "tx_mainmenu_fcnd_homebase_03.jpg",
                    "tx_mainmenu_fcnd_end.jpg"
                };

            // nseq marks the pinned mode, where the id is scaled by 100 and must be restored after
            // loading.
            bool nseq = false;
            if (backgroundImageID >= 100)
            {
                // Integer division gives the position, so 300 (or 350) selects position 3.
                // Restoring it later yields 300 either way.
                backgroundImageID /= 100;
                nseq = true;
            }

            // Wraps past the end of the list. With the 9 FC5 images, id 10 becomes 1. In pinned
            // mode 1200 becomes 12 and then 1, and the stored id becomes 100.
            if (backgroundImageID > images.Length)
                backgroundImageID = 1;

            Assembly assembly = GetType().Assembly;
            // The resource name is the assembly name plus ".Resources.Backgrounds." plus the file
            // name. GetManifestResourceStream returns null when no resource has that exact name.
            Stream s = assembly.GetManifestResourceStream(assembly.GetName().Name + ".Resources.Backgrounds." + images[backgroundImageID - 1]);
            BitmapImage img = new BitmapImage();
            // Setting StreamSource between BeginInit and EndInit is the required BitmapImage
            // initialization pattern.
            img.BeginInit();
            img.StreamSource = s;
            img.EndInit();
            backgroundImage.Source = img;

            // Pinned mode scales the id back up and skips the increment, so the same image is
            // shown on every call.
            if (nseq) {
                backgroundImageID *= 100;
                return;
            }

            // Advances to the next image for the following call, and the wrap check above brings
            // it back to 1.
            backgroundImageID++;
        }

        /// <summary>
        /// Copies the old FC5 and ND settings and save files to game-specific names, and renames
        /// the old modified-file folders. Every step checks that the new name does not exist yet,
        /// so running it again does nothing. Settings and save files are copied and the originals
        /// stay; folders are moved.
        /// </summary>
        private void MigrateOldFileNames() {
            if (sharedFunctions.CurrentGame == GameType.FC5) {
                if (File.Exists(SharedFunctions.BaseDir + "Settings.xml")
                    && !File.Exists(SharedFunctions.BaseDir + "SettingsFC5.xml")) {
                    File.Copy(SharedFunctions.BaseDir + "Settings.xml", SharedFunctions.BaseDir + "SettingsFC5.xml");
                }

                if (File.Exists(SharedFunctions.BaseDir + "ModInstallerSaves.bin")
                    && !File.Exists(SharedFunctions.BaseDir + "ModInstallerSavesFC5.bin")) {
                    File.Copy(SharedFunctions.BaseDir + "ModInstallerSaves.bin", SharedFunctions.BaseDir + "ModInstallerSavesFC5.bin");
                }

                DirectoryInfo d = new DirectoryInfo(SharedFunctions.BaseDir);
                // The pattern needs an underscore right after "ModifiedFiles", so folders already
                // renamed to ModifiedFilesFC5_x do not match again.
                foreach (DirectoryInfo dr in d.GetDirectories("ModifiedFiles_*")) {
                    // Example: ModifiedFiles_abc becomes ModifiedFilesFC5_abc.
                    string n = dr.Name.Replace("ModifiedFiles_", "ModifiedFilesFC5_");
                    if (!Directory.Exists(dr.Parent.FullName + "\\" + n)) {
                        string o = dr.Name;
                        dr.MoveTo(dr.Parent.FullName + "\\" + n);
                        // The checksum file inside the folder is named after the folder, so it is
                        // renamed to match, for example ModifiedFiles_abc.md5 becoming
                        // ModifiedFilesFC5_abc.md5. If this fails it is only logged, and the
                        // folder move above has already happened.
                        try {
                            File.Move(SharedFunctions.BaseDir + n + "\\" + o + ".md5",
                                SharedFunctions.BaseDir + n + "\\" + n + ".md5");
                        } catch (Exception ex) {
                            Logging.Write(SharedFunctions.devNote + ex.ToString());
                        }
                    }
                }
                // The folder without a suffix is handled separately, because the wildcard above
                // only matches names with an underscore.
                if (Directory.Exists(SharedFunctions.BaseDir + "ModifiedFiles")
                    && !Directory.Exists(SharedFunctions.BaseDir + "ModifiedFilesFC5")) {
                    Directory.Move(SharedFunctions.BaseDir + "ModifiedFiles", SharedFunctions.BaseDir + "ModifiedFilesFC5");
                }
            }

            // Mirrors the FC5 branch: files with the "ND" suffix become "FCND", and
            // ModifiedFilesND_x folders become ModifiedFilesFCND_x. The pattern does not match
            // names that were already renamed.
            if (sharedFunctions.CurrentGame == GameType.FCND) {
                if (File.Exists(SharedFunctions.BaseDir + "SettingsND.xml")
                    && !File.Exists(SharedFunctions.BaseDir + "SettingsFCND.xml")) {
                    File.Copy(SharedFunctions.BaseDir + "SettingsND.xml", SharedFunctions.BaseDir + "SettingsFCND.xml");
                }

                if (File.Exists(SharedFunctions.BaseDir + "ModInstallerSavesND.bin")
                    && !File.Exists(SharedFunctions.BaseDir + "ModInstallerSavesFCND.bin")) {
                    File.Copy(SharedFunctions.BaseDir + "ModInstallerSavesND.bin", SharedFunctions.BaseDir + "ModInstallerSavesFCND.bin");
                }

                DirectoryInfo d = new DirectoryInfo(SharedFunctions.BaseDir);

                foreach (DirectoryInfo dr in d.GetDirectories("ModifiedFilesND_*")) {
                    string n = dr.Name.Replace("ModifiedFilesND_", "ModifiedFilesFCND_");
                    if (!Directory.Exists(dr.Parent.FullName + "\\" + n)) {
                        string o = dr.Name;
                        dr.MoveTo(dr.Parent.FullName + "\\" + n);
                        try {
                            File.Move(SharedFunctions.BaseDir + n + "\\" + o + ".md5",
                                SharedFunctions.BaseDir + n + "\\" + n + ".md5");
                        } catch (Exception ex) {
                            Logging.Write(SharedFunctions.devNote + ex.ToString());
                        }
                    }
                }
                if (Directory.Exists(SharedFunctions.BaseDir + "ModifiedFilesND")
                    && !Directory.Exists(SharedFunctions.BaseDir + "ModifiedFilesFCND")) {
                    Directory.Move(SharedFunctions.BaseDir + "ModifiedFilesND", SharedFunctions.BaseDir + "ModifiedFilesFCND");
                }
            }
        }

        /// <summary>
        /// Runs in two modes. With onlyInform true it quietly fetches the changelog and reveals
        /// updBtn on the first differing file. With onlyInform false it asks for confirmation, then
        /// on a worker thread downloads zips, backs up the old files, extracts the new ones and
        /// prunes extra files. The completion handler reports the result and ends the process,
        /// unless the user cancelled.
        /// </summary>
        public void Updater(bool onlyInform, Button updBtn) {
            Logging.Write("Checking for new updates...");

            Window loadingWindow = null;

            // Only a manual update asks for confirmation and locks the UI. In inform mode
            // loadingWindow stays null, and the completion handler never touches it.
            if (!onlyInform) {
                Logging.Write("User clicked to the button.");
                bool res = showDialog(Languages.GetString(87025), Languages.GetString(73085), Languages.GetString(39552),
                    true, Languages.GetString(49607), false, true, false);

                if (!res) {
                    Logging.Write("...and canceled the update.");
                    return;
                }

                // Stops watching the modified-files folders while they are rewritten. Watching is
                // switched back on only on the cancel path, because the other paths exit the
                // process.
                watchModifiedFiles = false;
                TaskbarStatus(1);
                progressValue = 1;
                window.IsEnabled = false;
                headerPictureViewerBg.Visibility = Visibility.Visible;
                loadingWindow = showDialogLoading(Languages.GetString(87025), Languages.GetString(47039), Languages.GetString(28301), Languages.GetString(87025), "");
            }

            string error = "";

            // The static cancel flag is checked between update steps. It is reset here so that a
            // cancel from an earlier operation does not abort this one.
            SharedFunctions.cancelPacking = false;

            BackgroundWorker worker = new BackgroundWorker();
            // This runs on a thread-pool thread. UI changes go through window.Dispatcher, and
            // failures are passed to the completion handler through the captured error string.
            worker.DoWork += delegate (object o, DoWorkEventArgs ea) {
                try {
                    // .Result blocks this worker thread. A network failure throws, is caught below
                    // and stored in error, but in inform mode the completion handler ignores
                    // error.
                    if (onlyInform)
                        updaterChangelog = httpClient.GetStringAsync("https://updates.installer.example/uota/Changelog" + sharedFunctions.FCShortCode + ".txt").Result;

                    var zipsToDownload = new List<string>();
                    var foldersToBackup = new List<string>();
                    var filesToBackup = new List<string>();
                    var pathsToBackup = new List<string>();
                    var unzipFolders = new List<string>();

                    // The manifest has a ModInstallerUOTA root with DownloadRules/Rule and
                    // Files/File elements, and each File carries Name, MD5 and Optional
                    // attributes.
                    XElement configXml = XDocument.Parse(httpClient.GetStringAsync("https://updates.installer.example/uota/UOTA" + sharedFunctions.FCShortCodeUpd + ".xml").Result).Element("ModInstallerUOTA");

                    var xRules = configXml.Element("DownloadRules").Elements("Rule");

                    foreach (var x in configXml.Element("Files").Elements("File")) {
                        string name = x.Attribute("Name").Value;
                        string md5 = x.Attribute("MD5").Value;
                        // Only the exact string "true" marks a file optional; any other value,
                        // such as "True", makes it required.
                        bool optional = x.Attribute("Optional").Value == "true";

                        bool different = !UpdaterVerifyFile(SharedFunctions.BaseDir + name, md5, optional);

                        // In inform mode one mismatch is enough: the update button is shown on the
                        // UI thread and the scan stops.
                        if (onlyInform && different) {
                            Logging.Write("Updates are available!");
                            window.Dispatcher.Invoke(() => {
                                updBtn.Visibility = Visibility.Visible;
                            });
                            return;
                        }

                        if (!onlyInform && different) {
                            // The last directory name in the file's local path. For
                            // "ModifiedFilesFC5\x.dat" it is "ModifiedFilesFC5".
                            string folder = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(SharedFunctions.BaseDir + name));
                            // CheckZipRules receives zipsToDownload, which is the only list the
                            // download loop reads. A file it accepts is backed up on its own, and
                            // its folder is recorded for the cleanup pass after extraction.
                            if (CheckZipRules(name, folder, xRules, zipsToDownload)) {
                                pathsToBackup.Add(name);
                                if (!unzipFolders.Contains(folder) && folder != "")
                                    unzipFolders.Add(folder);
                            } else {
                                // Outside a zip, only folders whose name contains the game's
                                // modified-files marker are replaced as a whole. Every other file
                                // is backed up by its own name.
                                if (!folder.Contains(sharedFunctions.FCModifiedFiles))
                                    folder = "";

                                if (!foldersToBackup.Contains(folder) && folder != "")
                                    foldersToBackup.Add(folder);

                                if (folder == "")
                                    filesToBackup.Add(name);
                            }
                        }
                    }

                    if (!onlyInform) {
                        // Lets a cancel requested during the scan stop the update before anything
                        // is downloaded or moved.
                        if (SharedFunctions.cancelPacking) {
                            Logging.Write("User cancelled updating.");
                            error = "cancelled";
                            return;
                        }

                        foreach (string v in zipsToDownload) {
                            // The checksum file sits next to the zip. Only the first
                            // space-separated token is kept, so "<hash> *name.zip" gives "<hash>".
                            string res = httpClient.GetStringAsync("https://updates.installer.example/files/" + v.Replace(".zip", "") + ".md5").Result;
                            res = res.Split(' ')[0];

                            // UpdaterDownload deletes the file when its hash never matches, so the
                            // existence check below catches a failed download.
                            UpdaterDownload(SharedFunctions.BaseDir + v, "https://updates.installer.example/files/" + v, res);
                            if (SharedFunctions.cancelPacking) {
                                Logging.Write("User cancelled updating.");
                                error = "cancelled";
                                return;
                            }
                            if (!File.Exists(SharedFunctions.BaseDir + v)) {
                                Logging.Write("Downloading was not successfull.");
                                error = "down err";
                                return;
                            }
                        }

                        Logging.Write("Backuping...");
                        // Each run backs up into its own folder named by the local time down to
                        // the second.
                        string BackupFolder = SharedFunctions.BaseDir + "Backups\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + "\\";
                        Directory.CreateDirectory(BackupFolder);

                        foreach (var folder in foldersToBackup) {
                            Logging.Write("Backuping " + folder);

                            // The whole folder is moved into the backup, and an empty folder is
                            // recreated so that extraction can write into it.
                            if (Directory.Exists(SharedFunctions.BaseDir + folder))
                                Directory.Move(SharedFunctions.BaseDir + folder, BackupFolder + folder);

                            Directory.CreateDirectory(SharedFunctions.BaseDir + folder);
                        }

                        foreach (var file in filesToBackup) {
                            Logging.Write("Backuping " + file);

                            if (File.Exists(SharedFunctions.BaseDir + file)) {
                                File.Move(SharedFunctions.BaseDir + file, BackupFolder + file);
                            }
                        }

                        // These entries keep their subfolder, so the matching directory is created
                        // in the backup before the file is moved.
                        foreach (var file in pathsToBackup) {
                            Logging.Write("Backuping " + file);

                            if (File.Exists(SharedFunctions.BaseDir + file)) {
                                string path = System.IO.Path.GetDirectoryName(BackupFolder + file);
                                if (!Directory.Exists(path))
                                    Directory.CreateDirectory(path);

                                File.Move(SharedFunctions.BaseDir + file, BackupFolder + file);
                            }
                        }

                        Logging.Write("Backup done.");

                        // Resets the shared progress value before extraction starts.
                        progressValue = 0;
                        Logging.Write("Unzipping...");
                        foreach (var z in zipsToDownload) {
                            Logging.Write("Unzipping " + z);

                            updaterFile = Languages.GetString(48562) + Environment.NewLine + System.IO.Path.GetFileName(z);
                            ZipArchive archive = ZipFile.OpenRead(SharedFunctions.BaseDir + z);
                            // The two-argument ExtractToFile throws if the target already exists,
                            // which is why the old files were moved away first. Entries with an
                            // empty Name are directory entries, and the first check skips them.
                            foreach (var entry in archive.Entries) {
                                string eFolder = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(entry.FullName));
                                if (foldersToBackup.Contains(eFolder) && !string.IsNullOrEmpty(entry.Name))
                                    entry.ExtractToFile(SharedFunctions.BaseDir + eFolder + "\\" + entry.Name);
                                if (filesToBackup.Contains(entry.Name))
                                    entry.ExtractToFile(SharedFunctions.BaseDir + entry.Name);
                                // Per-file paths are matched as "folder\name", the same form in
                                // which they were added to pathsToBackup.
                                if (pathsToBackup.Contains(eFolder + "\\" + entry.Name))
                                    entry.ExtractToFile(SharedFunctions.BaseDir + eFolder + "\\" + entry.Name);
                            }
                            // The archive is disposed before deletion, because an open ZipArchive
                            // keeps the file locked.
                            archive.Dispose();

                            File.Delete(SharedFunctions.BaseDir + z);
                        }
                        Logging.Write("Unzipping done.");

                        // For each folder updated from a zip, its own "folder.md5" manifest lists
                        // the files to keep. A line such as "<hash> *a.dat" keeps a.dat, and the
                        // manifest itself is kept too. Other top-level files in the folder are
                        // deleted. A line without '*' throws, and the run ends as an error.
                        foreach (var uf in unzipFolders) {
                            string[] files = File.ReadAllLines(SharedFunctions.BaseDir + uf + "\\" + uf + ".md5");
                            var fList = new List<string>();
                            fList.Add(uf + ".md5");
                            foreach (var f in files) {
                                fList.Add(f.Split('*')[1]);
                            }

                            DirectoryInfo di = new DirectoryInfo(SharedFunctions.BaseDir + uf);
                            foreach (var file in di.GetFiles()) {
                                if (!fList.Contains(file.Name))
                                    file.Delete();
                            }
                        }
                    }
                } catch (Exception e) {
                    Logging.Write(SharedFunctions.devNote + e.ToString());
                    error = e.ToString();
                }
            };
            // BackgroundWorker raises this on the thread that called RunWorkerAsync, here the UI
            // thread, so controls can be changed directly. In inform mode nothing happens here.
            worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs ea) {
                if (!onlyInform) {
                    loadingWindow.Close();
                    headerPictureViewerBg.Visibility = Visibility.Hidden;
                    window.IsEnabled = true;
                    progressValue = 0;
                    updaterFile = "";

                    TaskbarStatus(0);
                    // A cancel restores file watching and returns, so the application keeps
                    // running.
                    if (error == "cancelled") {
                        showDialog(Languages.GetString(87025), Languages.GetString(68003), Languages.GetString(52086),
                            false, "", false, true, false);
                        watchModifiedFiles = true;
                        return;
                    }
                    if (error != "") {
                        Logging.Write("Update was not successful!");
                        TaskbarStatus(2);
                        bool res = showDialog(Languages.GetString(88506), Languages.GetString(71036), Languages.GetString(39552),
                            true, Languages.GetString(49607), false, true, false);

                        // If the user agrees, the update page for the current game opens in the
                        // default browser through shell execution.
                        if (res) {
                            Process.Start(new ProcessStartInfo("https://updates.installer.example/" + sharedFunctions.FCShortCodeUpd.ToLower() + "/") {
                                UseShellExecute = true,
                                Verb = "open"
                            });
                        }
                        TaskbarStatus(0);
                    } else {
                        Logging.Write("Update was successful!");
                        showDialog(Languages.GetString(87025), Languages.GetString(41003), Languages.GetString(52086),
                            false, "", false, true, false);
                    }

                    // Both success and failure end the process, so the locked UI state is never
                    // restored here.
                    Environment.Exit(0);
                }
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns false when a local file differs from the manifest. An optional file counts only
        /// if it exists and its hash differs, so a missing optional file is never fetched. A
        /// required file counts if its directory exists and the file is missing or its hash
        /// differs. For example, a required "Sub\a.dat" whose Sub folder is absent is treated as
        /// current. The hash comparison is exact and case-sensitive.
        /// </summary>
        private bool UpdaterVerifyFile(string localFileName, string remoteFileHash, bool optional) {
            string hash = "";
            if (File.Exists(localFileName))
                hash = sharedFunctions.CalculateMD5File(localFileName);
            string dir = new FileInfo(localFileName).DirectoryName;
            if ((optional && File.Exists(localFileName) && remoteFileHash != hash)
                || (!optional && Directory.Exists(dir) && (!File.Exists(localFileName) || remoteFileHash != hash)))
                return false; // different file
            return true;
        }

        /// <summary>
        /// Downloads to localFileName and checks the MD5, with up to three attempts that stop early
        /// on cancel. On a hash failure or a cancel the file is deleted, so the caller can judge
        /// success by whether the file exists.
        /// </summary>
        private void UpdaterDownload(string localFileName, string remoteFileUrl, string fileHash) {
            Logging.Write("Downloading " + localFileName + "...");

            string displayName = Languages.GetString(47039) + Environment.NewLine + System.IO.Path.GetFileName(localFileName);
            // Updates the shared status text for the progress display.
            updaterFile = displayName;

            // Removes a leftover copy first, so an earlier file cannot pass the hash check.
            if (File.Exists(localFileName))
                File.Delete(localFileName);

            bool hashSuccessfull;
            int tries = 0;
            // Attempts run with tries at 0, 1 and 2. The loop ends after the first matching hash,
            // after the third attempt, or when a cancel is seen.
            do {
                if (tries > 1)
                    Logging.Write("Trying to download " + localFileName + " again...");

                FileDownloader.DownloadFile(remoteFileUrl, localFileName, displayName).Wait();
                hashSuccessfull = sharedFunctions.CalculateMD5File(localFileName, true) == fileHash;
                tries++;
            } while (!hashSuccessfull && (tries < 3 && !SharedFunctions.cancelPacking));

            // A hash failure is checked before a cancel; in either case the partial or bad file is
            // deleted.
            if (!hashSuccessfull) {
                if (File.Exists(localFileName))
                    File.Delete(localFileName);

                Logging.Write("Max tries to download " + localFileName + " reached. Skipping the file.");
                return;
            }

            if (SharedFunctions.cancelPacking) {
                if (File.Exists(localFileName))
                    File.Delete(localFileName);
                return;
            }

            Logging.Write("Downloaded " + localFileName);
        }

        /// <summary>
        /// Switches between the main controls and the wiki panel. Opening it sizes the shared
        /// description area to 690 pixels high for FC6 and 660 for other games, with the same
        /// margin.
        /// </summary>
        public void WikiToggle(bool open, Grid mainControls, Grid wikiControls) {
            UIHelpDescriptions("");

            if (open) {
                if (sharedFunctions.CurrentGame == GameType.FC6) {
                    packageDescription.Height = 690;
                    packageDescription.Margin = new Thickness(0, 100, 27, 0);
                } else {
                    packageDescription.Height = 660;
                    packageDescription.Margin = new Thickness(0, 100, 27, 0);
                }

                mainControls.Visibility = Visibility.Hidden;
                wikiControls.Visibility = Visibility.Visible;
            } else {
                ChangeUI(0);
                mainControls.Visibility = Visibility.Visible;
                wikiControls.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Rebuilds wikiPages from the Wiki config and binds one list button per page. A duplicate
        /// id attribute makes Dictionary.Add throw.
        /// </summary>
        public void WikiLoadPages(ItemsControl wic) {
            Logging.Write("Loading wiki pages...");

            List<ListButton> lbItems = new List<ListButton>();

            var wikiElements = Config.GetConfig("Wiki").Elements("WikiPage");
            if (wikiElements != null) {
                wikiPages = new Dictionary<int, string>();
                if (wikiElements.Count() > 0)
                    foreach (var configElement in wikiElements) {
                        string id = configElement.Attribute("id").Value;
                        string description = configElement.Value;
                        // Empty inline text falls back to a localized string looked up by
                        // descriptionStringID.
                        if (description == null || description == "")
                            description = Languages.GetString(int.Parse(configElement.Attribute("descriptionStringID").Value));

                        // first line becomes the [mainheader] of the page
                        string[] rows = description.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                        string pageName = rows[0];

                        // The title line is blanked rather than removed, so the body keeps a
                        // leading newline. "Intro\r\n  Hello  \n" becomes the header for "Intro"
                        // followed by "\nHello\n".
                        rows[0] = "";
                        for (int i = 0; i < rows.Length; i++) {
                            // trim whitespace at the start or end of line
                            rows[i] = rows[i].Trim();
                        }
                        // Line endings are normalized to "\n" whatever form the source used.
                        description = String.Join("\n", rows);

                        string pageHeader = "[mainheader]" + pageName + "[/mainheader]";

                        wikiPages.Add(int.Parse(id), pageHeader + description);

                        // The page id is kept as a string on the button; WikiParseDescription
                        // later parses it back from the button's Tag.
                        lbItems.Add(new ListButton() {
                            ButtonContent = pageName,
                            ButtonID = id,
                            ButtonState = LBState.Nothing,
                            ButtonStyle = Application.Current.FindResource("ListButton") as System.Windows.Style
                        });
                    }
            }

            wic.ItemsSource = lbItems;

            Logging.Write("Wiki pages loaded.");
        }

        /// <summary>
        /// Shows the wiki page whose id is in the clicked button's Tag. A Tag that is not a numeric
        /// string is ignored, and an id missing from wikiPages throws.
        /// </summary>
        public void WikiParseDescription(Button btn) {
            if (!int.TryParse(btn.Tag as string, out int id)) {
                return;
            }

            string description = wikiPages[id];

            // A "[credits]" placeholder is replaced with generated credits for the current game
            // and version before parsing.
            if (description.Contains("[credits]")) {
                description = description.Replace("[credits]", Credits.ReturnBBCredits(sharedFunctions.CurrentGame, version));
            }

            ParseDescription(description, SharedFunctions.BaseDir + "ModInstaller.bin", "");
        }

        /// <summary>
        /// Switches to or from the saves panel. Opening it loads the save archive list and shows
        /// the last slot and the profile path. Closing it saves the settings and clears saves, so
        /// SavesParseDescription works only while the panel is open.
        /// </summary>
        public void SavesToggle(bool open, Grid mainControls, Grid savesControls, ItemsControl savesList, TextBlock lastSave, Button profilePathB) {
            UIHelpDescriptions("");

            if (open) {
                mainControls.Visibility = Visibility.Hidden;
                savesControls.Visibility = Visibility.Visible;

                SavesLoadArchive(savesList);

                lastSave.Text = savesLastSlot;
                profilePathB.Content = profilePath;
            } else {
                mainControls.Visibility = Visibility.Visible;
                savesControls.Visibility = Visibility.Hidden;
                SavesSaveSettings();
                saves.Clear();
            }
        }

        /// <summary>
        /// Builds a description for one save entry: a header with its name, a bold colored
        /// subtitle, an explanatory line, and a table with one row per file showing its name, time
        /// and size in kB.
        /// </summary>
        public void SavesParseDescription(long saveIndex) {
            // Uses the current culture's short date and time patterns; under en-US this is
            // "M/d/yyyy h:mm tt".
            string format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

            string description = "";

            description += "[mainheader]" + saves[saveIndex].Name + "[/mainheader]" + Environment.NewLine;
            description += "[size=1][b][color=::main:color::]" + Languages.GetString(10221) + "[/color][/b][/size]" + Environment.NewLine;
            description += Languages.GetString(44856) + Environment.NewLine + Environment.NewLine;

            description += "[table]";
            description += $"[tr][td][color=::main:color::]{Languages.GetString(10223)}[/color][/td][td][color=::main:color::]{Languages.GetString(10455)}[/color][/td][td][color=::main:color::]{Languages.GetString(15630)}[/color][/td][/tr]";
            // Files, Times and Sizes are parallel lists indexed together, so Times and Sizes need
            // at least as many entries as Files.
            for (int i = 0; i < saves[saveIndex].Files.Count; i++) {
                // Each stored time is a tick count kept as a string; long.Parse throws if it is
                // not a whole number.
                DateTime d = new DateTime(long.Parse(saves[saveIndex].Times[i]));
                description += $"[tr][td]{saves[saveIndex].Files[i]}[/td][td]{d.ToString(format)}[/td][td]{saves[saveIndex].Sizes[i]} kB[/td][/tr]";
            }
            description += "[/table]";

            ParseDescription(description, SharedFunctions.BaseDir + "ModInstaller.bin", "");
        }
    }
}
