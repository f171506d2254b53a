/*
 * Renders package descriptions into the HTML view and handles the links clicked there. It extracts
 * the pictures that descriptions reference to temporary files, caching them in cachedPics. It also
 * drives taskbar progress and window flashing, and builds or unpacks prepacked archives from a
 * console window. The rest covers two easter eggs, restoring backed-up patch files after
 * verification, and matching files against ZIP download rules. Shared state lives on MainClass,
 * such as tempDir, cachedPics, window and the static progress fields that FileDownloader writes.
 */
using Discord;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Cyotek.Web.BbCodeFormatter;
using Gibbed.IO;
using ModInstallerData;
using TheArtOfDev.HtmlRenderer.Core;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using TheArtOfDev.HtmlRenderer.WPF;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Cursors = System.Windows.Input.Cursors;
using File = System.IO.File;
using FileAccess = System.IO.FileAccess;
using Image = System.Windows.Controls.Image;
using Path = System.IO.Path;
using TaskbarItemInfo = System.Windows.Shell.TaskbarItemInfo;
using TaskbarItemProgressState = System.Windows.Shell.TaskbarItemProgressState;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Threading.Timer;
using Window = System.Windows.Window;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using BitmapCreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions;
using BitmapCacheOption = System.Windows.Media.Imaging.BitmapCacheOption;
using System.Windows.Input;
using System.Collections;

namespace ModInstallerData2
{
    public partial class MainClass
    {
        /// <summary>
        /// Turns the raw description into an HTML body and hands it to DescriptionAreaStyle.
        /// Placeholders are filled, BBCode is converted, and image tokens are replaced by local
        /// file paths.
        /// </summary>
        private void ParseDescription(string descriptionText, string archiveFileName, string headerPics = "")
        {
            string descr = descriptionText;

            // Placeholders are replaced before BBCode formatting, so any values they insert are
            // formatted as well.
            descr = descr.Replace("::modified:files::", sharedFunctions.FCModifiedFiles);
            descr = descr.Replace("::settings:file::", sharedFunctions.FCSettingsFileBase);
            descr = descr.Replace("::saves:file::", sharedFunctions.FCSavesFile);
            descr = descr.Replace("::game:exe::", sharedFunctions.FCExe);
            descr = descr.Replace("::mi:exe::", sharedFunctions.MIExe);
            descr = descr.Replace("::main:color::", mainColor);
            descr = descr.Replace("::header:color::", headerColor);
            descr = descr.Replace("::text:color::", textColor);

            // The CSS receives only the three colour placeholders and never passes through the
            // BBCode formatter.
            string css = packageDescriptionCss.Replace("::main:color::", mainColor).Replace("::header:color::", headerColor)
                .Replace("::text:color::", textColor);

            descr = BbCodeProcessor.Format(descr);
            // headerPics is prepended after formatting, so its markup is not run through BBCode.
            // Any imgpath or hdrimgpath tokens it carries are still resolved below.
            descr = headerPics + descr;

            if (descr.Contains("[/imgpath]"))
            {
                Regex regex = new Regex(@"\[imgpath].+?\[/imgpath]*");
                MatchCollection matches = regex.Matches(descr);

                foreach (Match match in matches)
                {
                    // The tag text is stripped to leave the picture's name inside the package. The
                    // match is then replaced by the path of the extracted temporary file, or by
                    // the name itself when the picture is missing.
                    string img = match.Value.Replace("[imgpath]", "").Replace("[/imgpath]", "");
                    string f = LoadImageFromPackageToFile(img, archiveFileName);
                    descr = descr.Replace(match.Value, f);
                }
            }

            if (descr.Contains("[hdrimgpath]"))
            {
                string headerPicture = LoadImageFromResourcesToFile();
                descr = descr.Replace("[hdrimgpath]", headerPicture);
            }

            // Newlines are removed only after all substitutions, just before the text is wrapped
            // into the document.
            descr = descr.Replace("\n", "");
            DescriptionAreaStyle(descr, css);
        }


        /// <summary>
        /// Wraps the body and CSS in one HTML document and sets it on the UI thread through the
        /// dispatcher, because ParseDescription may run off that thread.
        /// </summary>
        private void DescriptionAreaStyle(string text, string css)
        {
            window.Dispatcher.Invoke(() =>
            {
                packageDescription.Text = "<html><head><style type=\"text/css\">" + css + "</style></head><body>" + text + "</body></html>";
            });

        }

