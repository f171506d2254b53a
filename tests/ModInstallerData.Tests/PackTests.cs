/*
 * Runs SharedFunctions.Pack end to end on a fake game folder. The constructor uses BigFile to
 * write three archives: patch.fat (a plain file plus a sight .fcb whose zoom field holds 1.5),
 * patch_hd.fat and worlds/installpkg.fat. Each test zips packages into ModifiedFilesFC6, loads
 * them with Include set, packs, and reads archives back by name with GetFileFromDat. The asserted
 * return codes are 100 for a finished pack, 0 when cancelled, 2 or 3 for a missing .fat or .dat,
 * and 5 when two packages set one field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Gibbed.Dunia2.FileFormats;
using Xunit;

namespace ModInstallerData.Tests
{
    [Collection("BaseDir")]
    public class PackTests : IDisposable
    {
        private const string Sight = "entityarchetypeslibrary\\9015276555641610.ark.fcb";

        private readonly TestFolder folder = new TestFolder();

        private readonly SharedFunctions shared = new SharedFunctions("v1", GameType.FC6);

        private readonly string fat;

        public PackTests()
        {
            // The tests look for patch.fat and patch_hd.fat under shared.DataDir, so DataDir is
            // expected to be this folder once FatPath is set below.
            string data = folder.PathOf("game", "data_final", "pc");
            Directory.CreateDirectory(Path.Combine(data, "worlds"));
            fat = Path.Combine(data, "patch.fat");
            Archive(fat, ("old\\kept.txt", Bytes("kept")), (Sight, SightFile(1.5f)));
            Archive(Path.Combine(data, "patch_hd.fat"), ("hd\\old.txt", Bytes("hd")));
            Archive(Path.Combine(data, "worlds", "installpkg.fat"), ("rpg\\scope.txt", Bytes("from dat")));
            shared.FatPath = fat;
        }

        public void Dispose()
        {
            // cancelPacking is static, so a test that sets it must not leave it set for the next
            // test.
            SharedFunctions.cancelPacking = false;
            folder.Dispose();
        }

        private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        private static void Archive(string fatPath, params (string name, byte[] data)[] files)
        {
            // Names are stored only as hashes from Helpers.FileNameToHash, so reading an entry
            // back by name depends on the same hashing.
            BigFile.Write(fatPath, BigFile.DatPathFor(fatPath), files.Select(f => new KeyValuePair<ulong, byte[]>(Helpers.FileNameToHash(f.name), f.data)));
        }

        private static byte[] SightFile(float zoom)
        {
            // Replace writes the same object and field hashes, so an info_replace.xml it produces
            // targets this field.
            BinaryObject scope = new BinaryObject { NameHash = 0x3890F0D8 };
            scope.Fields[0x2C114A0D] = BitConverter.GetBytes(zoom);
            BinaryObjectFile bof = new BinaryObjectFile { Root = new BinaryObject { NameHash = 1, Children = { scope } } };
            MemoryStream stream = new MemoryStream();
            bof.Serialize(stream);
            return stream.ToArray();
        }

        /// <summary>info_replace.xml as the sight editor writes it.</summary>
        private static string Replace(float zoom)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode replaces = doc.AppendChild(doc.CreateElement("InfoReplace"))!.AppendChild(doc.CreateElement("Replaces"))!;
            XmlElement replace = doc.CreateElement("Replace");
            replace.SetAttribute("RequiredFile", Sight);
            replaces.AppendChild(replace);
            // Called first with 0 and an empty value and type for the object, then with 1 and a
            // Float32 value nested under the returned node. The invariant culture keeps 2.25 from
            // becoming 2,25.
            XmlNode obj = SharedFunctions.EditorSaveWriteNode(doc, replace, 0, "3890F0D8", "", "", 0);
            SharedFunctions.EditorSaveWriteNode(doc, obj, 1, "2C114A0D", zoom.ToString(System.Globalization.CultureInfo.InvariantCulture), "Float32", 0);
            return doc.OuterXml;
        }

        private void Package(string file, object info, params (string, string)[] entries)
        {
            // info.xml is appended after the listed entries, and the package is added to
            // shared.Packages in call order, which the credits check relies on.
            TestFolder.Zip(folder.PathOf("ModifiedFilesFC6", file), entries.Append(("info.xml", info.ToString()!)).ToArray());
            shared.Packages.Add(Package0(file));
        }

        private Package Package0(string file)
        {
            Package package = ModInstallerData.Package.Load(folder.PathOf("ModifiedFilesFC6", file), "ModifiedFilesFC6", GameType.FC6);
            package.Include = true;
            return package;
        }

        /// <summary>
        /// XElement skips null content, so FromDatFile and UseHD are left out entirely when not
        /// asked for.
        /// </summary>
        private static XElement Pair(string source, string target, string fromDat = null, bool hd = false) =>
            new XElement("Pair", new XElement("Source", source), new XElement("Target", target),
                fromDat == null ? null : new XElement("FromDatFile", fromDat), hd ? new XElement("UseHD", "true") : null);

        private string Text(string fatPath, string name) => Encoding.UTF8.GetString(shared.GetFileFromDat(fatPath, name));

        [Fact]
        public void PacksTwoPackagesFromZipGameArchiveAndHd()
        {
            Package("a.a3", new XElement("PackageInfo", new XElement("Name", "A"),
                new XElement("Options", new XElement("Option", new XAttribute("ID", "color"), new XElement("Value", "red"), new XElement("Value", "blue"))),
                new XElement("Pairs", Pair("files/{color}.txt", "mods\\color.txt"),
                    new XElement("Pair", new XElement("Source", "files/red.txt"), new XElement("Target", "mods\\red.txt"), new XElement("Option", new XAttribute("ID", "color"), new XAttribute("Value", "0"))))),
                ("files/red.txt", "RED"), ("files/blue.txt", "BLUE"));
            // B takes rpg\scope.txt from worlds/installpkg.fat rather than from its zip, and sends
            // hd.txt to patch_hd.fat through UseHD.
            Package("b.a3", new XElement("PackageInfo", new XElement("Name", "B"),
                new XElement("Pairs", Pair("rpg\\scope.txt", "mods\\scope.txt", "\\worlds\\installpkg.fat"), Pair("hd.txt", "hd\\new.txt", hd: true))),
                ("hd.txt", "HD"));
            // Index 1 picks blue from the option's values [red, blue]. So {color} makes
            // mods\color.txt come from files/blue.txt, and the pair tied to option value 0 is
            // dropped, which the Throws on mods\red.txt checks.
            shared.Packages[0].Options[0].OptionSelected = 1;

            Assert.Equal(100, shared.Pack(false, true, ""));

            Assert.Equal("BLUE", Text(fat, "mods\\color.txt"));
            Assert.Equal("from dat", Text(fat, "mods\\scope.txt"));
            Assert.Throws<FileNotFoundException>(() => shared.GetFileFromDat(fat, "mods\\red.txt"));
            Assert.Equal("kept", Text(fat, "old\\kept.txt"));
            // Pack is expected to add a credits file listing each included package as Name (file),
            // in package order.
            Assert.Contains("A (a.a3)\nB (b.a3)", Text(fat, "modinstaller\\credits.txt"));
            string hd = Path.Combine(shared.DataDir, "patch_hd.fat");
            Assert.Equal("HD", Text(hd, "hd\\new.txt"));
            Assert.Equal("hd", Text(hd, "hd\\old.txt"));
            // The .rtroBak backup holds the archive as it was before packing, so it must lack the
            // new mod file.
            Assert.Throws<FileNotFoundException>(() => shared.GetFileFromDat(fat + ".rtroBak", "mods\\color.txt"));
        }

        [Fact]
        public void SightsPackageChangesAFloatField()
        {
            // This info.xml uses Info/Description instead of PackageInfo/Name, and Description is
            // still expected to become the package Name.
            Package("Z My Sights.a3", new XElement("Info", new XElement("Description", "My Sights"), new XElement("Category", "19"),
                new XElement("Pairs", Pair(Sight, Sight, "patch.fat"))), ("info_replace.xml", Replace(2.25f)));
            Assert.Equal("My Sights", shared.Packages[0].Name);

            // The pair pulls the sight file from patch.fat, and info_replace.xml must turn its 1.5
            // zoom into 2.25.
            Assert.Equal(100, shared.Pack(false, false, ""));

            BinaryObjectFile bof = new BinaryObjectFile();
            bof.Deserialize(new MemoryStream(shared.GetFileFromDat(fat, Sight)));
            Assert.Equal(2.25f, BitConverter.ToSingle(bof.Root.Children[0].Fields[0x2C114A0D]));
        }

        [Fact]
        public void SightValueReadsBackAsTheEditorReadsIt()
        {
            BinaryObjectFile bof = new BinaryObjectFile();
            bof.Deserialize(new MemoryStream(shared.GetFileFromDat(fat, Sight)));
            MemoryStream xml = new MemoryStream();
            Gibbed.Dunia2.ConvertBinaryObject.Exporting.Export(xml, bof);
            xml.Position = 0;

            // For 1.5f the field's hex is 0000C03F, the float's little-endian bytes. The two
            // helpers must turn that back into 1.5, and a lone "0" into 0.
            string hex = XDocument.Load(xml).Root!.Descendants().First(e => e.Attribute("hash")!.Value == "2C114A0D").Value;

            Assert.Equal(1.5f, Helpers.FloatFromHexString(Helpers.ReverseHexString(hex)));
            Assert.Equal(0f, Helpers.FloatFromHexString(Helpers.ReverseHexString("0")));
        }

        [Fact]
        public void TwoPackagesSettingOneFieldReturn5()
        {
            Package("a.a3", new XElement("PackageInfo", new XElement("Name", "A")), ("info_replace.xml", Replace(2f)));
            Package("b.a3", new XElement("PackageInfo", new XElement("Name", "B")), ("info_replace.xml", Replace(3f)));

            // Both packages change the same field of the same file, so Pack returns 5 and lists
            // both names in package order.
            Assert.Equal(5, shared.Pack(false, false, ""));
            Assert.Equal(new[] { "A", "B" }, shared.ConfigIDCheckerDuplicated);
        }

        [Theory]
        [InlineData("patch.fat", 2)]
        [InlineData("patch.dat", 3)]
        public void MissingGameArchive(string missing, int result)
        {
            File.Delete(Path.Combine(shared.DataDir, missing));

            // Deleting patch.fat is expected to give 2, and deleting patch.dat to give 3.
            Assert.Equal(result, shared.Pack(false, false, ""));
        }

        [Fact]
        public void CancelKeepsTheEarlierPackAndRestoreBringsTheOriginalBack()
        {
            byte[] original = File.ReadAllBytes(fat);
            Package("a.a3", new XElement("PackageInfo", new XElement("Name", "A"), new XElement("Pairs", Pair("x.txt", "mods\\x.txt"))), ("x.txt", "X"));
            Assert.Equal(100, shared.Pack(false, false, ""));
            Assert.NotEqual(original, File.ReadAllBytes(fat));

            SharedFunctions.cancelPacking = true;
            // With cancelPacking already set, Pack returns 0 and the archive still holds the first
            // pack's mods\x.txt.
            Assert.Equal(0, shared.Pack(false, false, ""));
            Assert.Equal("X", Text(fat, "mods\\x.txt"));

            SharedFunctions.cancelPacking = false;
            Assert.Equal(100, shared.Pack(false, false, ""));
            // After two packs, the restore must still give back the pre-mod .fat byte for byte and
            // remove the backup. So the backup made before the first pack is not replaced by later
            // packs.
            shared.RestoreOnlyRtroBakBackup(false, fat + ".rtroBak", BigFile.DatPathFor(fat), fat);
            Assert.Equal(original, File.ReadAllBytes(fat));
            Assert.False(File.Exists(fat + ".rtroBak"));
        }

        [Fact]
        public void BinaryPatchIsAppliedAndRestored()
        {
            // ~game.bin is expected to resolve to this file. Offset 2 overwrites the third and
            // fourth bytes, so 1,2,3,4,5 becomes 1,2,AA,BB,5.
            File.WriteAllBytes(folder.PathOf("game.bin"), new byte[] { 1, 2, 3, 4, 5 });
            TestFolder.Zip(folder.PathOf("ModifiedFilesFC6", "bin.a3"),
                ("info_binary.xml", "<PackageInfoBinary><Name>Bin</Name><Path>~game.bin</Path><Patch Offset=\"2\">AABB</Patch></PackageInfoBinary>"));
            shared.Packages.Add(Package0("bin.a3"));

            Assert.Equal(100, shared.Pack(false, false, ""));
            Assert.Equal(new byte[] { 1, 2, 0xAA, 0xBB, 5 }, File.ReadAllBytes(folder.PathOf("game.bin")));
            // Argument 0 is expected to give true after packing. Argument 1 gives true and brings
            // back 1,2,3,4,5, after which 0 gives false.
            Assert.True(shared.RestoreBinaryBackup(0));

            Assert.True(shared.RestoreBinaryBackup(1));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(folder.PathOf("game.bin")));
            Assert.False(shared.RestoreBinaryBackup(0));
        }
    }
}
