/*
 * Builds a Package from a mod zip by reading whichever of info.xml, info_replace.xml and
 * info_binary.xml it contains, each through its own private reader. Only the static Load runs
 * these readers. They all start with ReadName, so a later file's name replaces an earlier one, but
 * Game keeps the first value found. The state properties are set elsewhere while packages are
 * chosen and installed. The derived flags are worked out on every read from the current lists.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace ModInstallerData
{
    /// <summary>
    /// A mod package: a zip in ModifiedFilesFC6 described by info.xml, info_replace.xml and/or info_binary.xml.
    /// </summary>
    public class Package
    {
        /// <summary>
        /// Marks a name that has not been read yet. ReadName checks for it before it lets
        /// Description stand in for a missing Name.
        /// </summary>
        public const string NoName = "--noname--";

        // Identity
        public int ID { get; set; }
        public string Name { get; set; } = NoName;
        public string Filename { get; set; }
        /// <summary>
        /// This joins the directory, a backslash and the file name, so "ModifiedFilesFC6" and
        /// "a.zip" give "ModifiedFilesFC6\a.zip". FullPackage puts the name in parentheses.
        /// </summary>
        public string File { get; set; }
        public string FullPackage { get; set; }
        public string InstallLoc { get; set; }
        public string Internal_ModifiedFilesDir { get; set; }
        public string Game { get; set; }

        /// <summary>
        /// Only Load sets this, and MatchCurrentGame compares Game with its name.
        /// </summary>
        private GameType currentGame;

        // info.xml
        public string Description { get; set; } = "";
        /// <summary>
        /// "0" is the default. ReadInfo sets Category to null when a package has an OwnCategory but
        /// no Category.
        /// </summary>
        public string Category { get; set; } = "0";
        public string OwnCategory { get; set; }
        public bool DefaultInclude { get; set; }
        public bool Plus18 { get; set; }
        public List<string> OnlyOne { get; set; } = new List<string>();
        public string Header1 { get; set; }
        public string Header2 { get; set; }
        public string HeaderPicture1 { get; set; }
        public string HeaderPicture2 { get; set; }
        public List<PackageOption> Options { get; set; } = new List<PackageOption>();
        public bool OptionExist => Options.Count > 0;
        public List<PackageDependency> Dependencies { get; set; }
        public List<PackageFile> Files { get; set; }

        // info_replace.xml
        public bool IsReplacePackage { get; set; }
        public List<string> RequiredFile { get; set; }
        public List<XElement> Replaces { get; set; } = new List<XElement>();

        // info_binary.xml: Path is the patched file beside the installer ("~" prefix allowed)
        public string Path { get; set; } = "";
        public List<XElement> Patches { get; set; } = new List<XElement>();

        public bool OptionForFileExist => Files != null && Files.Any(f => f.OptionID != null);
        public bool DependencyHasOption => Dependencies != null && Dependencies.Any(d => d.OptionID != null);
        /// <summary>
        /// This is true when any option ID appears in braces in a pair's Source or Target. For
        /// example, option "col" with Source "tex_{col}.dds" counts.
        /// </summary>
        public bool FilesOptionsVars => Files != null && Options.Any(o => Files.Any(f => (f.Source + f.Target).Contains("{" + o.OptionID + "}")));

        // State
        public bool Include { get; set; }
        public bool Install { get; set; } = true;
        public bool Ignore { get; set; }
        public int State { get; set; }
        public int ListItemIndex { get; set; } = -1;
        public bool HashMatch { get; set; } = true;
        public bool ActionFailedOriginalModified { get; set; }
        public bool ActionFailedStop { get; set; }
        public bool MissingExeFile { get; set; }
        public bool ReplaceMissingFile { get; set; }
        public string EmptyModPath { get; set; } = "";
        public List<string> AddFolders { get; set; } = new List<string>();
        public List<string> RenameFolders { get; set; } = new List<string>();

        /// <summary>True when the package names this game; a package that names none gets <paramref name="whenUnnamed"/>.</summary>
        public bool MatchCurrentGame(bool whenUnnamed)
        {
            // The comparison ignores case, so "fc6" matches GameType.FC6.
            return string.IsNullOrEmpty(Game) ? whenUnnamed : string.Equals(Game, currentGame.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Reads the package archive at <paramref name="path"/>; throws when it is no package.</summary>
        public static Package Load(string path, string modifiedFilesDir, GameType game)
        {
            // System.IO.Path is written out in full because this class's Path property hides the
            // type inside the class.
            string fileName = System.IO.Path.GetFileName(path);
            Package package = new Package
            {
                Filename = fileName,
                File = modifiedFilesDir + "\\" + fileName,
                FullPackage = "(" + fileName + ")",
                Internal_ModifiedFilesDir = modifiedFilesDir,
                currentGame = game
            };

            // This is set by any of the three info files, so Load throws only when none of them is
            // present.
            bool hasInfo = false;
            using ZipArchive archive = ZipFile.OpenRead(path);
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Only the entry's file name is matched, ignoring case, so an info.xml in a
                // subfolder counts as well. Matching entries are read in the zip's entry order.
                string entryName = entry.Name.ToLowerInvariant();
                if (entryName is not ("info.xml" or "info_replace.xml" or "info_binary.xml"))
                {
                    continue;
                }
                XElement root;
                // The stream is closed before the reader runs, because the whole document has
                // already been parsed.
                using (System.IO.Stream stream = entry.Open())
                {
                    root = XDocument.Load(stream).Root;
                }
                hasInfo = true;
                if (entryName == "info.xml")
                {
                    package.ReadInfo(root);
                }
                else if (entryName == "info_replace.xml")
                {
                    package.ReadReplace(root);
                }
                else
                {
                    package.ReadBinary(root);
                }
            }
            if (!hasInfo)
            {
                // The using declaration closes the zip before this exception leaves Load.
                throw new InvalidOperationException("No info.xml in " + fileName);
            }
            return package;
        }

        private void ReadName(XElement root)
        {
            string name = root.Element("Name")?.Value;
            // Description stands in only while no earlier file has given a name, and only its
            // first line is kept, so "Better guns\nMore ammo" gives "Better guns".
            if (string.IsNullOrWhiteSpace(name) && Name == NoName)
            {
                name = root.Element("Description")?.Value;
            }
            if (!string.IsNullOrWhiteSpace(name))
            {
                Name = FirstLine(name);
            }
            // The first file with a Game element sets this value, and later files can't change it.
            Game ??= root.Element("Game")?.Value;
        }

        private void ReadInfo(XElement root)
        {
            ReadName(root);
            // A missing Description keeps the earlier value, which is "" by default.
            Description = root.Element("Description")?.Value ?? Description;
            OwnCategory = root.Element("OwnCategory")?.Value;
            // a package with only an OwnCategory has no config category
            Category = root.Element("Category")?.Value.Trim() ?? (OwnCategory != null ? null : Category);
            DefaultInclude = IsTrue(root.Element("DefaultInclude"));
            Plus18 = IsTrue(root.Element("Plus18"));
            // " a, ,b" becomes ["a","b"], because each item is trimmed and empty items are
            // dropped.
            OnlyOne = (root.Element("OnlyOne")?.Value ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
            Header1 = root.Element("Header1")?.Value;
            Header2 = root.Element("Header2")?.Value;
            HeaderPicture1 = root.Element("HeaderPicture1")?.Value;
            HeaderPicture2 = root.Element("HeaderPicture2")?.Value;

            foreach (XElement option in root.Element("Options")?.Elements("Option") ?? Enumerable.Empty<XElement>())
            {
                // OptionInternalID is read before Add, so it is the option's position and the
                // first option gets 0. An option without a Name is shown by its ID.
                Options.Add(new PackageOption
                {
                    OptionID = option.Attribute("ID")?.Value,
                    OptionName = option.Attribute("Name")?.Value ?? option.Attribute("ID")?.Value,
                    OptionInternalID = Options.Count,
                    OptionNames = option.Elements("Value").Select(v => v.Value).ToList()
                });
            }

            XElement deps = root.Element("Dependencies");
            if (deps != null)
            {
                Dependencies = new List<PackageDependency>();
                foreach (XElement dep in deps.Elements("Dependency"))
                {
                    PackageDependency dependency = new PackageDependency
                    {
                        Action = Enum.TryParse(dep.Attribute("Action")?.Value, true, out PackageDependency.DepAction action) ? action : PackageDependency.DepAction.Required,
                        Name = dep.Attribute("Name")?.Value,
                        Packages = dep.Elements("Package").Select(p => p.Value.Trim()).ToList()
                    };
                    // Option="col=2" gives OptionID "col" and OptionIndex 2. Any other shape
                    // leaves OptionID null, so IsAllowedByOption always passes. A non-numeric
                    // index makes int.Parse throw, and the whole Load fails.
                    string[] option = (dep.Attribute("Option")?.Value ?? "").Split('=');
                    if (option.Length == 2)
                    {
                        dependency.OptionID = option[0].Trim();
                        dependency.OptionIndex = int.Parse(option[1]);
                    }
                    Dependencies.Add(dependency);
                }
            }

            XElement pairs = root.Element("Pairs");
            if (pairs != null)
            {
                // Files stays null when there is no Pairs element, and the derived flags and
                // MissingPaks test for that.
                Files = new List<PackageFile>();
                foreach (XElement pair in pairs.Elements("Pair"))
                {
                    // A pair without an Option gets OptionID null and OptionValue 0. A non-numeric
                    // Value makes int.Parse throw.
                    XElement option = pair.Element("Option");
                    Files.Add(new PackageFile
                    {
                        Source = pair.Element("Source")?.Value.Trim(),
                        Target = pair.Element("Target")?.Value.Trim(),
                        FromDatFile = pair.Element("FromDatFile")?.Value.Trim() ?? "",
                        UseHD = IsTrue(pair.Element("UseHD")),
                        OptionID = option?.Attribute("ID")?.Value,
                        OptionValue = int.Parse(option?.Attribute("Value")?.Value ?? "0")
                    });
                }
            }
        }

        private void ReadReplace(XElement root)
        {
            ReadName(root);
            IsReplacePackage = true;
            // Replaces is replaced as a whole. RequiredFile then lists, in order, the RequiredFile
            // attribute of each Replace that has one.
            Replaces = root.Element("Replaces")?.Elements("Replace").ToList() ?? new List<XElement>();
            RequiredFile = Replaces.Select(r => r.Attribute("RequiredFile")?.Value).Where(r => r != null).ToList();
        }

        private void ReadBinary(XElement root)
        {
            ReadName(root);
            // Path is trimmed, or set to "" when it is absent. Only Patch elements directly under
            // the root are taken.
            Path = root.Element("Path")?.Value.Trim() ?? "";
            Patches = root.Elements("Patch").ToList();
        }

        private static string FirstLine(string text)
        {
            // The text is trimmed first, so leading blank lines don't produce an empty name. Any
            // style of line break splits it.
            return text.Trim().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)[0].Trim();
        }

        private static bool IsTrue(XElement element)
        {
            // Only "true" counts, in any case and with spaces around it allowed. A missing element
            // gives false.
            return string.Equals(element?.Value.Trim(), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