        /// <summary>
        /// Handles clicks in the description view. Setting Handled marks the click as processed, so
        /// the view does not act on the link itself.
        /// </summary>
        void OnLinkClicked(object sender, RoutedEventArgs<HtmlLinkClickedEventArgs> args)
        {
            if (args.Data.Attributes.ContainsKey("isHeader") && args.Data.Attributes["isHeader"] == "1")
            {
                // An empty header link returns before Handled is set.
                if (args.Data.Link == "")
                {
                    return;
                }
                // The header link holds a local file path, such as the one that
                // LoadImageFromResourcesToFile writes.
                if (File.Exists(args.Data.Link))
                {
                    byte[] f = File.ReadAllBytes(args.Data.Link);
                    ShowHeaderPictureViewer(true, LoadPicture(f));
                    
                }
                else
                {
                    Logging.Write("Picture " + args.Data.Link + " was not found!");
                }
                args.Data.Handled = true;
            }

            // Links whose text starts with select_deps are passed whole to
            // SelectDependencyPackages, so the part after the prefix reaches that method
            // unchanged.
            if (args.Data.Link.StartsWith("select_deps"))
            {
                SelectDependencyPackages(args.Data.Link);
                args.Data.Handled = true;
            }
        }

        /// <summary>
        /// Decodes image bytes into a frozen BitmapImage, and returns null for null or empty input.
        /// </summary>
        private BitmapImage LoadPicture(byte[] imageData)
        {
            // http://stackoverflow.com/questions/3311607/releasing-the-file-lock-on-a-jpeg-bitmap-jpg-jpeg-bmp-etc-on-wpf-in-c-sharp
            if (imageData == null || imageData.Length == 0)
            {
                return null;
            }
            BitmapImage result = new BitmapImage();
            using (var ms = new MemoryStream(imageData))
            {
                ms.Position = 0;
                result.BeginInit();
                result.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                // OnLoad makes EndInit read the whole stream, so the MemoryStream can be disposed
                // as soon as the using block ends.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.UriSource = null;
                result.StreamSource = ms;
                result.EndInit();
            }
            // Freezing makes the bitmap read-only, so it can be used from threads other than the
            // one that made it.
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Extracts a named picture from a ZIP package to a temporary file and returns that path.
        /// It returns the picture name unchanged when no entry matches.
        /// </summary>
        public string LoadImageFromPackageToFile(string picture, string packageFilename)
        {
            var picCrc32 = Gibbed.Dunia2.FileFormats.CRC32.Hash(picture);
            var packageCrc32 = Gibbed.Dunia2.FileFormats.CRC32.Hash(packageFilename);

            // The cache path joins tempDir, "tmp" and the two CRC32 values as decimal text. The
            // same picture from the same package therefore always maps to one file, while another
            // package gives another file.
            string fileOut = tempDir + "tmp" + picCrc32.ToString() + packageCrc32.ToString();
            // A path already in cachedPics is returned without reopening the archive.
            if (cachedPics.Contains(fileOut))
            {
                return fileOut;
            }

            ZipArchive archive = ZipFile.OpenRead(packageFilename);
            // Entries match on file name only, ignoring folders, with case ignored and the
            // requested name trimmed. Two entries with the same name in different folders make
            // SingleOrDefault throw.
            ZipArchiveEntry entry = archive.Entries.SingleOrDefault(e => e.Name.ToLowerInvariant() == picture.ToLowerInvariant().Trim());
            if (entry is null)
            {
                Logging.Write("Picture " + picture + " was not found in " + packageFilename);
                archive.Dispose();
                return picture;
            }
            // An existing file at fileOut is overwritten.
            entry.ExtractToFile(fileOut, true);
            archive.Dispose();
            cachedPics.Add(fileOut);
            return fileOut;
        }

        /// <summary>
        /// Writes the game's outer picture frame from embedded resources to a temporary file and
        /// returns its path.
        /// </summary>
        private string LoadImageFromResourcesToFile()
        {
            // The cache path depends only on a fixed string, not on the game, so after the first
            // write the same file is returned for the rest of the session.
            string fileOut = tempDir + "tmp" + Gibbed.Dunia2.FileFormats.CRC32.Hash("hdrpic").ToString();
            if (cachedPics.Contains(fileOut))
            {
                return fileOut;
            }

            Assembly assembly = GetType().Assembly;
            string gameNicknameLower = "";
            // Only these four games get a suffix. Every other game uses the resource name with no
            // suffix.
            if (sharedFunctions.CurrentGame == GameType.FC3)
            {
                gameNicknameLower = "_fc3";
            }
            if (sharedFunctions.CurrentGame == GameType.FC4)
            {
                gameNicknameLower = "_fc4";
            }
            if (sharedFunctions.CurrentGame == GameType.FC6)
            {
                gameNicknameLower = "_fc6";
            }
            if (sharedFunctions.CurrentGame == GameType.FCND)
            {
                gameNicknameLower = "_nd";
            }
            using Stream manifestResourceStream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".Resources.tx_picture_outer" + gameNicknameLower + ".png");
            using FileStream fileStreamOut = new FileStream(fileOut, FileMode.Create);
            manifestResourceStream.CopyTo(fileStreamOut);
            fileStreamOut.Close();
            cachedPics.Add(fileOut);
            return fileOut;
        }

