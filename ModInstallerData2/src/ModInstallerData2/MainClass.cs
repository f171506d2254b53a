/*
 * Drives a mod installer's main window: it wires the WPF controls it is given, loads and filters
 * the package list, restores saved settings and keeps the package list view in step with each
 * package's state. Loading runs in two chained BackgroundWorker phases. The first parses hashes,
 * installed packages, JSON and INI data, drops invalid packages, then loads settings, categories
 * and dependencies. The second checks backups, missing paks and game-specific files, shows
 * warnings and finally restores backups and refreshes packages. All phases share
 * sharedFunctions.Packages, and each package's ListItemIndex must match its button's position in
 * listViewButton, which is the ItemsSource of the bound ItemsControl.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using Discord;
using K4os.Compression.LZ4.Streams;
using Microsoft.Win32;
using ModInstallerData;
using TheArtOfDev.HtmlRenderer.Core;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using TheArtOfDev.HtmlRenderer.WPF;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace ModInstallerData2;

public partial class MainClass
{
    /// <summary>
    /// Win32 window style read; GWL_STYLE is the style offset and WS_MAXIMIZEBOX the style bit for
    /// the maximize button.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int GetWindowLong(nint hWnd, int nIndex);

    /// <summary>
    /// Win32 style write; it takes a whole style value, so a single bit is changed by reading the
    /// current style, editing it and writing it back.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int SetWindowLong(nint hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// Win32 call that flashes a window's caption and taskbar button as described by a FLASHWINFO
    /// structure passed by reference; FLASHW_ALL and FLASHW_TIMERNOFG below are its flag values.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int FlashWindowEx(ref FLASHWINFO pwfi);

    /// <summary>
    /// Returns a standard device handle; with STD_OUTPUT_HANDLE it gives the console output handle
    /// of the process.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    private static extern nint GetStdHandle(int nStdHandle);

    /// <summary>
    /// Creates a console for this GUI process, so console output has somewhere to appear.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    private static extern int AllocConsole();

    /// <summary>
    /// Standard Win32 values: -11 selects standard output, -16 the window style, 0x10000 the
    /// maximize box style, and 5 is the show command for ShowWindow.
    /// </summary>
    private const int STD_OUTPUT_HANDLE = -11;
    private const int GWL_STYLE = -16;
    private const int WS_MAXIMIZEBOX = 0x10000;
    private const int SW_SHOW = 5;
    private const uint FLASHW_ALL = 3;
    private const uint FLASHW_TIMERNOFG = 12;

    /// <summary>
    /// Dialog delegate passed in by the window; its bool result is used as the user's confirmation,
    /// as in LoadPackages and ListItemSelect.
    /// </summary>
    private readonly MainClass.ShowDialog showDialog;

    private readonly MainClass.ShowInputDialog showInputDialog;

    /// <summary>
    /// Returns the loading Window it opens, and callers must Close that window themselves before
    /// opening the next one.
    /// </summary>
    private readonly MainClass.ShowDialogLoading showDialogLoading;

    private Timer? discordTimer;

    private Discord.Discord? discordClient;

    private long startTimestamp;

    private int discordUpdateCnt;

    /// <summary>
    /// Nine fixed 16-hex-digit identifiers, kept as text rather than parsed into numbers.
    /// </summary>
    private readonly string[] rewardEditorItemsIDs = new[]
    {
        "9D78A1F366072000",
        "3545A4F366072000",
        "29E198F366072000",
        "D258A1F366072000",
        "B38AB6F364072000",
        "772CB7F364072000",
        "8216B7F364072000",
        "0603B7F364072000",
        "2318564A67072000"
    };

    /// <summary>
    /// Preset file extension, stored without a leading dot, unlike settingsFileExt below.
    /// </summary>
    private const string presetExt = "a3p";

    // ReSharper disable once InconsistentNaming
    public static HttpClient? httpClient;

    /// <summary>
    /// UpdateList leaves category view for search view only when searchTerm is longer than this, so
    /// a 3-character term searches while 1 or 2 characters still show categories.
    /// </summary>
    private const int minCharsToSearch = 2;

    /// <summary>
    /// When set, LoadPackages keeps the parsed packages but marks them as not to install, skips
    /// list building and verification, opens the saves view and returns early; it also stops the
    /// process from exiting when no package was found.
    /// </summary>
    public bool OnlySaves;

    /// <summary>
    /// Filled by LoadCategories during loading; UpdateList and ListItemCategory address it by
    /// position.
    /// </summary>
    public readonly List<Category> categories;

    private Dictionary<int, string>? wikiPages;

    /// <summary>
    /// Saves keyed by a long id; null when LoadSaves returns none, otherwise its Count is added to
    /// the saves button label.
    /// </summary>
    private Dictionary<long, SavesEntry>? saves;

    /// <summary>
    /// Bound as ic.ItemsSource in the constructor, so Clear and Add here change the visible list;
    /// an entry's position is what Package.ListItemIndex refers to.
    /// </summary>
    public ObservableCollection<ListButton> listViewButton;

    /// <summary>
    /// Per-user scratch folder under the system temp path, ending in a backslash so file names can
    /// be appended directly.
    /// </summary>
    private readonly string tempDir;

    private readonly List<string> cachedPics;

    /// <summary>
    /// Category name to collapsed flag, read from the Categories element of the settings file;
    /// LoadSettings replaces it with a new dictionary each time.
    /// </summary>
    private Dictionary<string, bool> categoriesCollapsed;

    /// <summary>
    /// Gates the MD5 comparison of package files in LoadPackages.
    /// </summary>
    private bool enablePackHash;

    /// <summary>
    /// Read from the Debug setting; adds DEFAULT and ONLYONE markers to names in the list and runs
    /// BackupAndRestoreMD5(false) after loading.
    /// </summary>
    private bool debug;

    private int optionSelectedPackage;

    /// <summary>
    /// Read from the Scale setting, 0 when absent; ScaleWindow runs right after settings are read.
    /// </summary>
    private int scale;

    private const double aspectRatio = 1.5411;

    /// <summary>
    /// When true, UpdateList shows only packages whose State is 2 instead of categories or search
    /// results.
    /// </summary>
    private bool showPackagesInCollision;

    /// <summary>
    /// Stays true when the settings file has no EnableDiscordPresence element; only a value other
    /// than true turns it off.
    /// </summary>
    private bool enableDiscord = true;

    private bool packCredits = true;

    private bool installedPackagesOpened;

    private FileSystemWatcher? modifiedFilesWatcher;

    private Thread? refreshThread;

    /// <summary>
    /// Controls handed in by the window and assigned only in the full constructor; the game-only
    /// constructor leaves them unset, so methods that touch the UI need the full constructor.
    /// </summary>
    private readonly ItemsControl ic;

    /// <summary>
    /// Static, so the last constructed instance decides which window LoadPackages disables during
    /// loading and re-enables afterwards.
    /// </summary>
    public static Window? window;

    private readonly HtmlPanel packageDescription;

    private readonly Rectangle headerPictureViewerBg;

    private readonly Image headerPictureViewer;

    // ReSharper disable once InconsistentNaming
    private PackageOptionUI? packageOptionUIs;

    private readonly ScrollViewer packageOptionScrollView;

    private readonly Label packageOptionHeader;

    /// <summary>
    /// Taskbar COM object; HrInit is called on it in the constructor before any other use.
    /// </summary>
    private readonly ITaskbarList4 _taskbarList;

    private readonly Button savesButton;

    /// <summary>
    /// Disabled after loading when some packages failed to parse; ShowConflictingPackages shows
    /// either this or button_pack, never both.
    /// </summary>
    private readonly Button button_conflicting;

    private readonly Button button_pack;

    private readonly Button update_button;

    private readonly TextBlock langEntryHeader;

    /// <summary>
    /// Game data file names and relative paths; the paths use backslashes and are relative to the
    /// game folder.
    /// </summary>
    private const string customRewardsFile = "Z Rewards My Custom.a3";

    private const string rewardObjectPath = "databases\\generic\\rewardobject.ndb";

    private const string customWeaponsFile = "Z My Weapons Stats.a3";

    private const string nomadPath = "generated\\nomadobjecttemplates_rt.fcb";

    private const string customSightFile = "Z My Sights.a3";

    private string updaterChangelog = "";

    private readonly Image backgroundImage;

    /// <summary>
    /// Holds the package list, the include selections and the game-specific helpers; both
    /// constructors create it after SharedFunctions.BaseDir is set.
    /// </summary>
    public readonly SharedFunctions sharedFunctions;

    /// <summary>
    /// Includes the dot, since it is appended straight to FCSettingsFile.
    /// </summary>
    private readonly string settingsFileExt = ".xml";

    /// <summary>
    /// Empty or short terms keep UpdateList in category view; see minCharsToSearch.
    /// </summary>
    private string searchTerm = "";

    /// <summary>
    /// LoadSettings fills this from the Language setting only while it is still empty, so a value
    /// already present wins.
    /// </summary>
    private string currentLanguage = "";

    /// <summary>
    /// Read from settings only for CP77 and Nomad, defaulting to 1 when the element is missing.
    /// </summary>
    private int backgroundImageID = 1;

    /// <summary>
    /// Lower-cased ProfileLocation from settings; passed to LoadSaves and ListAllBackups.
    /// </summary>
    public string profilePath = "";

    public string savesLastSlot = "";

    private bool watchModifiedFiles = true;

    /// <summary>
    /// When non-empty at the end of loading, PresetImportExport imports this preset once and the
    /// field is cleared, so a later reload does not import it again.
    /// </summary>
    private string argumentLoadPreset = "";

    private string platformType = "";

    /// <summary>
    /// Set once in the full constructor as #RRGGBB strings from application resources; empty when
    /// the game-only constructor is used.
    /// </summary>
    private readonly string mainColor = "";

    private readonly string headerColor = "";

    private readonly string textColor = "";

    /// <summary>
    /// Style sheet for package descriptions; tokens such as ::text:color:: and ::main:color:: are
    /// not CSS and stand where colours go, and the constructor appends a game-specific .header-text
    /// rule using ::header:color::.
    /// </summary>
    private string packageDescriptionCss =
        /*lang=CSS*/
        "\r" +
        "\n            body {color: ::text:color::; margin: 0; font-family: 'DIN 1451 W1G Mittelschrift'; font-size: 17px; padding: 2px;}\r\n            table {border-collapse:collapse;}\r\n            table, table th, table td {padding:3px;}\r\n            table.bdr, table.bdr th, table.bdr td {border:1px solid #dcdcdc;}\r\n            ol, ul, p {margin-top:0;padding-top:0;}\r\n            img {max-width:100%;}\r\n            a,a:link,a:visited,a:hover,a:active {color: ::main:color::;}";

    /// <summary>
    /// Read from the SnowEE setting as an integer, 1 when absent.
    /// </summary>
    private int enableSnowEasterEgg = 1;

    // Easter egg
    private int easterEggLost = -10;

    private Timer? easterEggLostTimer;

    /// <summary>
    /// Full constructor for the interactive window; it stores the controls and then does start-up
    /// work in order: base directory, temp-location check, SharedFunctions, file-name migration,
    /// empty lists, temp folder, data file check, update leftovers, fonts, colours and CSS, then UI
    /// and version setup.
    /// </summary>
    public MainClass(GameType currentGame, ItemsControl Ic, Window Window, HtmlPanel PackageDescription,
        Rectangle HeaderPictureViewerBg,
        Image HeaderPictureViewer, ScrollViewer PackageOptionScrollView, Label PackageOptionHeader, Button SavesButton,
        Button Button_conflicting, Button Button_pack, Button Update_button,
        TextBlock LangEntryHeader, TextBlock versionText, Image BackgroundImage, ShowDialog ShowDialogInstance,
        ShowInputDialog ShowInputDialogInstance, ShowDialogLoading ShowDialogLoadingInstance)
    {
        // HrInit must be the first call made on a new taskbar list object, so it comes before
        // anything else uses it.
        _taskbarList = (ITaskbarList4)new CTaskbarList();
        _taskbarList.HrInit();

        ic = Ic;
        window = Window;
        packageDescription = PackageDescription;
        headerPictureViewerBg = HeaderPictureViewerBg;
        headerPictureViewer = HeaderPictureViewer;
        packageOptionScrollView = PackageOptionScrollView;
        packageOptionHeader = PackageOptionHeader;
        savesButton = SavesButton;
        button_conflicting = Button_conflicting;
        button_pack = Button_pack;
        langEntryHeader = LangEntryHeader;
        update_button = Update_button;
        backgroundImage = BackgroundImage;
        showDialog = ShowDialogInstance;
        showInputDialog = ShowInputDialogInstance;
        showDialogLoading = ShowDialogLoadingInstance;

        using Process currentProcess = Process.GetCurrentProcess();
        // Directory of the running executable plus a trailing backslash; every path in this class
        // is built by plain concatenation onto it.
        SharedFunctions.BaseDir = Path.GetDirectoryName(currentProcess.MainModule?.FileName) + "\\";

       // Lower-cases the path and looks for a \temp\ folder anywhere in it; for example
       // C:\Users\X\AppData\Local\Temp\ModInstaller\ matches, so the user is told and the process
       // ends.
       if (SharedFunctions.BaseDir.ToLowerInvariant().Contains("\\temp\\"))
       {
         Logging.Write("Mod Installer is in temp directory. Exiting.");
         // The dialog must come before Environment.Exit, which ends the process at once.
         showDialog("LOCATION", $"Mod Installer must NOT be in the temp directory.", "OK", false, "", false, true);
         Environment.Exit(0);
       }

        // Created only after BaseDir is set, since paths built from BaseDir follow.
        sharedFunctions = new SharedFunctions(version, currentGame);

        // Runs before the package list and settings are touched, so later steps see the migrated
        // file names.
        MigrateOldFileNames();

        sharedFunctions.Packages = [];
        categories = [];
        listViewButton = [];
        // Binding the collection once means later Clear and Add calls in UpdateList update the
        // view without re-binding.
        ic.ItemsSource = listViewButton;

        // The folder is created when missing and emptied on every start through ClearTempDir.
        tempDir = Path.GetTempPath() + "ModInstallerTemp\\";
        cachedPics = [];
        if (!Directory.Exists(tempDir))
        {
            Directory.CreateDirectory(tempDir);
        }

        sharedFunctions.ClearTempDir(tempDir);

        // Without ModInstaller.bin next to the executable there is nothing to load, so the process
        // ends with code 0 after logging; no dialog is shown.
        if (!File.Exists(SharedFunctions.BaseDir + "ModInstaller.bin"))
        {
            Logging.Write("Main data file doesn't exist!");
            Environment.Exit(0);
        }

        // An .exe.bak left after a self-update is removed; a failure, for example while the file
        // is still locked, is only logged and start-up continues.
        if (File.Exists(sharedFunctions.MIExe + ".exe.bak"))
        {
            try
            {
                File.Delete(sharedFunctions.MIExe + ".exe.bak");
            }
            catch (Exception)
            {
                Logging.Write("Can't delete backup of main exe after update!");
            }
        }

        if (File.Exists(SharedFunctions.BaseDir + $"hashes_.md5"))
        {
            File.Delete(SharedFunctions.BaseDir + $"hashes_.md5");
        }

        // Fonts embedded as resources in this assembly are registered with HtmlRenderer so the
        // font-family names used in the description CSS can be resolved.
        foreach (FontFamily fontFamily in Fonts.GetFontFamilies(
                     new Uri("pack://application:,,,/ModInstallerData2;Component/"), "./Resources/"))
        {
            // Add font for HTML render
            HtmlRender.AddFontFamily(fontFamily);
        }

        // The null-forgiving operator makes the handler fit the event's delegate signature.
        packageDescription.LinkClicked += OnLinkClicked!;

        // Each colour resource is turned into #RRGGBB with two upper-case hex digits per channel
        // and alpha dropped; for example R=255, G=128, B=0 gives #FF8000.
        Color color = (Color)Application.Current.FindResource("ui_mainColor");
        mainColor = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        color = (Color)Application.Current.FindResource("ui_headerColor");
        headerColor = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        color = (Color)Application.Current.FindResource("ui_textColor");
        textColor = $"#{color.R:X2}{color.G:X2}{color.B:X2}";

        // Nomad gets a 24px header with its own font, left padding and a 3px bottom border; other
        // games get a 22px bold header.
        if (currentGame == GameType.Nomad)
        {
            /*lang=CSS*/
            packageDescriptionCss +=
                ".header-text {color: ::header:color::;font-size:24px;margin-bottom:10px;font-family:'TitlingGothicFB CompMedium';padding-left:10px;border-bottom: 3px solid ::header:color::}";
        }
        else
        {
            /*lang=CSS*/
            packageDescriptionCss +=
                ".header-text {color: ::header:color::;font-size:22px;font-weight:bold;margin-bottom:10px}";
        }

        ChangeUI(0);

        DisableMaximize();

        LoadVersionNumber(versionText);

        // Created last and stored in a static field, so each full construction replaces the shared
        // client.
        httpClient = new HttpClient();
    }

    /// <summary>
    /// Constructor without a window: it sets BaseDir and SharedFunctions, creates empty include
    /// dictionaries and category state and loads the language directly, but creates no temp folder,
    /// checks no files and wires no controls.
    /// </summary>
    public MainClass(GameType currentGame)
    {
        using Process currentProcess = Process.GetCurrentProcess();
        SharedFunctions.BaseDir = Path.GetDirectoryName(currentProcess.MainModule?.FileName) + "\\";

        sharedFunctions = new SharedFunctions(version, currentGame);

        sharedFunctions.Packages = [];
        categories = [];

        tempDir = Path.GetTempPath() + "ModInstallerTemp\\";
        cachedPics = [];

        sharedFunctions.IncludeFile = [];
        sharedFunctions.IncludeFileOption = [];
        categoriesCollapsed = [];

        Languages.LoadLanguage(ref currentLanguage);
    }

    /// <summary>
    /// Reloads all packages in two background phases and keeps the window disabled until the first
    /// phase has finished; with disableUserSelectedPackages the user must confirm first, and then
    /// the saved include choices are cleared and installed packages are not read.
    /// </summary>
    public void LoadPackages(bool disableUserSelectedPackages = false)
    {
        // Declining the confirmation returns before anything is cleared, so the current list stays
        // unchanged.
        if (disableUserSelectedPackages && !showDialog(Languages.GetString(90202),
                Languages.GetString(98221), Languages.GetString(39552),
                true, Languages.GetString(49607), false, true))
        {
            return;
        }

        if (disableUserSelectedPackages)
        {
            sharedFunctions.IncludeFile.Clear();
            sharedFunctions.IncludeFileOption.Clear();
            Logging.Write($"Removed user selection of packages.");
        }

        Logging.Write("Loading packages...");

        // The list is emptied before the worker starts, so ParseJson and ParseIni fill it from
        // scratch.
        sharedFunctions.Packages.Clear();

        TaskbarStatus(1);

        // The window is disabled and the header background shown as a loading cover until the
        // completion handler below reverses both.
        window!.IsEnabled = false;
        headerPictureViewerBg.Visibility = Visibility.Visible;

        // Captured by the closures below and replaced at each phase; each replacement closes the
        // previous dialog first.
        Window loadingWindow = showDialogLoading(
            Languages.GetString(75890), Languages.GetString(50970),
            "", "", "");

        // Written on the worker thread in DoWork and read only in RunWorkerCompleted, which runs
        // after DoWork has finished.
        string errorPackages = "";
        string differentGame = "";

        BackgroundWorker loadWorker = new();
        // Runs on a thread-pool thread; the order of steps matters, because the filtering loop
        // reads what the parse calls produced and LoadSettings, LoadCategories and
        // BuildPackagesDependencies work on the filtered list.
        loadWorker.DoWork += delegate
        {
            LoadAndParseHashesMD5();

            // List of files to delete after applying all packages
            List<string> toDeleteFiles = [];

            // Installed packages are read only when the user's selection is kept; the same list of
            // files to delete goes to ParseJson.
            if (!disableUserSelectedPackages)
            {
                LoadInstalledPackages(toDeleteFiles);
            }

            sharedFunctions.ParseJson(disableUserSelectedPackages, toDeleteFiles);

            sharedFunctions.ParseIni();

            // No packages at all ends the process with exit code 2, unless only saves are being
            // viewed.
            if (sharedFunctions.Packages.Count == 0 && !OnlySaves)
            {
                Environment.Exit(2);
            }

            // Maps edata\globals.ngp to the replacement path when one is set, adding or
            // overwriting the entry; when none is set an existing mapping is removed, so the
            // mapping always follows the current ReplaceMissingFilePath.
            if (!String.IsNullOrEmpty(sharedFunctions.ReplaceMissingFilePath))
            {
                if (!sharedFunctions.PackageMissingFiles.ContainsKey("edata\\globals.ngp"))
                {
                    sharedFunctions.PackageMissingFiles.Add("edata\\globals.ngp", sharedFunctions.ReplaceMissingFilePath);
                }
                else
                {
                    sharedFunctions.PackageMissingFiles["edata\\globals.ngp"] = sharedFunctions.ReplaceMissingFilePath;
                }
            }
            else if (sharedFunctions.PackageMissingFiles.ContainsKey("edata\\globals.ngp"))
            {
                sharedFunctions.PackageMissingFiles.Remove("edata\\globals.ngp");
            }

            // Valid packages go into a new list, which replaces Packages after the loop, since
            // removing items from a list while a foreach runs over it would throw.
            List<Package> validPackages = [];
            int pkgWithModPath = 0, pkgWithMissingFiles = 0;

            foreach (Package package in sharedFunctions.Packages)
            {
                // Sorting of skipped packages: Ignore with a matching game goes to errorPackages,
                // shown to the user; any other skip is logged as not matching, and of those, a
                // package that is not ignored but is for another game also goes to differentGame.
                if (package.Ignore ||
                    !package.MatchCurrentGame(true))
                {
                    if (package.Ignore &&
                        package.MatchCurrentGame(true))
                    {
                        errorPackages += "\n" + package.Name + " (" + package.File + ")";
                    }
                    else
                    {
                        Logging.Write($"Package doesn't match: {package.Name} {package.FullPackage}");
                    }

                    if (package.Ignore == false && package.MatchCurrentGame(true) == false)
                    {
                        differentGame += package.Name + " " + package.FullPackage + "\n";
                    }

                    continue;
                }

                    package.InstallLoc = SharedFunctions.BaseDir + package.File;

                // If expected file doesnt match what is found; warn player is found file is in mod folder (corruped download etc)
                if (enablePackHash &&
                    !package.Path.StartsWith("installed_packages_") &&
                    !package.Path.StartsWith("installed_mods_") &&
                    package.Install &&
                    !String.IsNullOrEmpty(package.Path))
                {
                    // Hashes are checked only when enabled, for packages with a non-empty Path
                    // that is not an installed_packages_ or installed_mods_ entry and that are to
                    // be installed; a differing MD5 clears HashMatch, and a file written after the
                    // recorded time also sets ActionFailedOriginalModified.
                    if (sharedFunctions.AMD5Files.Dict.TryGetValue(package.File, out MD5Storage hashAndTime))
                    {
                        string md5 = SharedFunctions.GetMD5(package.InstallLoc);

                        if (!md5.Equals(hashAndTime.Hash))
                        {
                            FileInfo fileInfo = new(package.InstallLoc);
                            package.HashMatch = false;

                            if (fileInfo.LastWriteTimeUtc > hashAndTime.LastEditTime)
                            {
                                package.ActionFailedOriginalModified = true;
                            }
                        }
                    }
                }

                // In saves-only mode every valid package is kept but set to not install and to
                // stop any action.
                if (OnlySaves)
                {
                    package.Install = false;
                    package.ActionFailedStop = true;
                }

                // If we modify a file that is outside mod folder then add the exe path to the list
                if (package.Path.StartsWith("~") && package.Path.Length > 1)
                {
                    // A path starting with ~ is checked under BaseDir without the ~, e.g.
                    // ~bin\game.exe checks BaseDir + bin\game.exe; other paths longer than one
                    // character are checked as given, and a file that is not found sets
                    // MissingExeFile.
                    if (!File.Exists(SharedFunctions.BaseDir + package.Path[1..]))
                    {
                        package.MissingExeFile = true;
                    }
                }
                else if (!String.IsNullOrEmpty(package.Path) && package.Path.Length > 1 &&
                         !File.Exists(SharedFunctions.BaseDir + package.Path))
                {
                    package.MissingExeFile = true;
                }

                // Counts packages that declare an EmptyModPath; the total is stored in
                // PkgAmountWithModPath after the loop.
                if (!String.IsNullOrEmpty(package.EmptyModPath))
                {
                    pkgWithModPath++;
                }

                if (package.AddFolders.Count > 0 || package.RenameFolders.Count > 0)
                {
                    pkgWithMissingFiles++;
                }

                validPackages.Add(package);
            }
            
            sharedFunctions.Packages = validPackages;
            Logging.Write($"Added all valid packages.");

            sharedFunctions.PkgAmountWithModPath = pkgWithModPath;

            // Missing-file data is fetched only when some pack file is recorded as missing,
            // including the globals.ngp entry set above.
            if (sharedFunctions.PackageMissingFiles.Count > 0)
            {
                sharedFunctions.GetMissingFilesData();
            }

            Logging.Write("Packages loaded!");
            // LoadSettings replaces IncludeFile, IncludeFileOption and categoriesCollapsed with
            // what the settings file holds, and categories and dependencies are then built on the
            // filtered package list.
            LoadSettings();
            LoadCategories();
            BuildPackagesDependencies();

            if (debug)
            {
                Logging.Write("Debug mode is active.");
                BackupAndRestoreMD5(false);
            }
        };

        // Runs on the thread that started the worker, here the UI thread, so controls can be
        // changed directly; it reports errors, verifies packages, builds the list, cleans backups
        // and deletes leftover files, then starts the second phase.
        loadWorker.RunWorkerCompleted += delegate
        {
            if (!OnlySaves)
            {
                // Packages that failed to parse disable the conflict button as well as being
                // printed.
                if (!String.IsNullOrEmpty(errorPackages))
                {
                    sharedFunctions.ConsolePrint(
                        $"Error in packages, ignored: (Failed to parse, selected data from user doesn't match.)\n{errorPackages}\n");
                    button_conflicting.IsEnabled = false;
                }

                if (!String.IsNullOrEmpty(differentGame))
                {
                    sharedFunctions.ConsolePrint($"Different game packages: {differentGame}");
                }

                // Categories are checked only when any were loaded; both verify calls run before
                // UpdateList so the list shows current states.
                if (categories.Count > 0)
                {
                    VerifyPackagesCategories();
                }

                sharedFunctions.VerifyPackages();

                sharedFunctions.VerifySelectedPackages();

                UpdateList();

                sharedFunctions.ClearBackupDir();
                // Files left in the mod backup folder are deleted on every load.
                if (Directory.Exists(sharedFunctions.modBackupPath))
                {
                    DirectoryInfo fileList =
                        new(sharedFunctions.modBackupPath);
                    sharedFunctions.DeleteFiles(fileList);
                }

                // Start file watcher
                if (watchModifiedFiles)
                {
                    // The watcher is started before ReloadModifiedPackages so later changes in the
                    // watched folder are picked up too.
                    WatchModifiedFilesDir();
                    ReloadModifiedPackages();
                }
            }

            // Remove loading screen
            headerPictureViewerBg.Visibility = Visibility.Collapsed;

            // For these games fileToDelete is treated as one path; deletion repeats while the file
            // still exists and stops, after logging, on the first exception.
            if (sharedFunctions.CurrentGame == GameType.UCOP || 
                sharedFunctions.CurrentGame == GameType.UCOP2 ||
                sharedFunctions.CurrentGame == GameType.Delta ||
                sharedFunctions.CurrentGame == GameType.Nomad)
            {
                if (!String.IsNullOrEmpty(sharedFunctions.fileToDelete))
                {
                    string filename = sharedFunctions.fileToDelete;
                    bool fileExists = File.Exists(filename);
                    while (fileExists)
                    {
                        try
                        {
                            File.Delete(filename);
                            fileExists = File.Exists(filename);
                        }
                        catch (Exception ex)
                        {
                            Logging.Write($"Can't delete file: {filename}.{SharedFunctions.devNote}{ex}");
                            break;
                        }
                    }
                }
            }

            // Nomad additionally treats fileToDelete as a ';'-separated list and deletes each part
            // the same way; for a value like a.tmp;b.tmp the single-path attempt above finds no
            // file of that name and this loop removes both.
            if (sharedFunctions.CurrentGame == GameType.Nomad)
            {
                if (!String.IsNullOrEmpty(sharedFunctions.fileToDelete))
                {
                    string[] files = sharedFunctions.fileToDelete.Split(';');
                    foreach (string file in files)
                    {
                        string filename = file;
                        bool fileExists = File.Exists(filename);
                        while (fileExists)
                        {
                            try
                            {
                                File.Delete(filename);
                                fileExists = File.Exists(filename);
                            }
                            catch (Exception ex)
                            {
                                Logging.Write($"Can't delete file: {filename}.{SharedFunctions.devNote}{ex}");
                                break;
                            }
                        }
                    }
                }
            }

            sharedFunctions.PrintLoadedPackages();

            // The saves button label is the base text, with the save count in brackets and a
            // tooltip added only when LoadSaves returned a dictionary.
            saves = sharedFunctions.LoadSaves(profilePath);
            savesButton.Content = Languages.GetString(50001);
            savesButton.ToolTip = "";
            if (saves != null)
            {
                savesButton.Content += $"({saves.Count})";
                savesButton.ToolTip += Languages.GetString(54100);
            }

            // Saves-only mode closes the loading dialog, opens the save viewer and returns, so the
            // updater check, the window re-enable and the second phase below are not reached.
            if (OnlySaves)
            {
                loadingWindow.Close();
                ViewSave();
                return;
            }

            // The update button starts hidden, and Updater is passed that button; when the updater
            // executable is present its last-edit check runs and the download folder is cleaned.
            update_button.Visibility = Visibility.Collapsed;
            Updater(true, update_button);
            if (File.Exists(SharedFunctions.BaseDir + "ModInstaller_up.exe"))
            {
                UpdaterHandling.CheckLastEdited();
                if (Directory.Exists(SharedFunctions.BaseDir + "ModInstallerDownload"))
                {
                    DeleteAPFromDir(SharedFunctions.BaseDir + "ModInstallerDownload");
                }
            }

            // Missing pack files are shown in a dialog, since the pack cannot be applied without
            // them.
            if (sharedFunctions.PackageMissingFiles.Count > 0)
            {
                Logging.Write("Some files from pack are missing. It cannot be applied.");
                showDialog(Languages.GetString(61786), Languages.GetString(40223), Languages.GetString(43311), false, "", false, true);
            }

            // The window is usable again while the second phase runs in the background.
            window.IsEnabled = true;
            window.Focus();

            TaskbarStatus(2);

            loadingWindow.Close();
            loadingWindow = showDialogLoading(
                Languages.GetString(75890), Languages.GetString(40223),
                $"{Languages.GetString(49911)}\n{Languages.GetString(49912)}\n{Languages.GetString(49913)}", "", "");

            // Second phase: progress values 1, 2 and 3 switch the loading dialog text, and
            // cancellation is enabled so the worker can mark itself cancelled after its last page.
            BackgroundWorker worker = new();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            worker.DoWork += delegate
            {
                // Collects user-facing warning texts during this phase.
                List<string> files = [];

                worker.ReportProgress(1);
                // With backups present, dependencies are checked and each required restore kind
                // adds a message; with none at all a single message is added instead.
                List<BackupListStruct> backupList = sharedFunctions.ListAllBackups(profilePath);

                if (backupList.Count > 0)
                {
                    sharedFunctions.CheckMissingDependency();

                    if (sharedFunctions.NeedProfileRestore)
                    {
                        files.Add(Languages.GetString(44421));
                    }

                    if (sharedFunctions.NeedModRestore)
                    {
                        files.Add(Languages.GetString(44431));
                    }

                    if (sharedFunctions.NeedSaveRestore)
                    {
                        files.Add(Languages.GetString(44441));
                    }

                    if (sharedFunctions.NeedExeRestore)
                    {
                        files.Add(Languages.GetString(44451));
                    }
                }
                else
                {
                    files.Add(Languages.GetString(44471));
                }

                // Paks are extracted once when any pak or pak hash is missing, before they are
                // reported.
                if (sharedFunctions.MissingPaks.Count + sharedFunctions.MissingHash.Count > 0)
                {
                    sharedFunctions.ExtractAllPaks();
                }

                // Missing paks already covered by PackageMissingFiles are skipped, except for CP77
                // and D2R, where every missing pak is reported.
                if (sharedFunctions.MissingPaks.Count > 0)
                {
                    foreach (string missingPak in sharedFunctions.MissingPaks)
                    {
                        if (sharedFunctions.PackageMissingFiles.ContainsKey(missingPak) &&
                            sharedFunctions.CurrentGame != GameType.CP77 &&
                            sharedFunctions.CurrentGame != GameType.D2R)
                        {
                            continue;
                        }

                        string missingFile = Languages.GetLanguageStringReplaced(44461, new List<LangRepl>
                        {
                            new("missingPak", missingPak)
                        });

                        files.Add(missingFile);
                    }
                }

                // Hash mismatches are reported as warnings only for CP77, again skipping files
                // already known as missing.
                if (sharedFunctions.MissingHash.Count > 0)
                {
                    if (sharedFunctions.CurrentGame == GameType.CP77)
                    {
                        foreach (KeyValuePair<string, string> missingPakHash in sharedFunctions.MissingHash)
                        {
                            if (sharedFunctions.PackageMissingFiles.ContainsKey(missingPakHash.Key))
                            {
                                continue;
                            }

                            string missingFile = Languages.GetLanguageStringReplaced(44461, new List<LangRepl>
                            {
                                new("missingPak", missingPakHash.Key)
                            });

                            files.Add(missingFile);
                        }
                    }
                }

                // Game-specific checks: MGSV writes the unmodded sound bank to original_EC.bnk or
                // warns when none is found, GZ warns when the enemy weapons definition is missing,
                // and Delta and Nomad warn when the precompiled data is missing.
                if (sharedFunctions.CurrentGame == GameType.MGSV)
                {
                    worker.ReportProgress(2);
                    List<string> ecBank = SharedFunctions.GetNotModdedSoundBank();
                    if (ecBank.Count > 0)
                    {
                        sharedFunctions.WriteSoundBankToFile(SharedFunctions.BaseDir + "original_EC.bnk", ecBank);
                    }
                    else
                    {
                        files.Add(Languages.GetString(44491));
                    }
                }
                else if (sharedFunctions.CurrentGame == GameType.GZ)
                {
                    worker.ReportProgress(2);
                    if (!sharedFunctions.CheckEnemyWeaponsDefFileExists(Path.GetTempPath()))
                    {
                        files.Add(Languages.GetString(48001));
                    }
                }
                else if (sharedFunctions.CurrentGame == GameType.Delta ||
                         sharedFunctions.CurrentGame == GameType.Nomad)
                {
                    worker.ReportProgress(2);
                    if (!sharedFunctions.CheckPreCompExists())
                    {
                        files.Add(Languages.GetString(44490));
                    }
                }

                // Warnings are shown from a separate worker so this one goes on; each dialog is
                // marshalled to the UI thread with Invoke, which waits for it to close, so they
                // appear one after another, and a copy is used because files is cleared right
                // after.
                if (files.Count > 0)
                {
                    List<string> warnings = new(files);
                    BackgroundWorker criticalErrors = new();
                    criticalErrors.DoWork += delegate
                    {
                        foreach (string file in warnings)
                        {
                            Logging.Write(file);

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                showDialog(Languages.GetString(40221), file, Languages.GetString(52086));
                            });
                        }
                    };

                    criticalErrors.RunWorkerAsync();
                    files.Clear();
                }

                // At this point files is empty in every case, since it was cleared above or never
                // filled, so it is rebuilt from the raw missing pak names plus one formatted line
                // for each missing hash.
                if (sharedFunctions.MissingPaks.Count > 0 || sharedFunctions.MissingHash.Count > 0)
                {
                    worker.ReportProgress(3);
                    if (files.Count + sharedFunctions.MissingPaks.Count + sharedFunctions.MissingHash.Count > 0)
                    {
                        if (files.Count == 0)
                        {
                            files.AddRange(sharedFunctions.MissingPaks);
                            foreach (KeyValuePair<string, string> missingPakHash in sharedFunctions.MissingHash)
                            {
                                string missingFile = Languages.GetLanguageStringReplaced(44461, new List<LangRepl>
                                {
                                    new("missingPak", missingPakHash.Key)
                                });

                                files.Add(missingFile);
                            }
                        }

                        // Pages are the count divided by 8 plus one, and page j starts at item j *
                        // 8; for 20 items there are 3 pages starting at 0, 8 and 16.
                        int pages = (files.Count / 8) + 1;
                        int j = 0;

                        while (j < pages)
                        {
                            string filesToFinal = "";
                            int i = 0;
                            int firstIndex = j * 8;
                            foreach (string file in files)
                            {
                                if (i < firstIndex)
                                {
                                    i++;
                                    continue;
                                }

                                // Within a page, the item at offset ten from the page start is
                                // written with ... and ends that page.
                                if (i - firstIndex > 9)
                                {
                                    filesToFinal += "\n" + new string(' ', 4) + file + " ...";
                                    break;
                                }

                                filesToFinal += "\n" + new string(' ', 4) + file;
                                i++;
                            }

                            filesToFinal += "\n" + string.Join("", Enumerable.Repeat(' ', 38));

                            // Controls belong to the UI thread, so the label is set through
                            // Invoke; the call is synchronous, so j is read before it is
                            // incremented, and the first page uses a template whose mountWarn part
                            // is .hash for CP77 and D2R.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (j == 0)
                                {
                                    savesButton.Content =
                                        Languages.GetLanguageStringReplaced(49600,
                                            true, new List<LangRepl>
                                                { new("mountWarn", sharedFunctions.CurrentGame == GameType.CP77 || sharedFunctions.CurrentGame == GameType.D2R ? "\n\n.hash" : "") }) +
                                        filesToFinal;
                                }
                                else
                                {
                                    savesButton.Content = Languages.GetString(49601) + filesToFinal;
                                }
                            });

                            j++;
                            // Each page stays visible for 10 seconds while this worker thread
                            // sleeps, so the restore in RunWorkerCompleted runs only after every
                            // page has been shown.
                            Thread.Sleep(10000);
                        }

                        // CancelAsync only sets CancellationPending; DoWork returns right after
                        // this anyway.
                        worker.CancelAsync();
                    }
                }
            };

            // Raised on the UI thread; each stage closes the current loading dialog and opens one
            // with the stage's text.
            worker.ProgressChanged += delegate(object? _, ProgressChangedEventArgs args)
            {
                switch (args.ProgressPercentage)
                {
                    case 1:
                        loadingWindow.Close();
                        loadingWindow = showDialogLoading(Languages.GetString(75890), Languages.GetString(90104));
                        break;
                    case 2:
                        loadingWindow.Close();
                        loadingWindow = showDialogLoading(Languages.GetString(75890), Languages.GetString(75891));
                        break;
                    case 3:
                        loadingWindow.Close();
                        loadingWindow = showDialogLoading(Languages.GetString(75890), Languages.GetString(49910));
                        break;
                }
            };

            // Runs once the checks and paging are done: it resets the saves label that the pages
            // overwrote, restores backups, copies configuration textures, restores CP77 maps,
            // refreshes packages and then imports any pending preset.
            worker.RunWorkerCompleted += delegate
            {
                if (worker.IsBusy)
                {
                    worker.CancelAsync();
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    savesButton.Content = Languages.GetString(50001);
                    savesButton.ToolTip = "";
                    saves = sharedFunctions.LoadSaves(profilePath);

                    if (saves != null)
                    {
                        savesButton.Content += $"({saves.Count})";
                        savesButton.ToolTip += Languages.GetString(54100);
                    }
                });

                string restoreProcess = Languages.GetString(49701);
                sharedFunctions.ConsolePrint(restoreProcess);
                Logging.Write(restoreProcess);
                // Restore happens only after the list, saves and warnings are settled, and before
                // RefreshPackages recomputes the package states.
                BackupAndRestore(true);

                ConfigurationTexturesOutlierCopy();

                if (sharedFunctions.CurrentGame == GameType.CP77)
                {
                    sharedFunctions.RestoreAllVanillaXlMaps();
                }

                RefreshPackages(true, true);

                loadingWindow.Close();
                Logging.Write("Packages loaded.");

                // The pending preset is imported once, at the very end of loading, and then
                // cleared.
                if (argumentLoadPreset != "")
                {
                    PresetImportExport(false, argumentLoadPreset);
                    argumentLoadPreset = "";
                }
            };

            worker.RunWorkerAsync();
        };

        loadWorker.RunWorkerAsync();
    }

    #region Load MD5 Hashes file

    /// <summary>
    /// Reads BaseDir\name\name.md5, whose lines hold a hash and a path separated by '*'; for
    /// example abc123 *data\file.pak gives key data\file.pak with value abc123. A line without '*',
    /// a repeated path or a missing file throws.
    /// </summary>
    private Dictionary<string, string>? LoadAndParseMD5(string dirName)
    {
        Dictionary<string, string> hashes = new();

        string[] md5Lines = File.ReadAllLines(SharedFunctions.BaseDir + $"{dirName}\\{dirName}.md5");
        foreach (string line in md5Lines)
        {
            string[] keyAndValue = line.Split('*');
            hashes.Add(keyAndValue[1].Trim(), keyAndValue[0].Trim());
        }

        return hashes;
    }

    #endregion

    #region Settings

    /// <summary>
    /// Resets the include selections and category states, then reads the XML settings file if it
    /// exists; any exception stops reading the remaining elements but keeps values already read,
    /// and the language load and window scaling still run afterwards.
    /// </summary>
    public void LoadSettings()
    {
        Logging.Write("Loading settings...");
        sharedFunctions.IncludeFile = [];
        sharedFunctions.IncludeFileOption = [];
        categoriesCollapsed = [];
        if (File.Exists(SharedFunctions.BaseDir + sharedFunctions.FCSettingsFile + settingsFileExt))
        {
            try
            {
                // Reading bytes and decoding them leaves a UTF-8 byte order mark as a leading
                // character, so it is stripped before parsing to make the text start at the XML
                // itself.
                string documentText = Encoding.UTF8.GetString(File.ReadAllBytes(SharedFunctions.BaseDir +
                                                                                sharedFunctions.FCSettingsFile +
                                                                                settingsFileExt));

                string bom = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());

                if (documentText.StartsWith(bom))
                {
                    documentText = documentText.Remove(0, bom.Length);
                }

                XDocument document = XDocument.Parse(documentText);

                XElement? settingsElement = document.Element("Settings");

                // Stored lower-cased, and null when PatchLocation is missing.
                sharedFunctions.FatPath = settingsElement?.Element("PatchLocation")?.Value.ToLowerInvariant();

                debug = settingsElement?.Element("Debug")?.Value.ToLowerInvariant() == "true";

                if (currentLanguage == "")
                {
                    currentLanguage = settingsElement?.Element("Language")?.Value.ToLowerInvariant() ?? "";
                }

                profilePath = settingsElement?.Element("ProfileLocation")?.Value.ToLowerInvariant() ?? "";

                savesLastSlot = settingsElement?.Element("LastSelectedSaveSlot")?.Value.ToLowerInvariant() ?? "";

                platformType = settingsElement?.Element("PlatformType")?.Value.ToLowerInvariant() ?? "";

                // A missing Scale gives 0; a non-numeric value throws and ends settings loading
                // through the catch below.
                scale = int.Parse(settingsElement?.Element("Scale")?.Value.ToLowerInvariant() ?? "0");

                // Pattern is null or "true": a missing element keeps the feature on, and only an
                // explicit other value such as False turns it off.
                enableDiscord = settingsElement?.Element("EnableDiscordPresence")?.Value.ToLowerInvariant() is null or "true";

                packCredits = settingsElement?.Element("PackCredits")?.Value.ToLowerInvariant() is null or "true";

                // Only CP77 and Nomad read a background image id, defaulting to 1, and then pick a
                // background.
                if (sharedFunctions.CurrentGame == GameType.CP77 ||
                    sharedFunctions.CurrentGame == GameType.Nomad)
                {
                    string? backgroundImageIDC = settingsElement?.Element("BackgroundImage")?.Value;
                    backgroundImageID = backgroundImageIDC != null ? int.Parse(backgroundImageIDC) : 1;
                    RandomBackground();
                }

                enableSnowEasterEgg = int.Parse(settingsElement?.Element("SnowEE")?.Value.ToLowerInvariant() ?? "1");

                // Load include list
                XElement? includeElement = settingsElement?.Element("ZipPairs");

                // ZipPairs must be present; if it is missing the null dereference throws and the
                // catch skips the rest, including categories. Each entry needs FileName and
                // Include attributes, and the first entry for a file name wins.
                foreach (XElement includeList in includeElement!.Elements())
                {
                    string key = includeList.Attribute("FileName")!.Value;
                    bool value = includeList.Attribute("Include")!.Value.ToLowerInvariant() == "true";

                    if (!sharedFunctions.IncludeFile.ContainsKey(key))
                    {
                        sharedFunctions.IncludeFile.Add(key, value);
                    }

                    Dictionary<string, int> optionList = new();
                    // Option values are parsed as integers keyed by their ID; a repeated ID within
                    // one entry throws, and an option list is stored only when non-empty and not
                    // already stored for that file.
                    foreach (XElement option in includeList.Elements("Options")?.Elements("Option")!)
                    {
                        string optionID = option.Attribute("ID")!.Value;
                        optionList.Add(optionID, int.Parse(option.Value));
                    }

                    if (optionList.Any() && !sharedFunctions.IncludeFileOption.ContainsKey(key))
                    {
                        sharedFunctions.IncludeFileOption.Add(key, optionList);
                    }

                    Logging.Write($"Package {key} is {(value ? "enabled." : "disabled.")}");
                }

                // Categories is optional; a missing element just leaves every category in its
                // default state.
                IEnumerable<XElement>? catCol = settingsElement?.Element("Categories")?.Elements();
                if (catCol != null)
                {
                    foreach (XElement cat in catCol)
                    {
                        string key = cat.Attribute("Name")!.Value;
                        bool value = cat.Attribute("Collapsed")!.Value.ToLowerInvariant() == "true";

                        if (!categoriesCollapsed.ContainsKey(key))
                        {
                            categoriesCollapsed.Add(key, value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Write($"Error in loading settings. Settings cannot be loaded.{SharedFunctions.devNote}{e}");
            }
        }

        Logging.Write("Settings loaded.");

        Logging.Write("Loading languages...");
        // Language and scaling come after the settings read, so the Language and Scale values from
        // the file take effect.
        Languages.LoadLanguage(ref currentLanguage);
        Logging.Write("Languages loaded.");
        ScaleWindow();
    }

    #endregion

    #region Package List

    /// <summary>
    /// Rebuilds listViewButton in one of three modes, conflicts only, categories or search, and
    /// records each shown package's position in ListItemIndex; packages not shown keep -1, so
    /// ListItemSelect skips them when updating button states.
    /// </summary>
    public void UpdateList()
    {
        Logging.Write("Updating list of packages...");

        // Resource for ListButtonOnly
        Style? buttonOnlyStyle = Application.Current.FindResource("ListButton") as Style;

        // Clear the list view
        listViewButton.Clear();

        foreach (Package package in sharedFunctions.Packages)
        {
            package.ListItemIndex = -1;
        }

        // Conflict view lists only packages with State 2, excluding --noname-- entries, and marks
        // those that replace a missing file with an extra label.
        if (showPackagesInCollision)
        {
            int listIndex = 0;
            for (int packageIndex = 0; packageIndex < sharedFunctions.Packages.Count; packageIndex++)
            {
                if (sharedFunctions.Packages[packageIndex].State == 2 &&
                    sharedFunctions.Packages[packageIndex].Name != "--noname--")
                {
                    ListButton item;
                    listViewButton.Add(item = new ListButton
                    {
                        ButtonContent = sharedFunctions.Packages[packageIndex].Name +
                                        (sharedFunctions.Packages[packageIndex].ReplaceMissingFile
                                            ? " " + Languages.GetString(49901)
                                            : "")
                    });
                    item.ButtonID = sharedFunctions.Packages[packageIndex].ID.ToString();
                    item.ButtonState = sharedFunctions.Packages[packageIndex].State;

                    item.ButtonStyle = buttonOnlyStyle;

                    sharedFunctions.Packages[packageIndex].ListItemIndex = listIndex;

                    listIndex++;
                }
            }
        }
        else
        {
            int listIndex = 0;
            // Category view: a header is added for each category that has at least one matching
            // package, by category ID or own category name; the header takes a list position too,
            // so packages under it start one place later.
            if (searchTerm.Length <= minCharsToSearch)
            {
                for (int categoryIndex = 0; categoryIndex < categories.Count; categoryIndex++)
                {
                    // Get only packages from category categories[i].ID
                    IEnumerable<Package> categoryPackages = sharedFunctions.Packages.Where(pkg =>
                        (pkg.Category == categories[categoryIndex].ID ||
                         pkg.OwnCategory == categories[categoryIndex].Name) && pkg.Name != "--noname--");

                    if (categoryPackages != null && categoryPackages.Any())
                    {
                        listViewButton.Add(new ListButton
                        {
                            ButtonContent = categories[categoryIndex].Name,
                            ButtonID = "category-" + categories[categoryIndex].ListID,
                            ButtonState = LBState.Nothing,
                            ButtonStyle = Application.Current.FindResource("ListButtonHeader") as Style,
                            ButtonIsCollapsed = categories[categoryIndex].IsCollapsed
                        });

                        listIndex++;

                        // A collapsed category shows only its header, and its packages keep
                        // ListItemIndex -1.
                        if (categories[categoryIndex].IsCollapsed)
                        {
                            continue;
                        }

                        foreach (Package package in categoryPackages)
                        {
                            string packageName = package.Name;
                            // Debug mode tags default-included packages and packages with an
                            // OnlyOne list in the shown name.
                            if (debug)
                            {
                                if (package.DefaultInclude)
                                {
                                    packageName += " - DEFAULT";
                                }

                                if (package.OnlyOne.Count() > 0)
                                {
                                    packageName += " - ONLYONE";
                                }
                            }

                            listViewButton.Add(new ListButton
                            {
                                ButtonContent = packageName,
                                ButtonID = package.ID.ToString(),
                                ButtonState = package.State,
                                ButtonStyle = buttonOnlyStyle
                            });

                            package.ListItemIndex = listIndex;

                            listIndex++;
                        }
                    }
                }
            }
            else
            {
                // Search view lists matching packages without category headers; '*' and '/' are
                // removed from the term before matching, and matching ignores case.
                bool searchTermStartAsterisk = false;
                bool searchTermEndAsterisk = false;
                string searchTermNoAsterisk = searchTerm;
                searchTermNoAsterisk = searchTermNoAsterisk.Replace("*", "");
                searchTermNoAsterisk = searchTermNoAsterisk.Replace("/", "");

                if (searchTerm.EndsWith('*'))
                {
                    searchTermStartAsterisk = true;
                }

                if (searchTerm.EndsWith('/'))
                {
                    searchTermEndAsterisk = true;
                }

                listViewButton.Clear();
                listIndex = 0;

                for (int p = 0; p < sharedFunctions.Packages.Count; p++)
                {
                    // Without a trailing '*' a package is kept when its name contains the term;
                    // with a trailing '*' it is also kept when its description contains it, so
                    // rifle* also finds packages that mention rifle only in their description.
                    if (!sharedFunctions.Packages[p].Name.ToLowerInvariant().Contains(searchTermNoAsterisk.ToLowerInvariant()) ||
                        searchTermStartAsterisk || searchTermEndAsterisk)
                    {
                        if (!((sharedFunctions.Packages[p].Name.ToLowerInvariant()
                                   .Contains(searchTermNoAsterisk.ToLowerInvariant()) ||
                               sharedFunctions.Packages[p].Description.ToLowerInvariant()
                                   .Contains(searchTermNoAsterisk.ToLowerInvariant())) && searchTermStartAsterisk) ||
                            searchTermEndAsterisk)
                        {
                            continue;
                        }
                    }

                    if (sharedFunctions.Packages[p].Name != "--noname--")
                    {
                        listViewButton.Add(new ListButton
                        {
                            ButtonContent = sharedFunctions.Packages[p].Name,
                            ButtonID = sharedFunctions.Packages[p].ID.ToString(),
                            ButtonState = sharedFunctions.Packages[p].State,
                            ButtonStyle = buttonOnlyStyle
                        });

                        sharedFunctions.Packages[p].ListItemIndex = listIndex;

                        listIndex++;
                    }
                }
            }
        }

        Logging.Write("Updating list of packages completed.");
    }

    /// <summary>
    /// With btn true, only refreshes button visibility while not in conflict view, showing the pack
    /// button when packing is enabled and the conflict button otherwise; with btn false, toggles
    /// the conflict view and rebuilds the list, restoring the pack button on leaving the view if
    /// packing is enabled.
    /// </summary>
    public void ShowConflictingPackages(bool btn)
    {
        if (btn)
        {
            if (!showPackagesInCollision)
            {
                if (sharedFunctions.EnablePack)
                {
                    button_conflicting.Visibility = Visibility.Hidden;
                    button_pack.Visibility = Visibility.Visible;
                    Logging.Write($"Button for packages conflict is hidden.");
                }
                else
                {
                    button_conflicting.Visibility = Visibility.Visible;
                    button_pack.Visibility = Visibility.Hidden;
                    Logging.Write($"Button for packages conflict is visible.");
                }
            }
        }
        else
        {
            if (!showPackagesInCollision)
            {
                showPackagesInCollision = true;
                UpdateList();
                Logging.Write($"Packages in conflict are shown.");
            }
            else
            {
                showPackagesInCollision = false;
                UpdateList();
                if (sharedFunctions.EnablePack)
                {
                    button_conflicting.Visibility = Visibility.Hidden;
                    button_pack.Visibility = Visibility.Visible;
                }

                Logging.Write($"Packages in conflict are hidden.");
            }
        }
    }

    /// <summary>
    /// packageIndex indexes sharedFunctions.Packages, not the visible list. Enabling an 18+ package
    /// needs confirmation. The include flag is toggled, selections are re-verified and saved, and
    /// then the state of every visible package is pushed to its button, since verifying can change
    /// the state of other packages too.
    /// </summary>
    public void ListItemSelect(int packageIndex)
    {
        Package package = sharedFunctions.Packages[packageIndex];

        // Warning for 18+ content
        if (package is { Plus18: true, Include: false })
        {
            if (!showDialog(Languages.GetString(48021), Languages.GetString(77901),
                    Languages.GetString(66489), true, Languages.GetString(49607), false, true))
            {
                return;
            }
        }

        package.Include = !package.Include;

        sharedFunctions.VerifySelectedPackages();
        SaveSettings();

        foreach (Package listed in sharedFunctions.Packages.Where(listed => listed.ListItemIndex != -1))
        {
            ((ListButton)ic.Items[listed.ListItemIndex]).ButtonState = listed.State;
        }

        ShowConflictingPackages(true);
    }

    /// <summary>
    /// index is a position in categories; the collapsed flag is toggled, saved with the settings
    /// and the list rebuilt, which hides or shows that category's packages.
    /// </summary>
    public void ListItemCategory(int index)
    {
        categories[index].IsCollapsed = !categories[index].IsCollapsed;
        SaveSettings();
        UpdateList();
    }

    #endregion
}
