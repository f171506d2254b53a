/*
 * Runs the sight editor. It lists a fixed set of weapon sight archetype files, reads each one from
 * the game data archive, or from a saved custom package when there is one, and shows the values in
 * a ListView. SightEditorInit hides the main view and loads the values on a BackgroundWorker,
 * binding the list only when the worker completes. SightEditorSave writes a zip package holding
 * info_replace.xml and info.xml. SightEditorClose restores the main view and turns modified-file
 * watching back on, and SightEditorDelete removes the package. EditorSetColumnDesc turns a column
 * key into localized help text.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using ModInstallerData;
using System.Collections.Generic;
using System.Linq;
using Gibbed.Dunia2.ConvertBinaryObject;
using Gibbed.Dunia2.FileFormats;
using System.Xml;
using System.Windows.Controls;
using System.Globalization;
using static ModInstallerData.SharedFunctions;
using System.IO.Compression;

namespace ModInstallerData2
{
    public partial class MainClass
    {
        /// <summary>
        /// Maps a column key to its localized description and writes it into desc. The checks are
        /// separate ifs, but the keys are all distinct, so at most one matches. An empty key clears
        /// the text, and an unknown key leaves desc.Text unchanged.
        /// </summary>
        public void EditorSetColumnDesc(string col, TextBlock desc)
        {
            if (col == "")
            {
                desc.Text = "";
            }
            if (col == "firerate")
            {
                desc.Text = Languages.GetString(77331);
            }
            if (col == "magsize")
            {
                desc.Text = Languages.GetString(21537);
            }
            if (col == "damage")
            {
                desc.Text = Languages.GetString(32444);
            }
            if (col == "money")
            {
                desc.Text = Languages.GetString(34955);
            }
            if (col == "rp")
            {
                desc.Text = Languages.GetString(15964);
            }
            if (col == "perks")
            {
                desc.Text = Languages.GetString(70980);
            }
            if (col == "bulletDropDistance")
            {
                desc.Text = Languages.GetString(87002);
            }
            if (col == "nearFOV")
            {
                desc.Text = Languages.GetString(98002);
            }
            if (col == "itemspring")
            {
                desc.Text = Languages.GetString(48200);
            }
            if (col == "itemtitanium")
            {
                desc.Text = Languages.GetString(48201);
            }
            if (col == "itemcarbonfiber")
            {
                desc.Text = Languages.GetString(48202);
            }
            if (col == "itemgear")
            {
                desc.Text = Languages.GetString(48203);
            }
            if (col == "itemcopper")
            {
                desc.Text = Languages.GetString(48204);
            }
            if (col == "itemcomponents")
            {
                desc.Text = Languages.GetString(48205);
            }
            if (col == "itemcircuitboard")
            {
                desc.Text = Languages.GetString(48206);
            }
            if (col == "itemducttape")
            {
                desc.Text = Languages.GetString(48207);
            }
            if (col == "itemethanol")
            {
                desc.Text = Languages.GetString(48208);
            }
            if (col == "damageSpecial")
            {
                desc.Text = Languages.GetString(84201);
            }
            if (col == "zoomfov")
            {
                desc.Text = Languages.GetString(32014);
            }
            if (col == "zoomfov2x")
            {
                desc.Text = Languages.GetString(55402);
            }
            if (col == "holdbreath")
            {
                desc.Text = Languages.GetString(41023);
            }
            if (col == "canswitch")
            {
                desc.Text = Languages.GetString(14785);
            }
            if (col == "zoomnearfov")
            {
                desc.Text = Languages.GetString(98603);
            }
            if (col == "zoomnearfov2x")
            {
                desc.Text = Languages.GetString(47885);
            }
            if (col == "lookspeedmultiplierironsight")
            {
                desc.Text = Languages.GetString(10023);
            }
            if (col == "lookspeedmultiplierironsightmouse")
            {
                desc.Text = Languages.GetString(99736);
            }
            if (col == "useBulletPhysic")
            {
                desc.Text = Languages.GetString(40920);
            }
            if (col == "bulletSpeed")
            {
                desc.Text = Languages.GetString(36802);
            }
            if (col == "bulletGravity")
            {
                desc.Text = Languages.GetString(80047);
            }
            if (col == "magsizeextended")
            {
                desc.Text = Languages.GetString(19320);
            }
        }

        /// <summary>
        /// Switches the UI into editor mode and starts loading the sight values asynchronously. The
        /// method returns before loading finishes: sightsList.ItemsSource is set only in the
        /// worker's completion handler, so callers can't rely on it right after the call.
        /// </summary>
        public void SightEditorInit(ListView sightsList, Grid mainControls, Grid sightsEditorControls)
        {
            // Misc
            XDocument? convertedXMLUser = null;
            mainControls.Visibility = Visibility.Hidden;
            sightsEditorControls.Visibility = Visibility.Visible;
            packageDescription.Visibility = Visibility.Hidden;
            // SightEditorClose sets this back to true, so every way out of the editor should go
            // through SightEditorClose.
            watchModifiedFiles = false;

            // Check for custom package
            if (File.Exists(BaseDir + sharedFunctions.FCModifiedFiles + "\\" + customSightFile))
            {
                // Only the package's info_replace.xml entry is used here. Its entry name is
                // compared in lower case, so the match ignores case.
                ZipArchive archive = ZipFile.OpenRead(BaseDir + sharedFunctions.FCModifiedFiles + "\\" + customSightFile);
                var xmlUser = archive.Entries.Where(e => e.Name.ToLowerInvariant() == "info_replace.xml").FirstOrDefault();
                Stream xmlUserDataStream = xmlUser.Open();
                // The loaded document holds Replace elements, each keyed by a RequiredFile
                // attribute equal to an archetype path. The worker uses a matching element in
                // place of the exported game data.
                convertedXMLUser = XDocument.Load(xmlUserDataStream);
                sharedFunctions.CheckXMLDeclaration(convertedXMLUser, customSightFile);
                // Disposing the archive here is fine, because XDocument.Load has already read the
                // whole entry into memory.
                archive.Dispose();
                Logging.Write("SightEditor - Custom sight package found!", false);
            }

            // This check runs after the main controls are hidden, so it puts the main view back.
            // The log line records that patch.fat was not found.
            if (!enablePackHash)
            {
                // LangRepl fills the "type" and "exefile" placeholders of the message with the
                // current version and executable names.
                showDialog(Languages.GetString(47012), Languages.GetString(17749, new LangRepl()
                {
                    { "type", sharedFunctions.FCVer },
                    { "exefile", sharedFunctions.FCExe },
                }),
                Languages.GetString(52086), false, "", false, true, false);
                Logging.Write("patch.fat was not found.", false);
                // Undoes the visibility and watch-flag changes made above, so the main view comes
                // back even though no loading was attempted.
                SightEditorClose(mainControls, sightsEditorControls, sightsList);
                return;
            }

            Logging.Write("SightEditor - Searching and getting archetype files...", false);
            List<SightEntry> sightEntries = new List<SightEntry>();
            // Each row holds three values: the archetype id used to build the file name, which
            // archive to read it from, and the display name. "patch" reads from the main fat file
            // (or its backup). Any other value names a fat file under worlds. The RPG-7 row is the
            // only one that isn't "patch".
            string[][] SightsArchetypes = {
                // Common
                new string[] { "9015276555641610", "patch", "RIFLES / SNIPER - Tactical Scope" },
                new string[] { "9015276494801984", "patch", "RIFLES / SNIPER - Marksman Sight" },
                new string[] { "9015276494949966", "patch", "RIFLES - Red Dot Sight" },
                new string[] { "9015276495029003", "patch", "RIFLES - Reflex Sight" },
                new string[] { "9015276554293106", "patch", "RIFLES - Optical Sight" },
                new string[] { "9015314413103568", "patch", "RIFLES - Enhanced Ranger" },
                new string[] { "9015276494930309", "patch", "PISTOLS - Red Dot Sight" },
                new string[] { "9015276554273908", "patch", "PISTOLS - Optical Sight" },
                new string[] { "9015276494994491", "patch", "PISTOLS - Reflex Sight" },
                new string[] { "9015280297187418", "patch", "PISTOLS - Marksman Scope" },
                new string[] { "9015276557467535", "patch", "SHOTGUNS - Enhanced Ranger" },
                new string[] { "9015276495045642", "patch", "SHOTGUNS - Reflex Sight" },
                new string[] { "9015281805128347", "patch", "SHOTGUNS - Optical Sight" },
                new string[] { "9015276494959398", "patch", "SHOTGUNS - Red Dot Sight" },
                new string[] { "9015276494939721", "patch", "SUBMACHINE GUNS - Red Dot Sight" },
                new string[] { "9015276494813467", "patch", "SUBMACHINE GUNS - Marksman Sight" },
                new string[] { "9015276495019234", "patch", "SUBMACHINE GUNS - Reflex Sight" },
                new string[] { "9015276554304484", "patch", "SUBMACHINE GUNS - Optical Sight" },
                // Far Cry 2 Sniper Rifles
                new string[] { "9015276556213599", "patch", "SNIPER RIFLES - Enhanced Ranger" },
                new string[] { "9015276557546631", "patch", "SNIPER RIFLES - Marksman Scope" },
                new string[] { "9015276557487434", "patch", "SNIPER RIFLES - Long Range Scope" },
                new string[] { "9015276557530571", "patch", "SNIPER RIFLES - MARKSMAN ADV-X SCOPE" },
                // MG
                new string[] { "9015276497196329", "patch", "MACHINE GUNS - Red Dot Sight" },
                new string[] { "9015276496930003", "patch", "MACHINE GUNS - Reflex Sight" },
                new string[] { "9015276494788476", "patch", "MACHINE GUNS - Marksman Sight" },
                new string[] { "9015276554243969", "patch", "MACHINE GUNS - Optical Sight" },
                new string[] { "9015276556224038", "patch", "MACHINE GUNS - Enhanced Ranger" },
                new string[] { "9015276555630030", "patch", "MACHINE GUNS - Tactical Scope" },
                // Bow
                new string[] { "9015251317319315", "patch", "BOWS - Red Dot Sight" },
                new string[] { "9015251317350999", "patch", "BOWS - Marksman Sight" },
                // Launcher
                new string[] { "9015256120937874", "installpkg", "RPG-7 - Tactical Scope" },
                // Lock-On Launcher
                new string[] { "9015266225341901", "patch", "RAT4 - Lock-On Upgrade" }
            };

            // Exclude headerPicture from change hook
            window.IsEnabled = false;
            // Hidden again in the completion handler, together with re-enabling the window. Both
            // changes stay in force for the whole load.
            headerPictureViewerBg.Visibility = Visibility.Visible;

            // Closed in RunWorkerCompleted, which runs whether DoWork ends normally or throws.
            Window loadingWindow = showDialogLoading(Languages.GetString(47012), Languages.GetString(55411), "", "", "");
            BackgroundWorker sightWorker = new BackgroundWorker();
            // Runs off the UI thread and fills the local sightEntries list. The list is bound to
            // the ListView only after this delegate has returned, so no entries are added while
            // the list is displayed.
            sightWorker.DoWork += (object? o, DoWorkEventArgs ea) =>
            {
                foreach (string[] s in SightsArchetypes)
                {
                    // The row "9015276494949966" gives
                    // entityarchetypeslibrary\9015276494949966.ark.fcb. That string is both the
                    // path read from the archive and the key matched against RequiredFile and
                    // written into the saved package.
                    string archetypeFile = "entityarchetypeslibrary\\" + s[0] + ".ark.fcb";
                    string fromDatFile = "";
                    string thisPath = "";
                    try
                    {
                        if (s[1] == "patch")
                        {
                            // When a .rtroBak copy of the fat file exists, the values are read
                            // from that copy instead of the current fat file.
                            thisPath = File.Exists($"{sharedFunctions.FatPath}.rtroBak") ? $"{sharedFunctions.FatPath}.rtroBak" : sharedFunctions.FatPath;
                            fromDatFile = sharedFunctions.FCMainModifyFile + ".fat";
                        }
                        else
                        {
                            // Swaps the main fat file name inside FatPath for worlds\<kind>.fat.
                            // The RPG-7 row, for example, reads worlds\installpkg.fat from the
                            // same base folder.
                            thisPath = sharedFunctions.FatPath.Replace(sharedFunctions.FCMainModifyFile + ".fat", @"worlds\" + s[1] + ".fat");
                            // Stored on the SightEntry and later written as FromDatFile in
                            // info.xml. Patch rows get the bare fat name, and other rows get a
                            // \worlds\ prefix.
                            fromDatFile = "\\worlds\\" + s[1] + ".fat";
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.Write(devNote + ex.ToString());
                        showDialog(Languages.GetString(54002), Languages.GetString(44930), Languages.GetString(52086), false, "", false, true, false);
                        // break ends the whole loop. Entries already added are kept, later rows
                        // are skipped, and DoWork returns normally, so ea.Error stays null.
                        break;
                    }

                    // The extracted bytes are deserialized as a binary object and exported to XML,
                    // so fields can be found by their hash attribute. The stream is rewound before
                    // loading because Export leaves it positioned at its end.
                    MemoryStream objectStream = new MemoryStream(sharedFunctions.GetFileFromDat(thisPath, archetypeFile));
                    BinaryObjectFile bof = new BinaryObjectFile();
                    bof.Deserialize(objectStream);
                    MemoryStream xmlStream = new MemoryStream();
                    Exporting.Export(xmlStream, bof);
                    xmlStream.Seek(0, SeekOrigin.Begin);

                    // Decides how the strings read below are parsed. Values from a saved package
                    // are decimal text, while values from the game export are parsed as hex
                    // strings.
                    bool hasReplace = false;
                    XElement convertedXML = XDocument.Load(xmlStream).Root;
                    if (convertedXMLUser != null)
                    {
                        // The first Replace whose RequiredFile equals this archetype path takes
                        // the place of the whole exported tree. The lookups below then search that
                        // saved subtree instead of the game data.
                        XElement replaceElement = convertedXMLUser.Descendants("Replace").Where(e => e.Attribute("RequiredFile").Value == archetypeFile).FirstOrDefault();
                        if (replaceElement != null)
                        {
                            convertedXML = replaceElement;
                            hasReplace = true;
                        }
                    }

                    // Each lookup takes the first descendant whose hash attribute matches, and
                    // uses "0" when none does. These eight hashes are the ones SightEditorSave
                    // writes, so a saved package loads back into the same fields.
                    string getZoomFOV = convertedXML.Descendants().Where(e => e.Attribute("hash").Value == "2C114A0D").FirstOrDefault()?.Value ?? "0";
                    string getZoomFOV2X = convertedXML.Descendants().Where(e => e.Attribute("hash").Value == "E9658F1C").FirstOrDefault()?.Value ?? "0";
                    string getZoomNearFOV = convertedXML.Descendants().Where(e => e.Attribute("hash").Value == "974D0403").FirstOrDefault()?.Value ?? "0";
                    string getZoomNearFOV2X = convertedXML.Descendants().Where(e => e.Attribute("hash").Value == "7C7CA9AF").FirstOrDefault()?.Value ?? "0";
                    string getHoldBreath = convertedXML.Descendants().Where(e => e.Attribute("hash").Value == "9A7E385F").FirstOrDefault()?.Value ?? "0";
                    string getCanSwitch = convertedXML.Descendants().Where(e => e.Attribute("hash").Value == "511D8CA1").FirstOrDefault()?.Value ?? "0";
                    string getLookSpeedMultiplierIronsight = convertedXML.Descendants().Where(e => e.Attribute("hash").Value == "0D485530").FirstOrDefault()?.Value ?? "0";
                    string getLookSpeedMultiplierIronsightMouse = convertedXML.Descendants().Where(e => e.Attribute("hash").Value == "F8217CCA").FirstOrDefault()?.Value ?? "0";

                    // Values from a saved package are decimal strings written with a "."
                    // separator, so they are parsed with the invariant culture. The defaults are
                    // set to -9999, which differs from every loaded value that isn't -9999. At the
                    // next save such an entry therefore counts as changed and is written again
                    // even if it wasn't edited.
                    if (hasReplace)
                    {
                        sightEntries.Add(new SightEntry()
                        {
                            ID = 0,
                            ArchetypeFile = archetypeFile,
                            FromDatFile = fromDatFile,
                            Name = s[2] + Helpers.PadString(80),
                            Edited = Application.Current.FindResource("ui_mainGradient") as System.Windows.Media.LinearGradientBrush,

                            ZoomFOV = float.Parse(getZoomFOV, CultureInfo.InvariantCulture),
                            ZoomFOV2X = float.Parse(getZoomFOV2X, CultureInfo.InvariantCulture),
                            ZoomNearFOV = float.Parse(getZoomNearFOV, CultureInfo.InvariantCulture),
                            ZoomNearFOV2X = float.Parse(getZoomNearFOV2X, CultureInfo.InvariantCulture),
                            HoldBreath = int.Parse(getHoldBreath),
                            CanSwitch = int.Parse(getCanSwitch),
                            LookSpeedMultiplierIronsight = float.Parse(getLookSpeedMultiplierIronsight, CultureInfo.InvariantCulture),
                            LookSpeedMultiplierIronsightMouse = float.Parse(getLookSpeedMultiplierIronsightMouse, CultureInfo.InvariantCulture),
                            DefaultZoomFOV = -9999,
                            DefaultZoomFOV2X = -9999,
                            DefaultZoomNearFOV = -9999,
                            DefaultZoomNearFOV2X = -9999,
                            DefaultHoldBreath = -9999,
                            DefaultCanSwitch = -9999,
                            DefaultLookSpeedMultiplierIronsight = -9999,
                            DefaultLookSpeedMultiplierIronsightMouse = -9999
                        });
                    }
                    else
                    {
                        // Each float field in game data is a hex string. ReverseHexString reverses
                        // it before FloatFromHexString converts it, and the two int fields go
                        // straight through int.Parse. Current and default get the same value, so
                        // an entry left untouched compares equal at save and is left out of
                        // info_replace.xml.
                        sightEntries.Add(new SightEntry()
                        {
                            ID = 0,
                            ArchetypeFile = archetypeFile,
                            FromDatFile = fromDatFile,
                            Name = s[2] + Helpers.PadString(80),

                            ZoomFOV = Helpers.FloatFromHexString(Helpers.ReverseHexString(getZoomFOV)),
                            ZoomFOV2X = Helpers.FloatFromHexString(Helpers.ReverseHexString(getZoomFOV2X)),
                            ZoomNearFOV = Helpers.FloatFromHexString(Helpers.ReverseHexString(getZoomNearFOV)),
                            ZoomNearFOV2X = Helpers.FloatFromHexString(Helpers.ReverseHexString(getZoomNearFOV2X)),
                            HoldBreath = int.Parse(getHoldBreath),
                            CanSwitch = int.Parse(getCanSwitch),
                            LookSpeedMultiplierIronsight = Helpers.FloatFromHexString(Helpers.ReverseHexString(getLookSpeedMultiplierIronsight)),
                            LookSpeedMultiplierIronsightMouse = Helpers.FloatFromHexString(Helpers.ReverseHexString(getLookSpeedMultiplierIronsightMouse)),
                            DefaultZoomFOV = Helpers.FloatFromHexString(Helpers.ReverseHexString(getZoomFOV)),
                            DefaultZoomFOV2X = Helpers.FloatFromHexString(Helpers.ReverseHexString(getZoomFOV2X)),
                            DefaultZoomNearFOV = Helpers.FloatFromHexString(Helpers.ReverseHexString(getZoomNearFOV)),
                            DefaultZoomNearFOV2X = Helpers.FloatFromHexString(Helpers.ReverseHexString(getZoomNearFOV2X)),
                            DefaultHoldBreath = int.Parse(getHoldBreath),
                            DefaultCanSwitch = int.Parse(getCanSwitch),
                            DefaultLookSpeedMultiplierIronsight = Helpers.FloatFromHexString(Helpers.ReverseHexString(getLookSpeedMultiplierIronsight)),
                            DefaultLookSpeedMultiplierIronsightMouse = Helpers.FloatFromHexString(Helpers.ReverseHexString(getLookSpeedMultiplierIronsightMouse))
                        });
                    }
                }
            };
            // Runs on the UI thread after DoWork ends. It closes the loading dialog and re-enables
            // the window first, so the error dialog or the editor that follows can be used.
            sightWorker.RunWorkerCompleted += (object? o, RunWorkerCompletedEventArgs ea) =>
            {
                loadingWindow.Close();
                headerPictureViewerBg.Visibility = Visibility.Hidden;
                window.IsEnabled = true;

                // Set when DoWork throws, for example when a parse fails. The editor is then
                // closed and nothing is bound.
                if (ea.Error != null)
                {
                    Logging.Write("SightEditor - Can't read the sights!" + SharedFunctions.devNote + ea.Error, false);
                    showDialog(Languages.GetString(47012), Languages.GetString(55412), Languages.GetString(52086), false, "", false, true, false);
                    SightEditorClose(mainControls, sightsEditorControls, sightsList);
                    return;
                }
                // Binds the complete list in one step, after the worker has stopped adding to it.
                sightsList.ItemsSource = sightEntries;
                Logging.Write("SightEditor - Opened.", false);
            };
            sightWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Reverses the UI changes made by SightEditorInit and turns modified-file watching back
        /// on. Clearing ItemsSource drops the loaded entries, so reopening the editor reads them
        /// from disk again.
        /// </summary>
        public void SightEditorClose(Grid mainControls, Grid sightsEditorControls, ListView sightsList)
        {
            mainControls.Visibility = Visibility.Visible;
            sightsEditorControls.Visibility = Visibility.Hidden;
            packageDescription.Visibility = Visibility.Visible;
            watchModifiedFiles = true;
            sightsList.ItemsSource = null;
        }

        /// <summary>
        /// Builds two XML documents in memory and writes them into a new zip package, replacing any
        /// existing one. info_replace.xml holds only the changed entries, while info.xml lists a
        /// pair for every entry in the list.
        /// </summary>
        public void SightEditorSave(ListView sightsList)
        {
            // Forces "." as the decimal separator, so the float text matches the invariant-culture
            // parse in SightEditorInit whatever the system culture is.
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";

            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmlDec = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");

            XmlNode infoReplaceNode = xmlDoc.CreateElement("InfoReplace");
            xmlDoc.AppendChild(infoReplaceNode);
            // Places the XML declaration ahead of the root element that was appended just before
            // it.
            xmlDoc.InsertBefore(xmlDec, infoReplaceNode);

            XmlNode replacesNode = xmlDoc.CreateElement("Replaces");
            infoReplaceNode.AppendChild(replacesNode);

            foreach (SightEntry w in sightsList.Items)
            {
                // An entry is written only when at least one of its fields differs from its
                // default. Entries loaded from a saved package carry -9999 defaults, so they are
                // written again on every save.
                if (w.ZoomFOV != w.DefaultZoomFOV ||
                    w.ZoomFOV2X != w.DefaultZoomFOV2X ||
                    w.HoldBreath != w.DefaultHoldBreath ||
                    w.CanSwitch != w.DefaultCanSwitch ||
                    w.ZoomNearFOV != w.DefaultZoomNearFOV ||
                    w.ZoomNearFOV2X != w.DefaultZoomNearFOV2X ||
                    w.LookSpeedMultiplierIronsight != w.DefaultLookSpeedMultiplierIronsight ||
                    w.LookSpeedMultiplierIronsightMouse != w.DefaultLookSpeedMultiplierIronsightMouse)
                {
                    // Clamps the two flags to 0 or 1 by resetting out-of-range values to 0. For
                    // example, a CanSwitch of 5 becomes 0 and is written as "00". This changes the
                    // bound SightEntry itself, not only the saved output.
                    if (w.CanSwitch > 1 || w.CanSwitch < 0) { w.CanSwitch = 0; }
                    if (w.HoldBreath > 1 || w.HoldBreath < 0) { w.HoldBreath = 0; }

                    // Keyed the way SightEditorInit looks entries up: RequiredFile equals the
                    // archetype path.
                    XmlNode replaceNode = xmlDoc.CreateElement("Replace");
                    XmlAttribute replaceAttrib = xmlDoc.CreateAttribute("RequiredFile");
                    replaceAttrib.Value = w.ArchetypeFile;
                    replaceNode.Attributes.Append(replaceAttrib);
                    replacesNode.AppendChild(replaceNode);

                    // The returned node becomes the parent of the next five fields, grouped under
                    // hash 3890F0D8. The flag fields are written as BinHex with a leading "0", so
                    // CanSwitch 1 becomes "01".
                    var bytesNode = EditorSaveWriteNode(xmlDoc, replaceNode, 0, "3890F0D8", "", "", 0);

                    // ZoomFOV
                    EditorSaveWriteNode(xmlDoc, bytesNode, 1, "2C114A0D", w.ZoomFOV.ToString(nfi), "Float32", 0);

                    // ZoomFOV2X
                    EditorSaveWriteNode(xmlDoc, bytesNode, 1, "E9658F1C", w.ZoomFOV2X.ToString(nfi), "Float32", 0);

                    // CanSwitch
                    EditorSaveWriteNode(xmlDoc, bytesNode, 1, "511D8CA1", "0" + w.CanSwitch.ToString(), "BinHex", 0);

                    // ZoomNearFOV
                    EditorSaveWriteNode(xmlDoc, bytesNode, 1, "974D0403", w.ZoomNearFOV.ToString(nfi), "Float32", 0);

                    // ZoomNearFOV2X
                    EditorSaveWriteNode(xmlDoc, bytesNode, 1, "7C7CA9AF", w.ZoomNearFOV2X.ToString(nfi), "Float32", 0);


                    // The second group, under hash D8A9FE73, holds HoldBreath and both look speed
                    // multipliers.
                    var bytes2Node = EditorSaveWriteNode(xmlDoc, replaceNode, 0, "D8A9FE73", "", "", 0);

                    // HoldBreath
                    EditorSaveWriteNode(xmlDoc, bytes2Node, 1, "9A7E385F", "0" + w.HoldBreath.ToString(), "BinHex", 0);

                    // LookSpeedMultiplierIronsight
                    EditorSaveWriteNode(xmlDoc, bytes2Node, 1, "0D485530", w.LookSpeedMultiplierIronsight.ToString(nfi), "Float32", 0);

                    // LookSpeedMultiplierIronsightMouse
                    EditorSaveWriteNode(xmlDoc, bytes2Node, 1, "F8217CCA", w.LookSpeedMultiplierIronsightMouse.ToString(nfi), "Float32", 0);
                }
            }
            // Saved into memory and rewound, so the later CopyTo into the zip entry starts at the
            // beginning of the document.
            MemoryStream memoryStream = new MemoryStream();
            xmlDoc.Save(memoryStream);
            memoryStream.Seek(0, SeekOrigin.Begin);

            // The metadata document has fixed values: DefaultInclude false, a fixed description
            // and category 19. Its Pairs list maps each archetype file to the archive it came
            // from.
            XmlDocument info = new XmlDocument();
            XmlDeclaration infoDec = info.CreateXmlDeclaration("1.0", "utf-8", "yes");

            XmlNode infoNode = info.CreateElement("Info");
            info.AppendChild(infoNode);
            info.InsertBefore(infoDec, infoNode);

            XmlNode defaultIncludeNode = info.CreateElement("DefaultInclude");
            defaultIncludeNode.InnerText = "false";
            infoNode.AppendChild(defaultIncludeNode);

            XmlNode descriptionNode = info.CreateElement("Description");
            descriptionNode.InnerText = "My Sights";
            infoNode.AppendChild(descriptionNode);

            XmlNode categoryNode = info.CreateElement("Category");
            categoryNode.InnerText = "19";
            infoNode.AppendChild(categoryNode);

            XmlNode pairsNode = info.CreateElement("Pairs");
            infoNode.AppendChild(pairsNode);

            // Adds one Pair for every entry, unchanged ones included. Source and Target are both
            // the archetype path, and FromDatFile is the archive name recorded at load.
            foreach (SightEntry w in sightsList.Items)
            {
                XmlNode pairNode = info.CreateElement("Pair");
                pairsNode.AppendChild(pairNode);

                XmlNode fromDatFile = info.CreateElement("FromDatFile");
                fromDatFile.InnerText = w.FromDatFile;
                pairNode.AppendChild(fromDatFile);

                XmlNode source = info.CreateElement("Source");
                source.InnerText = w.ArchetypeFile;
                pairNode.AppendChild(source);

                XmlNode target = info.CreateElement("Target");
                target.InnerText = w.ArchetypeFile;
                pairNode.AppendChild(target);
            }
            MemoryStream memoryStreamInfo = new MemoryStream();
            info.Save(memoryStreamInfo);
            memoryStreamInfo.Seek(0, SeekOrigin.Begin);

            // The old package is deleted first because ZipFile.Open in Create mode creates a new
            // file and fails if one already exists.
            if (File.Exists(BaseDir + sharedFunctions.FCModifiedFiles + @"\" + customSightFile))
            {
                File.Delete(BaseDir + sharedFunctions.FCModifiedFiles + @"\" + customSightFile);
            }
            ZipArchive archive = ZipFile.Open(BaseDir + sharedFunctions.FCModifiedFiles + @"\" + customSightFile, ZipArchiveMode.Create);

            // Each entry stream is closed before the next entry is created, since a ZipArchive in
            // Create mode allows only one open entry stream at a time.
            Stream infoReplaceStream = archive.CreateEntry("info_replace.xml").Open();
            memoryStream.CopyTo(infoReplaceStream);
            infoReplaceStream.Close();

            Stream infoStream = archive.CreateEntry("info.xml").Open();
            memoryStreamInfo.CopyTo(infoStream);
            infoStream.Close();

            // Disposing writes the zip's central directory. Without it, the package file would be
            // incomplete.
            archive.Dispose();

            Logging.Write("SightEditor - Saved.", false);
            showDialog(Languages.GetString(47012), Languages.GetString(99842), Languages.GetString(52086), false, "", false, true, false);
        }

        /// <summary>
        /// Does nothing when no package exists, and the editor stays open. Otherwise it deletes the
        /// package and closes the editor only when the confirmation dialog returns true.
        /// </summary>
        public void SightEditorDelete(Grid mainControls, Grid sightsEditorControls, ListView sightsList)
        {
            if (File.Exists(BaseDir + sharedFunctions.FCModifiedFiles + "\\" + customSightFile))
            {
                if (showDialog(Languages.GetString(76633), Languages.GetString(88541), Languages.GetString(39552), true, Languages.GetString(49607), false, true, false))
                {
                    File.Delete(BaseDir + sharedFunctions.FCModifiedFiles + "\\" + customSightFile);
                    SightEditorClose(mainControls, sightsEditorControls, sightsList);
                }
            }
        }
    }
}