        /// <summary>
        /// Opens a console window and points Console.Out at its standard output handle.
        /// Auto-flushed ASCII output makes each line appear at once.
        /// </summary>
        private void GetConsole()
        {
            AllocConsole();
            Console.SetOut(new StreamWriter(new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(GetStdHandle(STD_OUTPUT_HANDLE), true), FileAccess.Write), Encoding.ASCII) { AutoFlush = true });
        }

        /// <summary>
        /// States 0 to 3 map to no progress, indeterminate, error and paused. Any exception is
        /// logged instead of thrown.
        /// </summary>
        private void TaskbarStatus(int state)
        {
            //0 - done
            //1 - loading
            //2 - bad
            //3 - atp
            try
            {
                var interopWindow = new System.Windows.Interop.WindowInteropHelper(window);
                if (state == 0)
                {
                    _taskbarList.SetProgressState(interopWindow.Handle, TaskbarProgressBarStatus.NoProgress);
                }
                if (state == 1)
                {
                    _taskbarList.SetProgressState(interopWindow.Handle, TaskbarProgressBarStatus.Indeterminate);
                }
                if (state == 2)
                {
                    _taskbarList.SetProgressState(interopWindow.Handle, TaskbarProgressBarStatus.Error);
                    // The value is set to 100 of 100, so the error colour fills the whole taskbar
                    // button.
                    _taskbarList.SetProgressValue(interopWindow.Handle, 100, 100);
                }
                if (state == 3)
                {
                    _taskbarList.SetProgressState(interopWindow.Handle, TaskbarProgressBarStatus.Paused);
                    _taskbarList.SetProgressValue(interopWindow.Handle, 100, 100);
                }
            }
            catch (Exception e)
            {
                Logging.Write("Error on taskbar progress." + SharedFunctions.devNote + e.ToString());
            }
        }

        public void Flash()
        {
            var interopWindow = new System.Windows.Interop.WindowInteropHelper(window);

            FLASHWINFO fInfo = new FLASHWINFO();

            fInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(typeof(FLASHWINFO)));
            fInfo.hwnd = interopWindow.Handle;
            // These flags make the caption and taskbar button flash until the window comes to the
            // foreground, so the maximum count never ends the flashing first.
            fInfo.dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG;
            fInfo.uCount = uint.MaxValue;

