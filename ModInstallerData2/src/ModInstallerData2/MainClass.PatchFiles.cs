/*
 * Saves the settings to XML, checks and packs the game's patch file, builds package and help
 * descriptions, launches the game, loads categories, handles command-line arguments and finds the
 * patch file. VerifyPatchFiles, Pack and ParseDescription do their work on a BackgroundWorker and
 * touch the UI only in RunWorkerCompleted, which runs on the UI thread. VerifyPatchFiles is the
 * gate of the file flows: RestorePatchFiles and SelectPatchFile pass their follow-up action to it,
 * and it runs that action only when the check finds no error. It also sets enablePackHash, which
 * Pack later passes on to sharedFunctions.Pack.
 */
using System;
using System.IO;
using System.IO.Compression;
using ModInstallerData;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Diagnostics;
using System.ComponentModel;

namespace ModInstallerData2
{
    public partial class MainClass
    {
        /// <summary>
        /// Rebuilds the whole settings document from the current state on each call, so anything
        /// left out here is dropped from the file.
        /// </summary>
        public void SaveSettings()
        {
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes")
            );
            XElement settings = new XElement("Settings");
            settings.Add(new XElement("PatchLocation", sharedFunctions.FatPath));
            settings.Add(new XElement("Debug", debug ? "true" : "false"));
            settings.Add(new XElement("Language", currentLanguage));
            settings.Add(new XElement("Scale", scale.ToString()));
            settings.Add(new XElement("ProfileLocation", profilePath));
            settings.Add(new XElement("LastSelectedSaveSlot", savesLastSlot));
            settings.Add(new XElement("PlatformType", platformType));
            settings.Add(new XElement("EnableDiscordPresence", enableDiscord ? "true" : "false"));
            settings.Add(new XElement("PackCredits", packCredits ? "true" : "false"));
            // Unlike the other flags, this one is written with bool.ToString(), which gives
            // "True"/"False" rather than the lowercase "true"/"false" used above.
            settings.Add(new XElement("SnowEE", enableSnowEasterEgg.ToString()));
            
            // The background image is written only for FC5 and ARK, so other games' files have no
            // BackgroundImage element.
            if (sharedFunctions.CurrentGame == GameType.FC5 || sharedFunctions.CurrentGame == GameType.ARK)
                settings.Add(new XElement("BackgroundImage", backgroundImageID.ToString()));

            XElement filesConfig = new XElement("ZipPairs");
            foreach(Package package in sharedFunctions.Packages)
            {
                // Packages named "--noname--" get no entry, so their Include and option choices
                // are not kept.
                if (package.Name == "--noname--")
                    continue;

                XElement filesConfigPair = new XElement("File");
                filesConfigPair.Add(new XAttribute("FileName",package.Filename));
                filesConfigPair.Add(new XAttribute("Include", package.Include ? "true" : "false"));
                // Options are written only when the package has them, as one Option element per
                // option holding the selected value, keyed by the option's ID attribute.
                if (package.OptionExist)
                {
                    XElement fileOptions = new XElement("Options");
                    foreach (PackageOption option in package.Options)
                    {
                        fileOptions.Add(new XElement("Option", option.OptionSelected.ToString(), new XAttribute("ID",option.OptionID)));
                    }
                    filesConfigPair.Add(fileOptions);
                }
                filesConfig.Add(filesConfigPair);
            }
            settings.Add(filesConfig);

            XElement categoriesConfig = new XElement("Categories");
            foreach (Category category in categories)
            {
                XElement categoriesConfigPair = new XElement("Category");
                // The attribute is called Name but holds the category's ID, so a category keeps
                // its collapsed state as long as its ID stays the same.
                categoriesConfigPair.Add(new XAttribute("Name", category.ID));
                categoriesConfigPair.Add(new XAttribute("Collapsed", category.IsCollapsed ? "true" : "false"));
                categoriesConfig.Add(categoriesConfigPair);
            }
            settings.Add(categoriesConfig);

