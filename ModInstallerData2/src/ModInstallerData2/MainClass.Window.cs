/*
 * Window-side behaviour of the installer: it lays out the package option panel, shows a fading
 * picture viewer, routes dropped files by suffix and installs package archives into the
 * modified-files directory. It also cycles package option values, keeps the window's aspect ratio,
 * watches the modified-files directory to reload packages, and runs startup, shutdown and Discord
 * presence updates. PackageInstall and the watcher's reload thread share the watchModifiedFiles
 * flag: an install clears it while it works, and a reload waits until it is set again.
 * ResizeWindow stores the last window height in scale, and ScaleWindow reads that value back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Linq;
using ModInstallerData;

namespace ModInstallerData2
{
    public partial class MainClass
    {
        /// <summary>
        /// Positions the option panel and the description box. State 0 hides the options and gives
        /// the description its full 675 height. State 1 picks sizes by game and by the selected
        /// package's option count (1, 2 or more than 2). The scroll view, the header above it and
        /// the description shrink together so they do not overlap.
        /// </summary>
        public void ChangeUI(int state)
        {
            if (state == 0)
            {
                packageOptionScrollView.Visibility = Visibility.Hidden;
                packageOptionHeader.Visibility = Visibility.Hidden;

                packageDescription.Height = 675;
            }

            if (state == 1)
            {
                // The package is found by matching ID against optionSelectedPackage, not by using
                // it as a list index.
                var pkg = sharedFunctions.Packages.FirstOrDefault(p => p.ID == optionSelectedPackage);

                // FCND example with two options: the list is 130 tall and starts at 655, the
                // header sits 30 above it at 625, and the description shrinks from 675 to 525.
                if (sharedFunctions.CurrentGame == ModInstallerData.GameType.FCND)
                {
                    if (pkg.Options.Count == 1)
                    {
                        packageOptionScrollView.Height = 65;
                        packageOptionScrollView.Margin = new Thickness(0, 720, 27, 0);
                        packageOptionHeader.Margin = new Thickness(630, 675, 27, 0);

                        packageDescription.Height = 580;
                    }

                    if (pkg.Options.Count == 2)
                    {
                        packageOptionScrollView.Height = 130;
                        packageOptionScrollView.Margin = new Thickness(0, 655, 27, 0);
                        packageOptionHeader.Margin = new Thickness(630, 625, 27, 0);

                        packageDescription.Height = 525;
                    }

                    if (pkg.Options.Count > 2)
                    {
                        packageOptionScrollView.Height = 220;
                        packageOptionScrollView.Margin = new Thickness(0, 560, 27, 0);
                        packageOptionHeader.Margin = new Thickness(630, 525, 27, 0);

                        packageDescription.Height = 430;
                    }
                }

                // FC5 and FC3 share one table. Their rows are shorter than FCND's (45 per option
                // rather than 65 for a single option).
                if (sharedFunctions.CurrentGame == ModInstallerData.GameType.FC5 || sharedFunctions.CurrentGame == ModInstallerData.GameType.FC3)
                {
                    if (pkg.Options.Count == 1)
                    {
                        packageOptionScrollView.Height = 45;
                        packageOptionScrollView.Margin = new Thickness(0, 720, 27, 0);
                        packageOptionHeader.Margin = new Thickness(630, 675, 27, 0);

                        packageDescription.Height = 580;
                    }

                    if (pkg.Options.Count == 2)
                    {
                        packageOptionScrollView.Height = 90;
                        packageOptionScrollView.Margin = new Thickness(0, 675, 27, 0);
                        packageOptionHeader.Margin = new Thickness(630, 630, 27, 0);

                        packageDescription.Height = 535;
                    }

                    if (pkg.Options.Count > 2)
                    {
                        packageOptionScrollView.Height = 200;
                        packageOptionScrollView.Margin = new Thickness(0, 570, 27, 0);
                        packageOptionHeader.Margin = new Thickness(630, 525, 27, 0);

                        packageDescription.Height = 430;
                    }
                }

                if (sharedFunctions.CurrentGame == ModInstallerData.GameType.FC4)
                {
                    if (pkg.Options.Count == 1)
                    {
                        packageOptionScrollView.Height = 50;
                        packageOptionScrollView.Margin = new Thickness(0, 730, 27, 0);
                        packageOptionHeader.Margin = new Thickness(630, 690, 27, 0);

                        packageDescription.Height = 590;
                    }

                    if (pkg.Options.Count == 2)
                    {
                        packageOptionScrollView.Height = 100;
                        packageOptionScrollView.Margin = new Thickness(0, 680, 27, 0);
                        packageOptionHeader.Margin = new Thickness(630, 640, 27, 0);

                        packageDescription.Height = 540;
                    }

                    if (pkg.Options.Count > 2)
                    {
                        packageOptionScrollView.Height = 200;
                        packageOptionScrollView.Margin = new Thickness(0, 580, 27, 0);
                        packageOptionHeader.Margin = new Thickness(630, 540, 27, 0);

                        packageDescription.Height = 440;
                    }
                }

                // FC6 uses a right margin of 20 on the scroll view, where the other games use 27.
                if (sharedFunctions.CurrentGame == ModInstallerData.GameType.FC6)
                {
                    if (pkg.Options.Count == 1)
                    {
                        packageOptionScrollView.Height = 60;
                        packageOptionScrollView.Margin = new Thickness(0, 730, 20, 0);
                        packageOptionHeader.Margin = new Thickness(630, 690, 27, 0);

                        packageDescription.Height = 585;
                    }

                    if (pkg.Options.Count == 2)
                    {
                        packageOptionScrollView.Height = 120;
                        packageOptionScrollView.Margin = new Thickness(0, 675, 20, 0);
                        packageOptionHeader.Margin = new Thickness(630, 635, 27, 0);

                        packageDescription.Height = 530;
                    }

                    if (pkg.Options.Count > 2)
                    {
                        packageOptionScrollView.Height = 180;
                        packageOptionScrollView.Margin = new Thickness(0, 610, 20, 0);
                        packageOptionHeader.Margin = new Thickness(630, 570, 27, 0);

                        packageDescription.Height = 465;
                    }
                }

                // The option rows are pre-built controls. Only the first pkg.Options.Count of them
                // stay visible, and the rest are collapsed so they take no space. With zero
                // options, none of the size branches above match, so the previous sizes stay in
                // place.
                for (var i = 0; i < packageOptionUIs.PackageOptions.Count; i++)
                {
                    packageOptionUIs.PackageOptions[i].Visibility = i < pkg.Options.Count ? Visibility.Visible : Visibility.Collapsed;
                }

                packageOptionScrollView.Visibility = Visibility.Visible;
                packageOptionHeader.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The state flag chooses between a 0.15 s fade-in showing source and a 0.15 s fade-out
        /// that hides the viewer and its background.
        /// </summary>
        public void ShowHeaderPictureViewer(bool state, ImageSource source)
        {
            if (state)
            {
                headerPictureViewerBg.Visibility = Visibility.Visible;
                headerPictureViewer.Visibility = Visibility.Visible;
                // Sets the local opacity to 1 before starting the animation. The animation starts
                // from 0 and replaces any fade-out that is still being held.
                headerPictureViewer.Opacity = 1;

                headerPictureViewer.Source = source;

                var anim = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = new Duration(TimeSpan.FromSeconds(0.15))
                };

                headerPictureViewer.BeginAnimation(UIElement.OpacityProperty, anim);
            }
            else
            {
                var anim = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    Duration = new Duration(TimeSpan.FromSeconds(0.15))
                };

                // Visibility is switched only once the fade has finished, so the image stays
                // visible while it fades. Opacity is then reset for the next show. The held end
                // value of the animation still applies until the next BeginAnimation replaces it.
                anim.Completed += (s, e) =>
                {
                    headerPictureViewerBg.Visibility = Visibility.Hidden;
                    headerPictureViewer.Visibility = Visibility.Hidden;
                    headerPictureViewer.Opacity = 1;
                };

                headerPictureViewer.BeginAnimation(UIElement.OpacityProperty, anim);
            }
        }

        /// <summary>
        /// Routes every dropped path by its ending. Paths ending in "_prepacked" are packed,
        /// ".prepacked.xml" files are unpacked, and ".a3p" files are imported as presets. Anything
        /// else goes to PackageInstall, which checks the extension itself.
        /// </summary>
        public void DragDropInstallFile(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (var file in files)
                {
                    if (file.EndsWith("_prepacked"))
                    {
                        Prepacked_Create(file);
                    }
                    else if (file.EndsWith(".prepacked.xml"))
                    {
                        Prepacked_Unpack(file);
                    }
                    else if (file.EndsWith(".a3p"))
                    {
                        PresetImportExport(false, file);
                    }
                    else
                    {
                        PackageInstall(file);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the hint text for a drag that is in progress. The branches mirror
        /// DragDropInstallFile, but only the first dropped path decides the text, because every
        /// branch returns. Without file-drop data it returns an empty string.
        /// </summary>
        public string DragDropInstallFileText(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (var file in files)
                {
                    if (file.EndsWith("_prepacked"))
                    {
                        return Languages.GetString(87003);
                    }

                    if (file.EndsWith(".prepacked.xml"))
                    {
                        return Languages.GetString(40976);
                    }

                    if (file.EndsWith(".a3p"))
                    {
                        return Languages.GetString(72935);
                    }

                    return Languages.GetString(77517);
                }
            }
            return "";
        }

        /// <summary>
        /// Installs one package archive by moving it into the modified-files directory after the
        /// user confirms. On every exit path watchModifiedFiles is set back to true, so a reload
        /// the watcher has queued can go ahead.
        /// </summary>
        private void PackageInstall(string file)
        {
            //Variables
            var fileName = System.IO.Path.GetFileName(file);

            // Clearing the flag makes the watcher's reload thread wait, so the file moved in below
            // does not trigger a package reload while this install is still running.
            watchModifiedFiles = false;

            var ext = System.IO.Path.GetExtension(file);
            // Only these six extensions are accepted, compared exactly with the leading dot. A
            // file named "mod.zip" is rejected here with a dialog and a log entry.
            if (ext is not (".a3" or ".a1" or ".bf" or ".a4" or ".a5" or ".a2"))
            {
                showDialog(Languages.GetString(93651), Languages.GetString(13663, new LangRepl { { "file", fileName } }), Languages.GetString(52086), false);

                Logging.Write(file + " is not valid a3 package.");

                watchModifiedFiles = true;
                return;
            }

            var packageName = "";
            ZipArchive archive = null;
            try
            {
                var hasInfo = false;

                // The package is opened as a zip archive. A file that is not a valid zip throws,
                // and the catch below reports it as an invalid package.
                archive = ZipFile.OpenRead(file);
                foreach (var entry in archive.Entries)
                {
                    // The entry name is compared in lower case, so "Info.XML" also matches.
                    // hasInfo stops later info entries from overwriting a name that has already
                    // been found.
                    if (entry.Name.ToLowerInvariant() is "info.xml" or "info_replace.xml" or "info_binary.xml")
                    {
                        if (!hasInfo)
                        {
                            var infoXML = XDocument.Load(entry.Open());

                            sharedFunctions.CheckXMLDeclaration(infoXML, fileName);

                            // An XDocument has only one root, so at most one of these three
                            // elements is non-null. That element decides which layout supplies the
                            // Name.
                            var root = infoXML.Element("PackageInfo");
                            var xmlReplace = infoXML.Element("PackageInfoReplace");
                            var xmlBinary = infoXML.Element("PackageInfoBinary");

                            if (root != null)
                            {
                                var name = root.Element("Name");
                                if (name != null)
                                {
                                    // Only the first line of the name is kept. For example, "My
                                    // Mod\r\nsecond line" becomes "My Mod".
                                    packageName = name.Value.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)[0];
                                    hasInfo = true;
                                }
                            }

                            if (xmlReplace != null)
                            {
                                var name = xmlReplace.Element("Name");
                                if (name != null)
                                {
                                    packageName = name.Value.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)[0];
                                    hasInfo = true;
                                }
                            }

                            if (xmlBinary != null)
                            {
                                var name = xmlBinary.Element("Name");
                                if (name != null)
                                {
                                    packageName = name.Value.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)[0];
                                    hasInfo = true;
                                }
                            }
                        }
                    }
                }
                // The archive is closed before the File.Move below, because an open ZipArchive
                // keeps a handle on the file.
                archive.Dispose();

                // No info entry, or an info entry without a Name element, leaves packageName
                // empty, and that counts as an invalid package.
                if (packageName == "")
                {
                    showDialog(Languages.GetString(93651), Languages.GetString(13663, new LangRepl { { "file", fileName } }), Languages.GetString(52086), false);

                    Logging.Write(file + " is not valid a3 package. No info found. Package name is empty.");

                    watchModifiedFiles = true;
                    return;
                }

                if (showDialog(Languages.GetString(93651), Languages.GetString(22684, new LangRepl { { "package", packageName } }), Languages.GetString(39552), true, Languages.GetString(49607)))
                {
                    // An installed copy has the same file name inside the modified-files
                    // directory. The user must confirm overwriting it before it is deleted,
                    // because File.Move throws if the destination already exists.
                    if (File.Exists(SharedFunctions.BaseDir + sharedFunctions.FCModifiedFiles + "\\" + fileName))
                    {
                        Logging.Write("Package is installed. Overwrite?");

                        if (!showDialog(Languages.GetString(93651), Languages.GetString(86001, new LangRepl { { "package", packageName } }), Languages.GetString(39552), true, Languages.GetString(49607)))
                        {
                            Logging.Write("No.");

                            watchModifiedFiles = true;
                            return;
                        }
                        File.Delete(SharedFunctions.BaseDir + sharedFunctions.FCModifiedFiles + "\\" + fileName);
                    }

                    // The package is moved, not copied, so the dropped file disappears from where
                    // it was.
                    File.Move(file, SharedFunctions.BaseDir + sharedFunctions.FCModifiedFiles + "\\" + fileName);

                    showDialog(Languages.GetString(93651), Languages.GetString(55438, new LangRepl { { "package", packageName } }), Languages.GetString(52086), false);

                    Logging.Write("Package successfully installed.");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including malformed XML or IO errors during the move, disposes the
                // archive if it is still open, logs the exception and shows the generic
                // invalid-package dialog.
                archive?.Dispose();
                Logging.Write(SharedFunctions.devNote + ex.ToString());

                showDialog(Languages.GetString(93651), Languages.GetString(13663, new LangRepl { { "file", fileName } }), Languages.GetString(52086), false);

                watchModifiedFiles = true;
            }
            watchModifiedFiles = true;
        }

        /// <summary>
        /// Updates one option of the selected package. Direction 0 only rebuilds the indicator
        /// rectangles, 1 steps forward, and 2 steps back. Both steps wrap around and save settings.
        /// The label and the rectangle styles are then refreshed, and options that affect other
        /// packages trigger re-verification.
        /// </summary>
        public void OptionChangeSelected(int direction, int optionInternalID)
        {
            Package pkg = null;

            try
            {
                // Here optionSelectedPackage is used as an index into Packages, and the option row
                // controls are indexed by optionInternalID.
                pkg = sharedFunctions.Packages[optionSelectedPackage];
                var option = pkg.Options.Where(o => o.OptionInternalID == optionInternalID).FirstOrDefault()!;

                var panel = packageOptionUIs.PackageOptionPanels[optionInternalID];
                var selected = packageOptionUIs.PackageOptionSelecteds[optionInternalID];
                var names = option.OptionNames.ToArray();

                if (direction == 0)
                {
                    // Each option value gets one plain Rectangle. The styling loop below turns
                    // these into selection indicators.
                    panel.Children.Clear();
                    foreach (var _ in option.OptionNames)
                    {
                        panel.Children.Add(new Rectangle());
                    }
                }
                else if (direction == 1)
                {
                    // Forward wrap, with three names: a selection of 2 becomes 3, which is not
                    // below 3, so it resets to 0.
                    option.OptionSelected++;
                    if (option.OptionSelected >= names.Length)
                    {
                        option.OptionSelected = 0;
                    }
                    SaveSettings();
                }
                else if (direction == 2)
                {
                    // Backward wrap: a selection of 0 becomes -1 and is set to names.Length - 1,
                    // which is 2 for three names.
                    option.OptionSelected--;
                    if (option.OptionSelected < 0)
                    {
                        option.OptionSelected = names.Length - 1;
                    }
                    SaveSettings();
                }

                // A saved selection can be out of range when no step is taken (direction 0), for
                // example when the option now has fewer names than before. It falls back to the
                // first name.
                if (option.OptionSelected >= names.Length || option.OptionSelected < 0)
                {
                    option.OptionSelected = 0;
                }

                selected.Text = names[option.OptionSelected];

                // Only the first opts rectangles are styled: 7, or 12 for FCND and FC6. With 10
                // names on FC5, rectangles 7 to 9 keep whatever style they already had.
                var opts = 7;
                if (sharedFunctions.CurrentGame is ModInstallerData.GameType.FCND or ModInstallerData.GameType.FC6)
                {
                    opts = 12;
                }

                //Update existing rect's style to selected button style
                var singleStyle = (Application.Current.FindResource("SelectButtonRect") as Style)!;
                var selSingleStyle = (Application.Current.FindResource("SelectButtonRectSel") as Style)!;

                var limit = panel.Children.Count > opts ? opts : panel.Children.Count;
                for (var x = 0; x < limit; x++)
                {
                    if (x == option.OptionSelected)
                    {
                        ((Rectangle)panel.Children[x]).Style = selSingleStyle;
                    }
                    else
                    {
                        ((Rectangle)panel.Children[x]).Style = singleStyle;
                    }
                }

                // Only real changes (direction 1 or 2) re-verify packages. The selected option can
                // change file choices or dependencies, so every listed package's button state is
                // refreshed from its recomputed State and conflicts are shown again.
                if (direction > 0)
                {
                    if (pkg.OptionForFileExist || pkg.DependencyHasOption || pkg.FilesOptionsVars)
                    {
                        sharedFunctions.VerifySelectedPackages();
                        foreach (Package p in sharedFunctions.Packages)
                        {
                            // A ListItemIndex of -1 marks a package that has no button in the
                            // list.
                            if (p.ListItemIndex != -1)
                            {
                                ((ListButton)ic.Items[p.ListItemIndex]).ButtonState = p.State;
                            }
                        }
                        ShowConflictingPackages(true);

                        if (pkg.DependencyHasOption)
                        {
                            // The description is rebuilt only when a dependency depends on an
                            // option, because that text can change with the selection.
                            ParseDescription(pkg, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the package file name, the package count and the
                // direction, and nothing is shown to the user. pkg is still null if the index
                // lookup itself failed.
                Logging.Write("Error in option selection for " + pkg?.Filename + ", Pkgs: " + sharedFunctions.Packages.Count + ", Fwd:" + direction + SharedFunctions.devNote + ex.ToString());
            }
        }

        /// <summary>
        /// Applies the initial window size on the UI thread through the dispatcher, so it can be
        /// called from any thread. The two branches cannot both run, because the first needs scale
        /// == 0 and the second needs scale &gt; 490.
        /// </summary>
        private void ScaleWindow()
        {
            Logging.Write("Scaling the UI...");
            window.Dispatcher.Invoke(() => {

            // With no stored scale on a screen shorter than 1000, the window is set 600 tall. With
            // an aspectRatio of 16/9 the width is about 1066.7, and the window is centred on the
            // primary screen.
            if (SystemParameters.PrimaryScreenHeight < 1000 && scale == 0)
            {
                window.Height = 600;
                window.Width = window.Height * aspectRatio;
                window.Left = (SystemParameters.PrimaryScreenWidth / 2) - (window.Width / 2);
                window.Top = (SystemParameters.PrimaryScreenHeight / 2) - (window.Height / 2);
            }

            // A stored height above 490 is reused. Smaller non-zero values are ignored and the
            // window keeps its current size.
            if (scale > 490)
            {
                window.Height = scale;
                window.Width = window.Height * aspectRatio;
                window.Left = (SystemParameters.PrimaryScreenWidth / 2) - (window.Width / 2);
                window.Top = (SystemParameters.PrimaryScreenHeight / 2) - (window.Height / 2);
            }
            });
        }

        /// <summary>
        /// Locks the width to the current height times aspectRatio and stores the height in scale,
        /// which ScaleWindow reads.
        /// </summary>
        public void ResizeWindow()
        {
            window.Width = window.ActualHeight * aspectRatio;
            scale = (int)window.ActualHeight;
        }

        /// <summary>
        /// Removes the maximize box by clearing the WS_MAXIMIZEBOX bit in the native window style.
        /// The native handle only exists once the window has been created, so this must run after
        /// that point.
        /// </summary>
        public void DisableMaximize()
        {
            //Disable maximizing
            var helper = new WindowInteropHelper(window);
            var windowLong = GetWindowLong(helper.Handle, GWL_STYLE);
            SetWindowLong(helper.Handle, GWL_STYLE, windowLong & ~WS_MAXIMIZEBOX);
        }

        /// <summary>
        /// The installer cannot work without the modified-files directory. If it is missing, the
        /// user is told and the process exits. Otherwise a watcher reports file-name and write
        /// changes in that directory.
        /// </summary>
        public void WatchModifiedFilesDir()
        {
            if (!Directory.Exists(SharedFunctions.BaseDir + sharedFunctions.FCModifiedFiles))
            {
                showDialog(Languages.GetString(88506), Languages.GetString(48032), Languages.GetString(52086), false);

                Environment.Exit(0);
                return;
            }

            modifiedFilesWatcher = new FileSystemWatcher
            {
                Path = SharedFunctions.BaseDir + sharedFunctions.FCModifiedFiles,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite
            };
            modifiedFilesWatcher.Changed += OnModifiedFilesDirChanged;
            modifiedFilesWatcher.Created += OnModifiedFilesDirChanged;
            modifiedFilesWatcher.Deleted += OnModifiedFilesDirChanged;
            modifiedFilesWatcher.Renamed += OnModifiedFilesDirChanged;

            modifiedFilesWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs on a watcher thread. The first change to a package-like file switches the watcher
        /// off and starts a thread that reloads settings and packages on the UI thread. This
        /// handler does not create a new watcher.
        /// </summary>
        private void OnModifiedFilesDirChanged(object sender, FileSystemEventArgs e)
        {
            // The endings are checked without a leading dot, so any path ending in these letters
            // counts.
            if (e.FullPath.EndsWith("a3") || e.FullPath.EndsWith("a1") || e.FullPath.EndsWith("bf") || e.FullPath.EndsWith("a4") || e.FullPath.EndsWith("a5") || e.FullPath.EndsWith("a2"))
            {
                if (modifiedFilesWatcher != null)
                {
                    modifiedFilesWatcher.EnableRaisingEvents = false;
                    // Setting the field to null makes further events, which may already be queued,
                    // fail the null check above, so only one reload thread starts from this
                    // watcher.
                    modifiedFilesWatcher = null;

                    refreshThread = new Thread(() =>
                    {
                        // The first 2 s wait lets a burst of file events settle. The loop then
                        // polls every 2 s until PackageInstall has set watchModifiedFiles back to
                        // true.
                        Thread.Sleep(2000);

                        Logging.Write("Catched file: " + e.FullPath);

                        while (!watchModifiedFiles)
                        {
                            Thread.Sleep(2000);
                        }

                        window.Dispatcher.Invoke(() =>
                        {
                            Logging.Write("Refreshing packages...");

                            LoadSettings();
                            LoadPackages();
                        });
                    });
                    refreshThread.Start();
                }
            }
        }

        /// <summary>
        /// Startup sequence. It first refuses to run from inside the game directory, judged by the
        /// game exe in bin or the base directory, or the main .fat file. It then hands the rest of
        /// startup to SelectPatchFile as a callback.
        /// </summary>
        public void InitWindow(ItemsControl wic)
        {
            if (File.Exists(SharedFunctions.BaseDir + "bin\\" + sharedFunctions.FCExe) || File.Exists(SharedFunctions.BaseDir + sharedFunctions.FCExe) || File.Exists(SharedFunctions.BaseDir + sharedFunctions.FCMainModifyFile + ".fat"))
            {
                Logging.Write("Mod Installer is in game directory. Exiting.");

                showDialog(Languages.GetString(54702), Languages.GetString(20145), Languages.GetString(52086), false);

                Environment.Exit(0);
            }

            SelectPatchFile(() =>
            {
                // Arguments are processed first. In OnlySaves mode the wiki pages, package list
                // and loading texts are skipped.
                ProcessArguments();
                if (!OnlySaves)
                {
                    WikiLoadPages(wic);
                    LoadPackages();

                    LoadingTextsLoad();
                }

                if (enableDiscord)
                {
                    //Discord SDK
                    try
                    {
                        startTimestamp = DateTimeOffset.Now.ToUnixTimeSeconds();

                        // NoRequireDiscord lets the SDK start without a running Discord client.
                        // Any failure here is only logged, and startup carries on.
                        discordClient = new Discord.Discord(0L /* Discord application id */, (ulong)Discord.CreateFlags.NoRequireDiscord);
                        discordClient.SetLogHook(Discord.LogLevel.Debug, (level, message) =>
                        {
                            Logging.Write("Discord SDK: " + SharedFunctions.devNote + level + " - " + message);
                        });

                        // The timer fires every 16 ms starting immediately, on a thread-pool
                        // thread rather than the UI thread.
                        discordTimer = new System.Threading.Timer((_) =>
                        {
                            DiscordTimer_Tick();
                        }, null, 0, 16);
                    }
                    catch (Exception ex)
                    {
                        Logging.Write("Discord SDK: " + SharedFunctions.devNote + ex.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Each tick pumps SDK callbacks, and the activity is rebuilt only when the countdown has
        /// gone below zero. After an update the counter is set to 300 and decremented, so the next
        /// update comes 301 ticks later, about 4.8 s at the nominal 16 ms period.
        /// </summary>
        private void DiscordTimer_Tick()
        {
            if (discordUpdateCnt < 0)
            {
                discordUpdateCnt = 300;

                // Process names are looked up without the ".exe" suffix, so "game.exe" is searched
                // for as "game". Any running match sets the presence state to playing.
                var procs = Process.GetProcessesByName(sharedFunctions.FCExe.Replace(".exe", ""));
                Discord.Activity activity;
                // For a game type with no branch below, the name and image stay empty strings.
                string gameName = "";
                string gameImage = "";

                if (sharedFunctions.CurrentGame == ModInstallerData.GameType.FC3)
                {
                    gameName = "Far Cry 3";
                    gameImage = "fc3mi";
                }

                if (sharedFunctions.CurrentGame == ModInstallerData.GameType.FC4)
                {
                    gameName = "Far Cry 4";
                    gameImage = "fc4mi";
                }

                if (sharedFunctions.CurrentGame == ModInstallerData.GameType.FC5)
                {
                    gameName = "Far Cry 5";
                    gameImage = "fc5mi";
                }

                if (sharedFunctions.CurrentGame == ModInstallerData.GameType.FCND)
                {
                    gameName = "Far Cry New Dawn";
                    gameImage = "fcndmi";
                }

                if (sharedFunctions.CurrentGame == ModInstallerData.GameType.FC6)
                {
                    gameName = "Far Cry 6";
                    gameImage = "fc6mi";
                }

                var activityManager = discordClient.GetActivityManager();
                activity = new Discord.Activity
                {
                    State = (procs.Length == 0 ? "" : "Playing the game"),
                    Details = "Game: " + gameName,
                    Assets =
                    {
                        LargeImage = gameImage,
                        LargeText = "Mod Installer v" + versionL + " for " + gameName
                    },
                    Timestamps =
                    {
                        Start = startTimestamp
                    }
                };
                // The result of the update is ignored.
                activityManager.UpdateActivity(activity, (res) =>
                {
                });
            }
            // Callback errors are swallowed so that a failing SDK call does not end the timer
            // loop, and the countdown still decreases.
            try
            {
                discordClient.RunCallbacks();
            }
            catch (Exception)
            {
            }
            discordUpdateCnt--;
        }

        /// <summary>
        /// Saves the settings that belong to the current mode: saves-only or full package settings.
        /// The Discord timer is then disposed before the client, so no new tick starts against a
        /// disposed client.
        /// </summary>
        public void CloseWindow()
        {
            if (OnlySaves)
            {
                SavesSaveSettings();
            }
            else
            {
                SaveSettings();
            }

            if (enableDiscord)
            {
                //Discord SDK
                try
                {
                    discordTimer.Dispose();
                    discordClient.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.Write("Discord SDK: " + SharedFunctions.devNote + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Wraps the shared write-permission check. On failure it shows a dialog and still returns
        /// the result, so callers decide whether to stop.
        /// </summary>
        private bool WritePermission()
        {
            var perm = sharedFunctions.WritePermission();
            if (!perm)
            {
                showDialog(Languages.GetString(54002), Languages.GetString(44930), Languages.GetString(52086), false);
            }
            return perm;
        }
    }
}