            FlashWindowEx(ref fInfo);
        }

        /// <summary>
        /// Packs every file under a directory whose name ends in "_prepacked" into one .dat blob.
        /// An .xml index beside it lists each file's name, hash, offset and length. The user
        /// chooses LZ4 compression by pressing Y in the console.
        /// </summary>
        public void Prepacked_Create(string inputDir)
        {
            GetConsole();
            if (!inputDir.EndsWith("_prepacked") || !Directory.Exists(inputDir))
            {
                Logging.Write("Bad directory path.");
                return;
            }
            Logging.Write("Creating prepacked file " + inputDir + "...");
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("Compress the prepacked file? It can reduce package size.");
            Console.WriteLine("Press Y to compress, N for not");
            Console.ResetColor();
            ConsoleKeyInfo key = Console.ReadKey();
            bool compress = (key.Key == ConsoleKey.Y);

            // For example, "mods\\pack_prepacked" gives the base name "mods\\pack.prepacked", and
            // the outputs are that name plus ".xml" and ".dat".
            string prePackFilename = inputDir.Replace("_prepacked", "") + ".prepacked";

            XDocument xml = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            XElement xRoot = new XElement("Prepacked");
            xRoot.Add(new XAttribute("Compress", compress ? "true" : "false"));

            // Compressed runs write the raw data to a .tmp file first, which is encoded into .dat
            // afterwards.
            FileStream fs = File.Open(prePackFilename + "." + (compress ? "tmp" : "dat"), FileMode.OpenOrCreate);
            // OpenOrCreate keeps old content, so the length is reset to 0 before writing.
            fs.SetLength(0);
            fs.Seek(0, SeekOrigin.Begin);
            fs.Seek(fs.Position.Align(16), SeekOrigin.Begin);
            foreach (string file in Directory.GetFiles(inputDir, "*.*", SearchOption.AllDirectories))
            {
                byte[] fileData = File.ReadAllBytes(file);
                long offset = fs.Position;

                fs.Write(fileData, 0, fileData.Length);
                // Each file starts at a 16-byte boundary. For example, a 10-byte file at offset 0
                // ends at 10, and the next file is written at 16.
                fs.Seek(fs.Position.Align(16), SeekOrigin.Begin);

                // Names are stored relative to inputDir, with backslashes and in lower case. For
                // example, "Sub/File.TXT" becomes "sub\\file.txt", and the hash is computed from
                // that form.
                string fn = file.Replace(inputDir, "").TrimStart('\\').TrimStart('/');
                fn = fn.Replace("/", "\\").ToLowerInvariant();
                ulong hash = Helpers.FileNameToHash(fn);

                XElement xFileEntry = new XElement("File");
                xFileEntry.Add(new XAttribute("Name", fn));
                xFileEntry.Add(new XAttribute("Hash", hash.ToString()));
                // Offsets and lengths refer to the uncompressed data, and Prepacked_Unpack reads
                // them after decoding.
                xFileEntry.Add(new XAttribute("Offset", offset.ToString()));
                xFileEntry.Add(new XAttribute("Length", fileData.Length.ToString()));
                xRoot.Add(xFileEntry);
                Logging.Write("Added file: " + fn);
            }

            xml.Add(xRoot);
            // The index is saved before compression, so it exists even if encoding fails.
            xml.Save(prePackFilename + ".xml");

            if (compress)
            {
                // The stream is at its end after writing, so it is rewound before being copied
                // into the LZ4 encoder.
                fs.Seek(0, SeekOrigin.Begin);
                using (var lz4encodedStream = K4os.Compression.LZ4.Streams.LZ4Stream.Encode(File.Create(prePackFilename + ".dat"), K4os.Compression.LZ4.LZ4Level.L00_FAST))
                {
                    fs.CopyTo(lz4encodedStream);
                    lz4encodedStream.Close();
                }
            }

            fs.Close();

            if (compress)
            {
                // The .tmp file is deleted only after fs is closed, because the open handle would
                // block the delete.
                File.Delete(prePackFilename + ".tmp");
            }

            Logging.Write("Prepacked file created.");
        }

        /// <summary>
        /// Reverses Prepacked_Create. It takes the .xml index path, finds the .dat next to it, and
        /// writes each listed file under a sibling "_prepacked" directory.
        /// </summary>
        public void Prepacked_Unpack(string inputFile)
        {
            GetConsole();

            string inputFileDat = inputFile.Replace(".xml", ".dat");
            if (!File.Exists(inputFile) || !File.Exists(inputFileDat)
                || !inputFile.EndsWith(".prepacked.xml") || !inputFileDat.EndsWith(".prepacked.dat"))
            {
                Logging.Write("Bad file path.");
                return;
            }

            Logging.Write("Unpacking prepacked file " + inputFile + "...");

            string unpackDir = Path.GetDirectoryName(inputFile);
            // For example, "dir\\pack.prepacked.xml" unpacks into "dir\\pack_prepacked\\".
            unpackDir = unpackDir + "\\" + Path.GetFileName(inputFile).Replace(".prepacked.xml", "") + "_prepacked\\";
            string unpackDirFull = Path.GetFullPath(unpackDir);

            string XMLdata = Encoding.UTF8.GetString(File.ReadAllBytes(inputFile));
            // File.ReadAllBytes keeps the UTF-8 byte order mark that XDocument.Save writes, so it
            // is stripped before parsing.
            string preambleMarker = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
            if (XMLdata.StartsWith(preambleMarker))
            {
                XMLdata = XMLdata.Remove(0, preambleMarker.Length);
            }

            XElement xRoot = XDocument.Parse(XMLdata).Element("Prepacked");


            // A missing Compress attribute counts as uncompressed.
            bool isCompressed = xRoot.Attribute("Compress")?.Value == "true";
            FileStream fs;
            if (isCompressed)
            {
                // Compressed data is decoded into a ".dat.tmp" file, and offsets are then read
                // from that decoded copy.
                fs = File.Open(inputFileDat + ".tmp", FileMode.OpenOrCreate);
                using (var lz4decodedStream = K4os.Compression.LZ4.Streams.LZ4Stream.Decode(File.OpenRead(inputFileDat)))
                {
                    lz4decodedStream.CopyTo(fs);
                }
            }
            else
            {
                fs = File.Open(inputFileDat, FileMode.Open);
            }
            fs.Seek(0, SeekOrigin.Begin);
            
            foreach (XElement xFileEntry in xRoot.Elements("File"))
            {
                string unpackedPath = Path.GetFullPath(unpackDir + xFileEntry.Attribute("Name").Value);
                // An entry whose name resolves outside the unpack directory, such as one starting
                // with "..\\", is logged and skipped.
                if (!unpackedPath.StartsWith(unpackDirFull, StringComparison.OrdinalIgnoreCase))
                {
                    Logging.Write("Skipped file outside of unpack directory: " + xFileEntry.Attribute("Name").Value);
                    continue;
                }

                long offset = long.Parse(xFileEntry.Attribute("Offset").Value);
                int length = int.Parse(xFileEntry.Attribute("Length").Value);

                byte[] fileData = new byte[length];
                
                fs.Seek(offset, SeekOrigin.Begin);
                // Each entry is read by seeking to its offset, so the order of entries in the
                // index does not matter.
                fs.Read(fileData, 0, length);

                if (!Directory.Exists(Path.GetDirectoryName(unpackedPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(unpackedPath));
                }
                File.WriteAllBytes(unpackedPath, fileData);
                Logging.Write("Unpacked file: " + xFileEntry.Attribute("Name").Value);
            }

            fs.Flush();
            fs.Close();
            if (isCompressed)
            {
                // Only the decoded temporary copy is deleted. The original .dat is left in place.
                File.Delete(inputFileDat + ".tmp");
            }

            Logging.Write("Unpacking done.");
        }

        /// <summary>
        /// Each time the exact number sequence is typed, the counter is reset to 6510 seconds,
        /// 108.5 minutes, and the text box is cleared.
        /// </summary>
        private void EasterEggLost(TextBox term)
        {
            if (term.Text == "4 8 15 16 23 42")
            {
                // The dialog and the one-second timer start only while the counter is still -10.
                // Once started, the counter never returns to -10, so only one timer is ever
                // created.
                if (easterEggLost == -10)
                {
                    showDialog("Easter Egg", 
                        "You found an easter egg. So, you want to save the world? OK then, put here the numbers every 108 minutes.\nGood luck.",
                        Languages.GetString(52086)
                        );
                    easterEggLostTimer = new Timer(_ =>
                    {
                        EasterEggLost_Tick();
                    }, null, 0, 1000);
                }
                easterEggLost = 6510;
                term.Text = "";
            }
        }

        /// <summary>
        /// Runs once a second on a timer thread and updates the window through the dispatcher. The
        /// counter is decremented after the UI update.
        /// </summary>
        private void EasterEggLost_Tick()
        {
            window.Dispatcher.Invoke(() =>
            {
                if (easterEggLost < 60)
                {
                    window.Topmost = true;
                }
                else
                {
                    window.Topmost = false;
                }

                if (easterEggLost < 0)
                {
                    langEntryHeader.Text = "000 00";
                }
                else
                {
                    // Shows minutes as three digits and shows seconds only below 240. For example,
                    // 6510 shows "108 00", and 185 shows "003 05".
                    langEntryHeader.Text = (easterEggLost / 60).ToString("D3") + " " +
                                           (easterEggLost < 240
                                               ? TimeSpan.FromSeconds(easterEggLost).ToString("ss")
                                               : "00");
                }
                if (easterEggLost < 240)
                {
                    Flash();
                }
            });
            if (easterEggLost == -5)
            {
                // When the counter reaches -5, five ticks after the display shows "000 00", the
                // process is ended.
                Process.GetCurrentProcess().Kill();
            }
            easterEggLost--;
        }

        /// <summary>
        /// Shows the snow animation only on the days listed below, with the number from the table
        /// passed to SnowViewModel. A setting of 0 turns it off.
        /// </summary>
        public void EasterEggSnow(Image snow)
        {
            if (enableSnowEasterEgg == 0)
            {
                return;
            }
            string curDay = DateTime.Now.ToString("MM-dd");

            Dictionary<string, int> holidayCounter = new Dictionary<string, int>
            {
                { "12-01", 10 },
                { "12-12", 100 },
                { "12-13", 200 },
                { "12-14", 300 },
                { "12-15", 400 },
                { "12-16", 500 },
                { "12-17", 600 },
                { "12-18", 700 },
                { "12-19", 800 },
                { "12-20", 900 },
                { "12-21", 1000 },
                { "12-22", 2000 },
                { "12-23", 3000 },
                { "12-24", 3000 },
                { "12-25", 3000 },
                { "12-26", 3000 },
                { "12-27", 2000 },
                { "12-28", 1000 },
                { "12-29", 2000 },
                { "12-30", 3000 },
                { "12-31", 3000 }
            };

            // A setting of 3000 replaces the table with today alone at 3000, so the effect can be
            // seen on any day.
            if (enableSnowEasterEgg == 3000) // testbed :)
            {
                holidayCounter.Clear();
                holidayCounter.Add(curDay, 3000);
            }
            if (holidayCounter.ContainsKey(curDay))
            {
                var snowObj = new SnowViewModel(window, snow, holidayCounter[curDay]);
                snow.Source = snowObj.Bitmap;
                // Each listed game adds one black line at its own relative position. Other games
                // add none.
                if (sharedFunctions.CurrentGame == GameType.FC5)
                {
                    snowObj.Lines.Add(new SnowViewModel.Line { X = 0.238, Y = 0.11, W = 140, H = 1, Color = System.Windows.Media.Colors.Black });
                }
                if (sharedFunctions.CurrentGame == GameType.FC4)
                {
                    snowObj.Lines.Add(new SnowViewModel.Line { X = 0.238, Y = 0.11, W = 140, H = 1, Color = System.Windows.Media.Colors.Black });
                }
                if (sharedFunctions.CurrentGame == GameType.FCND)
                {
                    snowObj.Lines.Add(new SnowViewModel.Line { X = 0.238, Y = 0.116, W = 140, H = 1, Color = System.Windows.Media.Colors.Black });
                }
                if (sharedFunctions.CurrentGame == GameType.FC6)
                {
                    snowObj.Lines.Add(new SnowViewModel.Line { X = 0.233, Y = 0.133, W = 140, H = 1, Color = System.Windows.Media.Colors.Black });
                }
                if (sharedFunctions.CurrentGame == GameType.FC3)
                {
                    snowObj.Lines.Add(new SnowViewModel.Line { X = 0.238, Y = 0.112, W = 140, H = 1, Color = System.Windows.Media.Colors.Black });
                }
            }
        }

        /// <summary>
        /// FileDownloader sets this and progressValue while a download runs.
        /// </summary>
        public static string updaterFile = "";
        public static bool loadingDialog = false;
        private static Dictionary<int, string> loadingTexts = new Dictionary<int, string>();
        private static List<int> loadingTextsShown = new List<int>();

        public static double progressValue = 0;
        public static readonly string versionL = "20220402-1300";
        public static readonly string version = versionL + " NET6.0-Windows SC UOTA, Codename: \"Adventure continues...\"";

        /// <summary>
        /// Runs only when enablePackHash is set. It offers to restore the patch and HD archives
        /// from their backups, then re-runs verification. The restore steps run only if the user
        /// confirms the dialog.
        /// </summary>
        private void RestoreAfterVerify()
        {
            if (enablePackHash)
            {
                Logging.Write("Restoring patch files...");
                string destFile = sharedFunctions.FatPath;
                string destDatFile = destFile.Replace(".fat", ".dat");
                string tempFileRestoreBak = destFile + sharedFunctions.RtroBak;
                string tempFileRestoreSkippackBak = destFile + ".skippack" + sharedFunctions.RtroBak;

                // The HD path is built by removing the main file's name and extension from FatPath
                // and appending HDFileName. For example, "X\\<main>.fat" becomes "X" + HDFileName.
                string destFileHD = sharedFunctions.FatPath.Replace("\\" + sharedFunctions.FCMainModifyFile + ".fat", "") + sharedFunctions.HDFileName;
                string destDatFileHD = destFileHD.Replace(".fat", ".dat");
                string tempFileRestoreBakHD = destFileHD + sharedFunctions.RtroBak;
                string tempFileRestoreSkippackBakHD = destFileHD + ".skippack" + sharedFunctions.RtroBak;

                bool restoreEntireBinary = sharedFunctions.RestoreBinaryBackup(0);
                // The dialog is offered when either backup file exists or when
                // RestoreBinaryBackup(0) returns true. Otherwise the user is told that nothing
                // changed.
                if ((File.Exists(tempFileRestoreBak) || File.Exists(tempFileRestoreBakHD)) || restoreEntireBinary)
                {
                    if (showDialog(Languages.GetString(27583), Languages.GetString(60713), Languages.GetString(50332), true, Languages.GetString(49818)))
                    {
                        Logging.Write("FAT files were changed, restoring original files...");
                        if (File.Exists(tempFileRestoreBak))
                        {
                            sharedFunctions.RestoreOnlyRtroBakBackup(false, tempFileRestoreBak, destDatFile, destFile);
                            Logging.Write("Patch file was restored.");
                        }
                        if (File.Exists(tempFileRestoreBakHD))
                        {
                            sharedFunctions.RestoreOnlyRtroBakBackup(false, tempFileRestoreBakHD, destDatFileHD, destFileHD);
                            Logging.Write("HD file was restored.");
                        }
                        long fSize = 0;
                        // Both skippack calls share one size variable that is passed by reference.
                        sharedFunctions.CreateSkipPack(2, tempFileRestoreSkippackBak, ref fSize);
                        sharedFunctions.CreateSkipPack(2, tempFileRestoreSkippackBakHD, ref fSize);
                        if (restoreEntireBinary && sharedFunctions.RestoreBinaryBackup(1))
                        {
                            showDialog(Languages.GetString(27583), Languages.GetString(70023), Languages.GetString(52086));
                        }
                        sharedFunctions.FC4PatchFix(false);
                        InstalledPackagesOps(1);
                        Logging.Write("Restoring done.");
                        showDialog(Languages.GetString(27583), Languages.GetString(80318), Languages.GetString(52086));
                        // Verification runs again with an empty callback once the restore is done.
                        VerifyPatchFiles(() => {  });
                    }
                }
                else
                {
                    Logging.Write("No files changed.");
                    showDialog(Languages.GetString(27583), Languages.GetString(92711), Languages.GetString(52086));
                }
            }
        }

        /// <summary>
        /// Checks whether a file or its directory is listed in any ZIP rule. The first matching
        /// rule's ZIP is added to zipsToDownload once, and that rule's Preserve flag is returned.
        /// The method returns false when no rule matches.
        /// </summary>
        private static bool CheckZipRules(string fileName, string mfDir, IEnumerable<XElement> xRules, List<string> zipsToDownload)
        {
            foreach (XElement xRule in xRules)
            {
                string zipf = xRule.Attribute("ZIP").Value;
                bool ifexists = xRule.Attribute("IfExists")?.Value == "true";
                bool preserve = xRule.Attribute("Preserve")?.Value == "true";
                // A rule is skipped only when IfExists is true and its ZIP is not already queued.
                // For example, with IfExists="true" and an empty list, the rule is ignored.
                if (!((!zipsToDownload.Contains(zipf)) & ifexists))
                {
                    foreach (XElement xZip in xRule.Elements("File"))
                    {
                        // File children match the exact fileName, and Dir children are compared
                        // with mfDir after all File children of the same rule.
                        if (xZip.Value == fileName)
                        {
                            if (!zipsToDownload.Contains(zipf))
                            {
                                zipsToDownload.Add(zipf);
                            }
                            return preserve;
                        }
                    }
                    foreach (XElement zDir in xRule.Elements("Dir"))
                    {
                        if (zDir.Value == mfDir)
                        {
                            if (!zipsToDownload.Contains(zipf))
                            {
                                zipsToDownload.Add(zipf);
                            }
                            return preserve;
                        }
                    }
                }
            }
            return false;
        }
    }
}