            doc.Add(settings);
            try
            {
                // The old file is deleted first, then the document is saved again under the same
                // path.
                if (File.Exists(SharedFunctions.BaseDir + sharedFunctions.FCSettingsFile + settingsFileExt))
                    File.Delete(SharedFunctions.BaseDir + sharedFunctions.FCSettingsFile + settingsFileExt);
                doc.Save(SharedFunctions.BaseDir + sharedFunctions.FCSettingsFile + settingsFileExt);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Both catch blocks log the full exception and show the same dialog; a failed save
                // leaves no settings file behind if the delete has already run.
                Logging.Write("Error when saving settings!" + SharedFunctions.devNote + ex.ToString());
                showDialog.Invoke(Languages.GetString(98001), Languages.GetString(65032), Languages.GetString(52086));
            }
            catch (Exception ex)
            {
                Logging.Write("Error when saving settings!" + SharedFunctions.devNote + ex.ToString());
                showDialog.Invoke(Languages.GetString(98001), Languages.GetString(65032), Languages.GetString(52086));
            }
        }

        /// <summary>
        /// Checks if the FC_datapatch.fat file is correct.
        /// </summary>
        /// <param name="afterDone">Action to run after the verification is completed.</param>
        public void VerifyPatchFiles(Action afterDone)
        {
            // Result code written by the worker and read on completion: 0 means the file is
            // usable, 1 a bad content check or an unexpected error, 2 no access, 3 an I/O error
            // and 4 a missing file.
            int possibleError = 0;

            // The main window stays disabled behind the loading dialog until RunWorkerCompleted
            // enables it again.
            window.IsEnabled = false;
            headerPictureViewerBg.Visibility = Visibility.Visible;
            Window loadingWindow = showDialogLoading.Invoke(Languages.GetString(90327),Languages.GetString(29703),"","","");

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                if (File.Exists(sharedFunctions.FatPath))
                {
                    possibleError = 0;
                    try
                    {
                        if (File.ReadAllText(sharedFunctions.FatPath).Split('\u0004')[1].Contains("*"))
                        {
                            possibleError = 1;
                        }
                        else
                        {
                            // Opening with FileShare.None fails with an IOException (code 3) when
                            // another process has the file open, so this checks that the file is
                            // not in use.
                            File.Open(sharedFunctions.FatPath, FileMode.Open, FileAccess.Read, FileShare.None).Close();
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        possibleError = 2;
                    }
                    catch (IOException)
                    {
                        possibleError = 3;
                    }
                    catch (Exception ex)
                    {
                        Logging.Write("Error when verifying pack file!" + SharedFunctions.devNote + ex.ToString());
                        possibleError = 1;
                    }
                }
                else
                {
                    possibleError = 4;
                }
            };
            bw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                loadingWindow.Close();
                headerPictureViewerBg.Visibility = Visibility.Hidden;
                window.IsEnabled = true;
                // Pack hashing is turned on only after a check with no error, and is turned off
                // again by any failed check.
                enablePackHash = possibleError == 0;

                // Show error message if anything happened while checking, else call afterDone (Action).
                if (possibleError == 1)
                {
                    showDialog.Invoke(Languages.GetString(88506), Languages.GetString(56181), Languages.GetString(52086));
                }
                else if (possibleError == 2)
                {
                    showDialog.Invoke(Languages.GetString(88506), Languages.GetString(95281), Languages.GetString(52086));
                }
                else if (possibleError == 3)
                {
                    showDialog.Invoke(Languages.GetString(88506), Languages.GetString(71919), Languages.GetString(52086));
                }
                else if (possibleError == 4)
                {
                    showDialog.Invoke(Languages.GetString(88506), Languages.GetString(91721), Languages.GetString(52086));
                }
                else
                {
                    // afterDone runs only on success; after an error dialog, the caller's
                    // follow-up never runs.
                    afterDone();
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Pack the current collection of mods into the FC_datapatch.fat file.
        /// </summary>
        public void Pack()
        {
            // Stays -1 if sharedFunctions.Pack throws; the worker then finishes with an error, and
            // none of the result codes below matches, so no dialog is shown.
            int returnedVal = -1;

            // Watching the packages folder is paused during packing and turned back on in
            // RunWorkerCompleted, whatever the result.
            watchModifiedFiles = false;
            SharedFunctions.cancelPacking = false;
            // The taskbar is set to state 1 for the pack and back to 0 when it ends; codes 5 and 6
            // show states 3 and 2 only while their dialog is open.
            TaskbarStatus(1);

            window.IsEnabled = false;
            headerPictureViewerBg.Visibility = Visibility.Visible;
            // This loading dialog gets a cancel button and texts, unlike the one in
            // VerifyPatchFiles; SharedFunctions.cancelPacking is reset just above, so a cancel
            // from an earlier pack does not stop this one.
            Window loadingWindow = showDialogLoading.Invoke(Languages.GetString(66573), Languages.GetString(15514), Languages.GetString(78002), Languages.GetString(85402), Languages.GetString(98035));

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (object o, DoWorkEventArgs ea) =>
            {
                returnedVal = sharedFunctions.Pack(enablePackHash, packCredits, tempDir);
            };
            bw.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs ea) =>
            {
                loadingWindow.Close();
                headerPictureViewerBg.Visibility = Visibility.Hidden;
                window.IsEnabled = true;
                TaskbarStatus(0);

                // Each code has its own if, not else-if; since returnedVal holds one value, at
                // most one dialog is shown.
                if (returnedVal == 2)
                {
                    showDialog.Invoke(Languages.GetString(68246), Languages.GetString(14104), Languages.GetString(52086));
                }
                if (returnedVal == 3)
                {
                    showDialog.Invoke(Languages.GetString(52236), Languages.GetString(14104), Languages.GetString(52086));
                }
                if (returnedVal == 5)
                {
                    // Names of packages with duplicated config IDs, gathered during packing:
                    // repeats and nulls are removed and the rest joined with ", ". The list is
                    // cleared after the dialog so the next pack starts empty.
                    List<string> list = sharedFunctions.ConfigIDCheckerDuplicated.Distinct().ToList();
                    list.RemoveAll(item => item == null);
                    string pkgNames = string.Join(", ", list);
                    TaskbarStatus(3);
                    showDialog.Invoke(Languages.GetString(80355), Languages.GetString(14620, new LangRepl
                        {
                            ["packages"] = pkgNames
                        }), Languages.GetString(52086));
                    TaskbarStatus(0);
                    sharedFunctions.ConfigIDCheckerDuplicated.Clear();
                }
                if (returnedVal == 6)
                {
                    TaskbarStatus(2);
                    showDialog.Invoke(Languages.GetString(88506), Languages.GetString(35046), Languages.GetString(52086));
                    TaskbarStatus(0);
                }
                if (returnedVal == 100)
                {
                    // Code 100 refreshes the installed-packages view with InstalledPackagesOps(0)
                    // before its dialog.
                    InstalledPackagesOps(0);
                    showDialog.Invoke(Languages.GetString(45953), Languages.GetString(48528), Languages.GetString(52086));
                }
                if (returnedVal == 0)
                {
                    showDialog.Invoke(Languages.GetString(98047), Languages.GetString(65871), Languages.GetString(52086));
                }
                watchModifiedFiles = true;
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Searching in the packages
        /// </summary>
        /// <param name="term">The search term</param>
        public void SearchPackages(TextBox term)
        {
            // Searches only when the text is longer than minCharsToSearch. At the exact length, it
            // refreshes only when the text got shorter than the last term. For example, with a
            // limit of 2, backspacing "abc" to "ab" updates the list, but typing "ab" after "a"
            // does not, because the last term was still empty.
            if (term.Text.Length > minCharsToSearch)
            {
                searchTerm = term.Text;
                UpdateList();
                EasterEggLost(term);
            }
            else
            {
                if ((term.Text.Length == minCharsToSearch && term.Text.Length < searchTerm.Length))
                {
                    searchTerm = term.Text;
                    UpdateList();
                }
                else if (term.Text.Length == 0)
                {
                    searchTerm = term.Text;
                    UpdateList();
                }
            }
        }

        /// <summary>
        /// Parse the descriptions.
        /// </summary>
        /// <param name="package">Package ID to parse the description of</param>
        public void ParseDescription(Package package, bool onlyDesc = false)
        {
            BackgroundWorker bwUI = new BackgroundWorker();
            // Prepare the background worker
            bwUI.DoWork += (object o, DoWorkEventArgs ea) =>
            {
                // While the installed-packages view is open, nothing is built or parsed.
                // RunWorkerCompleted still runs, because the early return is not an error.
                if (installedPackagesOpened)
                {
                    return;
                }
                string headerDebug = "";
                // Debug
                if (debug)
                {
                    headerDebug += "[size=3][color=::main:color::]======Basic settings======[/color][/size]\n";
                    headerDebug += (package.DefaultInclude ? "[color=red]" : "") + "Default: " + package.DefaultInclude.ToString() + (package.DefaultInclude ? "[/color]" : "") + "\n";
                    headerDebug += (package.OnlyOne.Count > 0 ? "[color=red]" : "") + "OnlyOne: " + String.Join(",", package.OnlyOne.ToArray()) + (package.OnlyOne.Count > 0 ? "[/color]" : "") + "\n";
                    headerDebug += (package.IsReplacePackage ? "[color=red]" : "") + "IsReplace: " + package.IsReplacePackage.ToString() + (package.IsReplacePackage ? "[/color]" : "") + "\n";
                    headerDebug += "File: " + package.Filename + "\n\n";

                    if (package.OnlyOne.Count > 0)
                    {
                        headerDebug += "[size=3][color=::main:color::]======Packages with the same OnlyOne======[/color][/size]\n";
                        foreach (Package pkg in sharedFunctions.Packages)
                        {
                            // Lists every package that shares at least one OnlyOne entry with this
                            // one, including this package itself.
                            if (package.OnlyOne.Count(oo => pkg.OnlyOne.Contains(oo)) > 0)
                            {
                                headerDebug += pkg.Name + "\n";
                            }
                        }
                        headerDebug += "\n";
                    }

                    if (package.Files != null)
                    {
                        headerDebug += "[size=3][color=::main:color::]======Files in the package======[/color][/size]\n";
                        foreach (PackageFile file in package.Files)
                        {
                            headerDebug += (file.FromDatFile != "" ? "[color=lightgreen]" : "") + "FromDatFile: " + file.FromDatFile + (file.FromDatFile != "" ? "[/color]" : "") + "\n";
                            headerDebug += (file.UseHD ? "[color=lightgreen]" : "") + "UseHD: " + file.UseHD.ToString() + (file.UseHD ? "[/color]" : "") + "\n";
                            headerDebug += "Source: " + file.Source + "\n";
                            headerDebug += "Target: " + file.Target + "\n\n";
                        }
                    }
                    if (package.RequiredFile != null)
                    {
                        headerDebug += "[size=3][color=::main:color::]======Required files in the package======[/color][/size]\n";
                        foreach (string file in package.RequiredFile)
                        {
                            headerDebug += file + "\n";
                        }
                        headerDebug += "\n";
                    }
                    headerDebug += "[size=3][color=::main:color::]======Package description======[/color][/size]\n";
                }

                // Headers and pics
                bool Header1Exist = package.Header1 != null && package.Header1 != "";
                bool Header2Exist = package.Header2 != null && package.Header2 != "";
                string headers = "";
                // Builds a two-cell HTML table of header texts only when at least one exists. FC5
                // uses its title font and the others bold, and FC3 uses a different text colour.
                if (Header1Exist | Header2Exist)
                {
                    headers = "<table width=100%><tr><td style=\"text-align:center;" + (sharedFunctions.CurrentGame == GameType.FC5 ? "font-family:'FCZ Title';" : "font-weight:bold;") + "font-size:18px;color:#" + (sharedFunctions.CurrentGame == GameType.FC3 ? "f0cf28" : "fff") + "\">" + (Header1Exist ? package.Header1 : "") + "</td><td style=\"text-align:center;" + (sharedFunctions.CurrentGame == GameType.FC5 ? "font-family:'FCZ Title';" : "font-weight:bold;") + "font-size:18px;color:#" + (sharedFunctions.CurrentGame == GameType.FC3 ? "f0cf28" : "fff") + "\">" + (Header2Exist ? package.Header2 : "") + "</td></tr></table>";
                }
                bool HeaderPicture1Exist = package.HeaderPicture1 != null && package.HeaderPicture1 != "";
                bool HeaderPicture2Exist = package.HeaderPicture2 != null && package.HeaderPicture2 != "";
                if (HeaderPicture1Exist | HeaderPicture2Exist)
                {
                    // Each header picture becomes a link marked isHeader="1" around the image. A
                    // missing picture falls back to the [hdrimgpath] image, so the table keeps two
                    // cells.
                    headers += "<table width=100% style=\"margin-bottom:10px\"><tr><td>" + (HeaderPicture1Exist ? "<a href=\"[imgpath]" + package.HeaderPicture1 + "[/imgpath]\" isHeader=\"1\"><img src=\"[imgpath]" + package.HeaderPicture1 + "[/imgpath]\" style=\"width:320px;height:180px;\" /></a>" : "<img src=\"[hdrimgpath]\" style=\"width:320px;height:180px;\" />") + "</td><td>" + (HeaderPicture2Exist ? "<a href=\"[imgpath]" + package.HeaderPicture2 + "[/imgpath]\" isHeader=\"1\"><img src=\"[imgpath]" + package.HeaderPicture2 + "[/imgpath]\" style=\"width:318px;height:178px;\" /></a>" : "<img src=\"[hdrimgpath]\" style=\"width:320px;height:180px;\" />") + "</td></tr></table>";
                }

                // Filename
                string fileNameDesc = "[mainheader]" + package.Name + "[/mainheader]";

                // Dependency
                string deps = "";
                // The dependency box is added whenever Dependencies is not null, even when no
                // dependency is allowed by the current options and the list ends up empty.
                if (package.Dependencies != null)
                {
                    string installedDeps = "";
                    string packagesInClause = "";
                    foreach (PackageDependency dep in package.Dependencies)
                    {
                        if (dep.IsAllowedByOption(package))
                        {
                            installedDeps += "\n[*][color=::main:color::]" + dep.Name + "[/color]";
                            if (dep.Packages != null)
                            {
                                // Each allowed dependency adds its packages joined by "*" and then
                                // a comma; for example, dependencies with [a, b] and [c] give
                                // "a*b,c,". The select link is added only if this string is not
                                // empty.
                                packagesInClause += String.Join("*", dep.Packages.ToArray()) + ",";
                            }
                        }
                    }
                    deps = "[box][boxheader]" + Languages.GetString(74320) + "[/boxheader][boxdesc]" + Languages.GetString(21007) + "\n";
                    if (packagesInClause != "")
                    {
                        deps += "[url=select_deps;" + packagesInClause + "]" + Languages.GetString(65120) + "[/url]";
                    }
                    deps += "[list]" + installedDeps + "[/list][/boxdesc][/box]";
                }

                // Final parse
                ParseDescription(fileNameDesc + deps + headerDebug + package.Description, SharedFunctions.BaseDir + package.Internal_ModifiedFilesDir + "\\" + package.Filename, headers);
            };

            // What happen after the work is done
            bwUI.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs ea) =>
            {
                if (ea.Error == null)
                {
                    if (!onlyDesc)
                    {
                        // With onlyDesc the description is refreshed but the UI mode and option
                        // controls stay as they are.
                        ChangeUI(0);
                        // Set the options if exists.
                        if (package.OptionExist)
                        {
                            optionSelectedPackage = package.ID;
                            // Loops over the option controls but fills only as many as the package
                            // has options. Controls past package.Options.Count keep their earlier
                            // text, and only after that does the UI switch to mode 1.
                            for (int i = 0; i < packageOptionUIs.PackageOptions.Count; i++)
                            {
                                if (i < package.Options.Count)
                                {
                                    packageOptionUIs.PackageOptionNames[i].Text = package.Options[i].OptionName;
                                    OptionChangeSelected(0,i);
                                }
                            }
                            ChangeUI(1);
                        }
                    }
                }
                else
                {
                    showDialog.Invoke(Languages.GetString(88506), Languages.GetString(38789), Languages.GetString(52086));
                    Logging.Write("And error occured when reading package description!" + SharedFunctions.devNote + package.Filename);
                    Logging.Write(ea.Error.ToString());
                }
            };

            // Start the background thread
            bwUI.RunWorkerAsync();
        }

        /// <summary>
        /// Run FC4/FC5
        /// </summary>
        public void RunTheGame()
        {
            try
            {
                // Get basic folder
                string BinFolder = sharedFunctions.FatPath.Replace("\\" + sharedFunctions.FCDataPath + sharedFunctions.FCMainModifyFile + ".fat", "\\bin");
                // Get executable file
                string gameExe = BinFolder + "\\" + sharedFunctions.FCExe;

                if (!File.Exists(gameExe))
                {
                    showDialog.Invoke(Languages.GetString(85751), Languages.GetString(17749, new LangRepl
                            {
                                ["type"] = sharedFunctions.FCVer,
                                ["exefile"] = sharedFunctions.FCExe
                            }), Languages.GetString(52086));
                    return;
                }

                Process gameProcess = new Process();
                gameProcess.StartInfo.FileName = gameExe;
                gameProcess.StartInfo.WorkingDirectory = BinFolder;
                // Only FC3 is started with the -skipintro argument.
                if (sharedFunctions.CurrentGame == GameType.FC3)
                {
                    gameProcess.StartInfo.Arguments = "-skipintro";
                }
                gameProcess.Start();
            }
            catch (Exception)
            {
                Logging.Write("Can't launch the game. Low permissions!");
                showDialog.Invoke(Languages.GetString(54002), Languages.GetString(44930), Languages.GetString(52086));
            }
        }

        /// <summary>
        /// Loading the categories.
        /// </summary>
        public void LoadCategories()
        {
            Logging.Write("Loading categories...");
            categories.Clear();
            // Running list position shared by all three passes, so own categories come first, then
            // config categories, and the uncategorized one last.
            int i = 0;
            bool isCollapsed = false;

            // First - loading the OwnCategories
            var packagesWithOwnCat = sharedFunctions.Packages.Where(pkg => pkg.OwnCategory != null);
            if (packagesWithOwnCat.Count() > 0)
            {
                foreach (Package package in packagesWithOwnCat)
                {
                    if (categories.Where(ctg => ctg.Name == package.OwnCategory).Count() == 0)
                    {
                        // Own categories get IDs from 100000 upward in order of creation, for
                        // example 100000 and then 100001. The list is cleared above, so these
                        // numbers depend only on the order of the packages.
                        Category cat = new Category
                        {
                            ID = (categories.Count() + 100000).ToString(),
                            ListID = i,
                            Name = package.OwnCategory
                        };

                        // TryGetValue sets isCollapsed to false when the ID has no entry, so
                        // unknown categories start expanded.
                        categoriesCollapsed.TryGetValue(cat.ID, out isCollapsed);
                        cat.IsCollapsed = isCollapsed;
                        categories.Add(cat);
                        i++;
                        Logging.Write("Added own category: " + package.OwnCategory);
                    }
                }
            }

            // Second - get categories from the config
            XElement confCat = Config.GetConfig("Categories"); ;
            if (confCat != null)
            {
                IEnumerable<XElement> categoryHeaders = confCat.Elements("category");
                if (categoryHeaders != null)
                {
                    foreach (var categoryHeader in categoryHeaders)
                    {
                        // A category element with empty text takes its name from the language
                        // string whose number is in its stringID attribute.
                        string categName = ((categoryHeader.Value == null || categoryHeader.Value == "") ? Languages.GetString(Int32.Parse(categoryHeader.Attribute("stringID").Value)) : categoryHeader.Value);
                        Category joinCat = categories.Where(ctg => ctg.Name == categName).FirstOrDefault();
                        if (joinCat != null)
                        {
                            // A config category with the same name as an own category takes over
                            // that category's ID but keeps its earlier list position and collapsed
                            // state.
                            joinCat.ID = categoryHeader.Attribute("id").Value;
                            Logging.Write("Category " + categName + " was joined with OwnCategory.");
                        }
                        else
                        {
                            Category cat = new Category();
                            cat.ID = categoryHeader.Attribute("id").Value;
                            cat.ListID = i;
                            cat.Name = categName;
                            categoriesCollapsed.TryGetValue(cat.ID, out isCollapsed);
                            cat.IsCollapsed = isCollapsed;
                            // Category "99" is always collapsed, whatever its saved state.
                            if (cat.ID == "99") { cat.IsCollapsed = true; }
                            categories.Add(cat);
                            i++;
                        }
                    }
                }
            }

            // Last - uncategorized
            Category cat2 = new Category();
            // ID "0" is the fallback that VerifyPackagesCategories gives to packages whose
            // category is not found.
            cat2.ID = "0";
            cat2.ListID = i;
            cat2.Name = Languages.GetString(97361);
            categoriesCollapsed.TryGetValue(cat2.ID, out isCollapsed);
            cat2.IsCollapsed = isCollapsed;
            categories.Add(cat2);
            Logging.Write("Loading categories completed.");
        }

        /// <summary>
        /// Execuate the given arguments.
        /// </summary>
        public void ProcessArguments()
        {
            string[] args = Environment.GetCommandLineArgs();
            // Starts at 1 because the first element of GetCommandLineArgs is the program itself.
            // Each argument is handled on its own in the order given.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "-saves")
                {
                    OnlySaves = true;
                    savesButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
                else if (args[i] == "-console")
                {
                    GetConsole();
                }
                else if (args[i].EndsWith("_prepacked"))
                {
                    Prepacked_Create(args[i]);
                }
                else if (args[i].EndsWith(".prepacked.xml"))
                {
                    Prepacked_Unpack(args[i]);
                }
                else if (args[i].EndsWith(".a3p"))
                {
                    // A preset path is only stored here, so that it can be loaded once the
                    // categories exist.
                    argumentLoadPreset = args[i]; // We need to load the categories first....
                }
                else
                {
                    // Any other argument that names an existing file is installed as a package;
                    // anything else is ignored.
                    if (File.Exists(args[i]))
                    {
                        PackageInstall(args[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Get the correct help description for the UI element.
        /// </summary>
        /// <param name="ui_control_name">UI element name.</param>
        public void UIHelpDescriptions(string ui_control_name)
        {
            if (installedPackagesOpened)
            {
                ChangeUI(0);
                return;
            }
            string desc = "";
            // Maps the hovered control's name to its help text. A name not listed leaves desc
            // empty and clears the description box.
            if (ui_control_name == "search_field")
            {
                desc = Languages.GetString(24398);
            }
            else if (ui_control_name == "button_editor")
            {
                desc = Languages.GetString(41543);
            }
            else if (ui_control_name == "button_run")
            {
                desc = Languages.GetString(99054);
            }
            else if (ui_control_name == "button_clear")
            {
                desc = Languages.GetString(36443);
            }
            else if (ui_control_name == "button_restore")
            {
                desc = Languages.GetString(43770);
            }
            else if (ui_control_name == "button_pack")
            {
                desc = Languages.GetString(83610);
            }
            else if (ui_control_name == "fat_path")
            {
                desc = Languages.GetString(17749, new LangRepl
                {
                    ["type"] = sharedFunctions.FCVer,
                    ["exefile"] = sharedFunctions.FCExe
                });
            }
            else if (ui_control_name == "profile_path")
            {
                desc = Languages.GetString(49620);
            }
            else if (ui_control_name == "button_sadd")
            {
                desc = Languages.GetString(45780);
            }
            else if (ui_control_name == "button_saves")
            {
                desc = Languages.GetString(40687);
            }
            else if (ui_control_name == "button_patch")
            {
                desc = Languages.GetString(84320);
            }
            else if (ui_control_name == "button_conflicting")
            {
                desc = Languages.GetString(44518);
            }
            else if (ui_control_name == "button_preset")
            {
                desc = Languages.GetString(98034);
            }
            else if (ui_control_name == "button_expand")
            {
                desc = Languages.GetString(40358);
            }
            else if (ui_control_name == "button_wiki")
            {
                desc = Languages.GetString(84892);
            }
            else if (ui_control_name == "button_installed")
            {
                desc = Languages.GetString(64035);
            }
            desc = desc.Replace("\n", Environment.NewLine);
            if (desc != "")
                ParseDescription(desc, SharedFunctions.BaseDir + "ModInstaller.bin");
            else
                packageDescription.Text = null;
            // "button_updates" is not in the chain above, so the box is first cleared and then
            // filled with the update text and the changelog.
            if (ui_control_name == "button_updates")
                ParseDescription(Languages.GetString(47032) + updaterChangelog, SharedFunctions.BaseDir + "ModInstaller.bin");
            ChangeUI(0);
        }

        /// <summary>
        /// Restore the FC4_datapatch.fat file.
        /// (Checks for file integrity first)
        /// </summary>
        public void RestorePatchFiles()
        {
            // Nothing is verified or restored without write access. RestoreAfterVerify runs only
            // if VerifyPatchFiles finds no error.
            if (!WritePermission())
                return;
                
            VerifyPatchFiles(RestoreAfterVerify);
        }

        /// <summary>
        /// Select the pack file.
        /// </summary>
        /// <param name="afterDone">Action to run after done.</param>
        /// <param name="forceSelect">Force select the file.</param>
        /// <param name="badVerify">Verifying failed.</param>
        public void SelectPatchFile(Action afterDone, bool forceSelect = false, bool badVerify = false)
        {
            // Without write access, and unless a choice is forced, the follow-up runs at once with
            // the current path.
            if (!forceSelect && !WritePermission())
            {
                afterDone();
                return;
            }

            // When the saved path is missing, looks up the game's install folder in the Ubisoft
            // launcher keys under HKLM, using the launcher game ID.
            if (!File.Exists(sharedFunctions.FatPath) && !forceSelect)
            {
                Logging.Write("Trying to find the game via Uplay registry keys...");
                string id = sharedFunctions.GetLauncherGameID("uplay");
                using RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Ubisoft\\Launcher\\Installs\\"+id, false);
                if (key != null)
                {
                    object o = key.GetValue("InstallDir");
                    if (o != null)
                    {
                        string instDir = o as string;
                        // The registry folder uses forward slashes; they are changed to
                        // backslashes, and the data path and patch file name are added to it.
                        instDir = instDir.Replace("/","\\") + sharedFunctions.FCDataPath + sharedFunctions.FCMainModifyFile + ".fat";
                        if (File.Exists(instDir))
                        {
                            sharedFunctions.FatPath = instDir;
                            Logging.Write("Got game path from registry key.");
                            SaveSettings();

                            if (!WritePermission())
                            {
                                afterDone();
                                return;
                            }
                            VerifyPatchFiles(delegate() { done(); });
                            return;
                        }
                        else
                        {
                            // A registry folder without the patch file clears FatPath, so the file
                            // chooser below opens.
                            sharedFunctions.FatPath = "";
                        }
                    }
                }
            }

            // An existing path that was neither forced nor marked bad is verified first.
            // showFileChooser then sees that the file exists and runs afterDone without opening a
            // dialog.
            if (!forceSelect && !badVerify && File.Exists(sharedFunctions.FatPath))
            {
                VerifyPatchFiles(delegate () { showFileChooser(); });
                return;
            }
            showFileChooser();

            void done()
            {
                afterDone();
            }

            void showFileChooser()
            {
                // In the badVerify case with an existing file, the chooser is skipped and
                // afterDone runs at once.
                if (!forceSelect && File.Exists(sharedFunctions.FatPath))
                {
                    afterDone();
                    return;
                }

                OpenFileDialog fileDialog = new OpenFileDialog
                {
                    Title = Languages.GetString(84320),
                    Filter = sharedFunctions.FCMainModifyFile + ".fat|" + sharedFunctions.FCMainModifyFile + ".fat",
                    FileName = sharedFunctions.FCMainModifyFile + ".fat"
                };
                if (fileDialog.ShowDialog() == true)
                {
                    // The chosen path is lowercased before it is saved and verified. afterDone
                    // then runs only if the verification succeeds.
                    sharedFunctions.FatPath = fileDialog.FileName.ToLowerInvariant();
                    Logging.Write("Patch file chosen: " + sharedFunctions.FatPath);
                    SaveSettings();
                    VerifyPatchFiles(done);
                    return;
                }
                // Cancelling the dialog keeps the old path and still runs afterDone.
                Logging.Write("No patch file chosen.");
                afterDone();
            }
        }
    }
}
