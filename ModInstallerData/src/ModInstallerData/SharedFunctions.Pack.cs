/*
 * Builds new game archives from the selected packages and restores earlier states from backups.
 * Pack gathers each package's files by name hash into a main set and an HD set and checks that no
 * two packages' Replaces set the same field. It then applies the Replaces to binary object files,
 * optionally adds a credits entry, and rewrites patch.fat/.dat and patch_hd from their .rtroBak
 * originals. Last, it applies byte patches to loose binaries and removes the installed-packages
 * record. Backup must run before WriteArchive, because WriteArchive always reads the backup and
 * never the current archive, so repeated packs never stack on each other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Gibbed.Dunia2.FileFormats;

namespace ModInstallerData
{
    public partial class SharedFunctions
    {
        /// <summary>
        /// The credits entry is hashed with Helpers.FileNameToHash like any other target, so it
        /// lands in patch.fat under this name.
        /// </summary>
        private const string creditsEntry = "modinstaller\\credits.txt";

        /// <summary>
        /// Writes the selected packages into patch.fat/.dat (and patch_hd when a pair asks for it), always
        /// starting from the original (.rtroBak, made once). Returns 100 packed, 0 cancelled, 2 patch.fat
        /// missing, 3 patch.dat missing, 5 two replace packages set one field, 6 any other failure.
        /// </summary>
        public int Pack(bool enablePackHash, bool packCredits, string tempDir)
        {
            string fat = FatPath;
            // This check runs before any backup is made, so return 2 leaves everything untouched.
            if (string.IsNullOrEmpty(fat) || !File.Exists(fat))
            {
                Logging.Write("Pack: patch file is missing: " + fat);
                return 2;
            }
            // The .dat is located from the .fat path by BigFile.DatPathFor; it is checked
            // separately so the two missing cases get different codes (2 and 3).
            string dat = BigFile.DatPathFor(fat);
            if (!File.Exists(dat))
            {
                Logging.Write("Pack: data file is missing: " + dat);
                return 3;
            }

            try
            {
                // Copies are made only when no .fat backup exists, so the backup stays the
                // untouched original across packs, and WriteArchive below needs it to exist.
                Backup(fat);
                // HDFileName begins with a backslash, which Path.Combine on Windows would treat as
                // rooted and return alone; trimming it keeps the file in DataDir.
                string hdFat = Path.Combine(DataDir, HDFileName.TrimStart('\\'));
                // entries the selected packages write, by name hash
                Dictionary<ulong, byte[]> main = new Dictionary<ulong, byte[]>();
                // Entries of pairs marked UseHD go to patch_hd instead of patch, keyed by the same
                // name hash.
                Dictionary<ulong, byte[]> hd = new Dictionary<ulong, byte[]>();
                // Keys are "target|OBJECTHASH|FIELDHASH", and values are the package name that
                // last set that field.
                Dictionary<string, string> fieldOwners = new Dictionary<string, string>();
                // Replaces are only collected here and applied after the collision check, so a
                // collision (return 5) rewrites no archive.
                List<XElement> replaces = new List<XElement>();
                // Packages actually processed; they feed the credits text, the binary patching and
                // the final count.
                List<Package> packed = new List<Package>();
                // Cleared so collisions from a previous pack do not block this one.
                ConfigIDCheckerDuplicated.Clear();

                // Package order matters: when two packages write the same target, the later one
                // overwrites the earlier one's bytes in the dictionary.
                foreach (Package package in Packages.Where(p => p.Include && p.Install))
                {
                    // Checked once per package, before anything of that package is read; returning
                    // here comes before any archive is rewritten.
                    if (cancelPacking)
                    {
                        Logging.Write("Packing cancelled, nothing was changed.");
                        return 0;
                    }
                    // A mismatched package is skipped whole: its files, Replaces and byte patches
                    // are all left out, since it never reaches packed.
                    if (enablePackHash && !package.HashMatch)
                    {
                        Logging.Write("Pack: skipped " + package.Filename + ", it differs from its MD5 list.");
                        continue;
                    }

                    Logging.Write("Packing " + package.Name + " (" + package.Filename + ")");
                    // The zip lives in BaseDir\ModifiedFilesFC6 and is closed after the file
                    // pairs; Replaces come from package.Replaces, not from the zip.
                    using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(BaseDir, FCModifiedFiles, package.Filename)))
                    {
                        // A package with null Files contributes no file entries but still goes on
                        // to its Replaces.
                        foreach (PackageFile pair in package.Files ?? new List<PackageFile>())
                        {
                            // A pair tied to an option is taken only when that option currently
                            // selects pair.OptionValue; pairs without an OptionID are always
                            // taken.
                            if (pair.OptionID != null && !package.Options.Any(o => o.OptionID == pair.OptionID && o.OptionSelected == pair.OptionValue))
                            {
                                continue;
                            }
                            // For example, with option ID "A" whose selected name is "Red",
                            // "tex\{A}.dds" becomes "tex\Red.dds".
                            string source = ApplyOptions(pair.Source, package);
                            // Normalising to backslashes and lower case makes "Data/Foo.XML" and
                            // "data\foo.xml" hash to the same entry.
                            string target = ApplyOptions(pair.Target, package).Replace('/', '\\').ToLowerInvariant();
                            // With FromDatFile set, the bytes come from a game archive (its backup
                            // when present) rather than the zip. A zip entry that is absent throws
                            // and ends in return 6.
                            byte[] data = pair.FromDatFile != ""
                                ? GetFileFromDat(OriginalArchive(pair.FromDatFile), source)
                                : ReadEntry(archive, source) ?? throw new FileNotFoundException(source + " is not in " + package.Filename);
                            (pair.UseHD ? hd : main)[Helpers.FileNameToHash(target)] = data;
                        }
                    }

                    foreach (XElement replace in package.Replaces)
                    {
                        // Normalised the same way as pair targets, so the field keys and
                        // ApplyReplace's hash agree with file entries.
                        string target = replace.Attribute("RequiredFile").Value.Replace('/', '\\').ToLowerInvariant();
                        foreach (XElement obj in replace.Descendants("object"))
                        {
                            foreach (XElement field in obj.Elements("field"))
                            {
                                // Hashes are upper-cased so "0a" and "0A" give one key, e.g.
                                // "x\y.fcb|0A|1B".
                                string key = target + "|" + obj.Attribute("hash").Value.ToUpperInvariant() + "|" + field.Attribute("hash").Value.ToUpperInvariant();
                                // A package setting one field twice is not a collision; two
                                // different packages are, and both names are recorded.
                                if (fieldOwners.TryGetValue(key, out string owner) && owner != package.Name)
                                {
                                    ConfigIDCheckerDuplicated.Add(owner);
                                    ConfigIDCheckerDuplicated.Add(package.Name);
                                }
                                fieldOwners[key] = package.Name;
                            }
                        }
                        replaces.Add(replace);
                    }
                    packed.Add(package);
                }

                // Distinct is needed because a package is added once per colliding field.
                if (ConfigIDCheckerDuplicated.Count > 0)
                {
                    Logging.Write("Pack: packages set the same fields: " + string.Join(", ", ConfigIDCheckerDuplicated.Distinct()));
                    return 5;
                }

                // Replaces run in package order; each one reads the entry as left by earlier file
                // pairs or Replaces in main, otherwise the original from the backup.
                foreach (XElement replace in replaces)
                {
                    ApplyReplace(replace, main, fat + RtroBak);
                }

                if (packCredits)
                {
                    // For example, one packed package "Foo" in foo.a3 gives "Packed by Mod
                    // Installer <version>\nFoo (foo.a3)".
                    string credits = "Packed by Mod Installer " + version + "\n" + string.Join("\n", packed.Select(p => p.Name + " (" + p.Filename + ")"));
                    main[Helpers.FileNameToHash(creditsEntry)] = Encoding.UTF8.GetBytes(credits);
                }

                // Every original entry not in main is copied from the backup; main's entries
                // replace or are added.
                WriteArchive(fat + RtroBak, fat, main);
                // patch_hd is rewritten only when some pair asked for HD; a missing HD archive
                // then throws and gives return 6.
                if (hd.Count > 0)
                {
                    if (!File.Exists(hdFat))
                    {
                        throw new FileNotFoundException("HD archive is missing", hdFat);
                    }
                    Backup(hdFat);
                    WriteArchive(hdFat + RtroBak, hdFat, hd);
                }
                else if (File.Exists(hdFat + RtroBak))
                {
                    // No package writes HD now, but an earlier pack did, so the original comes
                    // back; true keeps the backup for later packs.
                    RestoreOnlyRtroBakBackup(true, hdFat + RtroBak, BigFile.DatPathFor(hdFat), hdFat);
                }

                // Runs after the archives, with only the packages that passed the hash check.
                PatchBinaries(packed);
                InstalledPackagesOps();
                Logging.Write("Packing done: " + packed.Count + " packages.");
                return 100;
            }
            catch (Exception e)
            {
                // The exception text follows devNote; any failure after the checks above gives
                // code 6.
                Logging.Write("Packing failed." + devNote + e);
                return 6;
            }
        }

        /// <summary>One file of a game archive (.fat with its .dat beside it), by its name inside the archive.</summary>
        public byte[] GetFileFromDat(string fatPath, string file)
        {
            // Entries are found by the same name hash Pack uses, so the name must already be in
            // backslash, lower-case form to match.
            ulong hash = Helpers.FileNameToHash(file);
            BigFileEntry entry = BigFile.Read(fatPath).Entries.FirstOrDefault(e => e.NameHash == hash)
                                 ?? throw new FileNotFoundException(file + " is not in " + fatPath);
            using FileStream dat = File.OpenRead(BigFile.DatPathFor(fatPath));
            // The entry's bytes are read from the .dat beside the given .fat, which may be a
            // .rtroBak pair.
            return BigFile.ReadEntry(dat, entry);
        }

        /// <summary>Puts a backup (.fat and .dat) back; without <paramref name="keepBackup"/> the backup is removed.</summary>
        public void RestoreOnlyRtroBakBackup(bool keepBackup, string backupFat, string datFile, string fatFile)
        {
            // The .dat backup is named by appending the suffix to the .dat path, matching Backup.
            string backupDat = datFile + RtroBak;
            File.Copy(backupFat, fatFile, true);
            if (File.Exists(backupDat))
            {
                // The .dat is copied back only if its backup exists; the .fat copy has no such
                // check.
                File.Copy(backupDat, datFile, true);
            }
            if (!keepBackup)
            {
                File.Delete(backupFat);
                if (File.Exists(backupDat))
                {
                    File.Delete(backupDat);
                }
            }
            Logging.Write("Restored " + fatFile + " from its backup.");
        }

        /// <summary>Mode 0: is there a backup of a file a binary package patched; mode 1: put those backups back.</summary>
        public bool RestoreBinaryBackup(int mode)
        {
            // Each existing backup appears once, even when several packages patch the same file.
            List<string> backups = Packages.Where(p => p.Patches.Count > 0).Select(p => BinaryTarget(p) + RtroBak).Where(File.Exists).Distinct().ToList();
            if (mode == 0)
            {
                return backups.Count > 0;
            }
            foreach (string backup in backups)
            {
                // Stripping the suffix gives the patched file's path, e.g. "x.exe.rtroBak" becomes
                // "x.exe".
                string original = backup.Substring(0, backup.Length - RtroBak.Length);
                File.Copy(backup, original, true);
                File.Delete(backup);
                Logging.Write("Restored " + original + " from its backup.");
            }
            // In mode 1 the result tells whether anything was restored.
            return backups.Count > 0;
        }

        /// <summary>FC6 packs write no skip-pack; restoring (mode 2) removes one that is left, adding its size.</summary>
        public void CreateSkipPack(int mode, string file, ref long size)
        {
            // The removed file's length is added to size so the caller can total what was freed.
            if (mode == 2 && File.Exists(file))
            {
                size += new FileInfo(file).Length;
                File.Delete(file);
                Logging.Write("Removed skip-pack " + file);
                return;
            }
            Logging.Write("No skip-pack for " + file + " (mode " + mode + ").");
        }

        /// <summary>A fix of FC4's patch file; FC6 needs none.</summary>
        public void FC4PatchFix(bool apply)
        {
            Logging.Write("FC4 patch fix is not needed for " + CurrentGame + ".");
        }

        /// <summary>
        /// Writes an object (level 0) or field (level 1, with its type and value) node of info_replace.xml
        /// under <paramref name="parent"/>; returns the new node.
        /// </summary>
        public static XmlNode EditorSaveWriteNode(XmlDocument doc, XmlNode parent, int level, string hash, string value, string type, int index)
        {
            // Level 0 makes an object element and any other level makes a field element.
            XmlElement node = doc.CreateElement(level == 0 ? "object" : "field");
            node.SetAttribute("hash", hash);
            // An empty type or value is left out, so such a field is read by FieldValue as BinHex.
            if (type != "")
            {
                node.SetAttribute("type", type);
            }
            if (value != "")
            {
                node.InnerText = value;
            }
            parent.AppendChild(node);
            return node;
        }

        private void Backup(string fatFile)
        {
            string datFile = BigFile.DatPathFor(fatFile);
            // Only the .fat backup is tested and the .dat is copied first, so if the .dat copy
            // fails no .fat backup exists and the next call tries again.
            if (!File.Exists(fatFile + RtroBak))
            {
                File.Copy(datFile, datFile + RtroBak, true);
                File.Copy(fatFile, fatFile + RtroBak, true);
                Logging.Write("Backed up " + fatFile);
            }
        }

        /// <summary>The original of a game archive named relative to data_final\pc (the backup when there is one).</summary>
        private string OriginalArchive(string fromDatFile)
        {
            // Separators are converted and a leading one trimmed so Path.Combine keeps the name
            // under DataDir.
            string path = Path.Combine(DataDir, fromDatFile.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
            // The backup is preferred because the live archive may already hold packed changes.
            return File.Exists(path + RtroBak) ? path + RtroBak : path;
        }

        /// <summary>The bytes of the entry at <paramref name="path"/>, "/" or "\" alike and case-insensitive; null if none.</summary>
        private static byte[] ReadEntry(ZipArchive archive, string path)
        {
            // For example, "\Data\a.xml" becomes "Data/a.xml" and matches a zip entry
            // "data/A.xml".
            string wanted = path.Replace('\\', '/').TrimStart('/');
            ZipArchiveEntry entry = archive.Entries.FirstOrDefault(e => e.FullName.Replace('\\', '/').Equals(wanted, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                // Pack turns this null into a FileNotFoundException naming the package.
                return null;
            }
            using Stream stream = entry.Open();
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            return data.ToArray();
        }

        /// <summary>
        /// Each option's "{OptionID}" is replaced by its selected name; placeholders of unknown IDs
        /// stay as written.
        /// </summary>
        private static string ApplyOptions(string text, Package package)
        {
            foreach (PackageOption option in package.Options)
            {
                text = text.Replace("{" + option.OptionID + "}", option.SelectedName);
            }
            return text;
        }

        /// <summary>Sets the fields a Replace names in its binary object file (packed before or original).</summary>
        private void ApplyReplace(XElement replace, Dictionary<ulong, byte[]> main, string originalFat)
        {
            string target = replace.Attribute("RequiredFile").Value.Replace('/', '\\').ToLowerInvariant();
            ulong hash = Helpers.FileNameToHash(target);
            // A file already packed in this run is edited further; otherwise the original is read
            // from the backup archive.
            byte[] data = main.TryGetValue(hash, out byte[] packed) ? packed : GetFileFromDat(originalFat, target);

            BinaryObjectFile bof = new BinaryObjectFile();
            bof.Deserialize(new MemoryStream(data));
            foreach (XElement obj in replace.Descendants("object"))
            {
                // Object and field hashes are hex text, e.g. "0A" parses to 10.
                uint objHash = uint.Parse(obj.Attribute("hash").Value, NumberStyles.HexNumber);
                // Every object in the tree with that hash is changed, not just the first one.
                foreach (BinaryObject found in AllObjects(bof.Root).Where(o => o.NameHash == objHash))
                {
                    foreach (XElement field in obj.Elements("field"))
                    {
                        // The field's value under that hash is overwritten with the bytes
                        // FieldValue builds.
                        found.Fields[uint.Parse(field.Attribute("hash").Value, NumberStyles.HexNumber)] = FieldValue(field);
                    }
                }
            }
            MemoryStream output = new MemoryStream();
            bof.Serialize(output);
            // Storing the result in main lets later Replaces build on it and makes WriteArchive
            // write it.
            main[hash] = output.ToArray();
        }

        private static IEnumerable<BinaryObject> AllObjects(BinaryObject obj)
        {
            // Depth-first, with each object before its children.
            return new[] { obj }.Concat(obj.Children.SelectMany(AllObjects));
        }

        private static byte[] FieldValue(XElement field)
        {
            string value = field.Value.Trim();
            // A missing type counts as BinHex; any unknown type is also read as hex. Numbers use
            // the invariant culture, so "1.5" parses the same on every locale, and a String gains
            // a terminating zero byte.
            return (field.Attribute("type")?.Value ?? "BinHex") switch
            {
                "Float32" => BitConverter.GetBytes(float.Parse(value, CultureInfo.InvariantCulture)),
                "Int32" => BitConverter.GetBytes(int.Parse(value, CultureInfo.InvariantCulture)),
                "UInt32" => BitConverter.GetBytes(uint.Parse(value, CultureInfo.InvariantCulture)),
                "String" => Encoding.UTF8.GetBytes(value + "\0"),
                _ => Convert.FromHexString(value)
            };
        }

        /// <summary>Writes the original archive's entries with the packed ones put in (replaced or added).</summary>
        private static void WriteArchive(string originalFat, string fat, Dictionary<ulong, byte[]> packed)
        {
            // The original is always the backup pair, never fat itself, so the archive being
            // written is never read.
            BigFile original = BigFile.Read(originalFat);
            using FileStream originalDat = File.OpenRead(BigFile.DatPathFor(originalFat));
            // The query is lazy; the using declaration keeps originalDat open until BigFile.Write
            // has enumerated it.
            IEnumerable<KeyValuePair<ulong, byte[]>> files = original.Entries
                .Where(e => !packed.ContainsKey(e.NameHash))
                .Select(e => new KeyValuePair<ulong, byte[]>(e.NameHash, BigFile.ReadEntry(originalDat, e)))
                .Concat(packed);
            BigFile.Write(fat, BigFile.DatPathFor(fat), files);
        }

        private static string BinaryTarget(Package package)
        {
            // A leading "~" is dropped and the rest is taken relative to BaseDir.
            return Path.Combine(BaseDir, package.Path.TrimStart('~').Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Applies the byte patches of the packed binary packages, each file starting from its own backup;
        /// a file of a binary package that is not packed gets its backup back.
        /// </summary>
        private void PatchBinaries(List<Package> packages)
        {
            // Every package with patches is visited, not only the packed ones, so unselected ones
            // can be unpatched.
            foreach (Package package in Packages.Where(p => p.Patches.Count > 0))
            {
                string file = BinaryTarget(package);
                if (!packages.Contains(package))
                {
                    // A file is restored only when no packed package shares its target; otherwise
                    // it would lose that package's patch.
                    if (File.Exists(file + RtroBak) && !packages.Any(p => BinaryTarget(p) == file))
                    {
                        File.Copy(file + RtroBak, file, true);
                        Logging.Write("Unpatched " + file);
                    }
                    continue;
                }
                if (!File.Exists(file))
                {
                    Logging.Write("Pack: file of binary package " + package.Filename + " is missing: " + file);
                    continue;
                }
                // Made once, so the backup stays the unpatched file.
                if (!File.Exists(file + RtroBak))
                {
                    File.Copy(file, file + RtroBak);
                }
                // Each pack starts from the backup, so patches never stack over earlier runs.
                File.Copy(file + RtroBak, file, true);
                using FileStream stream = File.Open(file, FileMode.Open, FileAccess.Write);
                foreach (XElement patch in package.Patches)
                {
                    // Offsets are hex, e.g. "1A0" seeks to byte 416.
                    stream.Seek(long.Parse(patch.Attribute("Offset").Value, NumberStyles.HexNumber), SeekOrigin.Begin);
                    // Spaces are removed first, so "AB CD" gives the two bytes 0xAB and 0xCD.
                    byte[] bytes = Convert.FromHexString(patch.Value.Replace(" ", "").Trim());
                    stream.Write(bytes, 0, bytes.Length);
                }
                Logging.Write("Patched " + file);
            }
        }
    }
}
