/*
 * Exercises how SharedFunctions loads packages and checks which ones are selected, using a
 * temporary folder. Each test writes zip packages whose info.xml is built from XElements, then
 * calls ParseJson to fill shared.Packages. It then either asserts the parsed fields, or calls
 * VerifySelectedPackages or VerifyPackages and checks State, EnablePack or ID. The folder field is
 * declared before shared, so its constructor sets SharedFunctions.BaseDir before any call. The
 * "BaseDir" collection stops xUnit from running these tests in parallel with other tests that set
 * that static.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ModInstallerData.Tests
{
    [Collection("BaseDir")]
    public class PackagesTests : System.IDisposable
    {
        private readonly TestFolder folder = new TestFolder();

        private readonly SharedFunctions shared = new SharedFunctions("v", GameType.FC6);

        public void Dispose() => folder.Dispose();

        /// <summary>
        /// Each value becomes one Value element in order, so Option("color", "Red", "Blue") puts
        /// "Blue" at index 1, which is what OptionNames[1] is checked against.
        /// </summary>
        private static XElement Option(string id, params string[] values) =>
            new XElement("Options", new XElement("Option", new XAttribute("ID", id), new XAttribute("Name", id + " name"), values.Select(v => new XElement("Value", v))));

        /// <summary>
        /// Passing a null option leaves out the Option attribute entirely, because XElement skips
        /// null content.
        /// </summary>
        private static XElement Dependency(string action, string option, params string[] packages) =>
            new XElement("Dependencies", new XElement("Dependency", new XAttribute("Action", action), option == null ? null : new XAttribute("Option", option),
                packages.Select(p => new XElement("Package", p))));

        /// <summary>
        /// Single throws when the filename is absent or appears twice, so each lookup also asserts
        /// exactly one package with that name.
        /// </summary>
        private Package Load(string file) => shared.Packages.Single(p => p.Filename == file);

        [Fact]
        public void LoadsNamesCategoriesOptionsAndIgnoresBrokenArchives()
        {
            // Only the first line of a multi-line Name is expected to survive ("Alpha"); b.a3 uses
            // Info.xml with a Description and no Name, c.bf has no name or category, d.a3 has no
            // info file, e.a5 is not a zip, and notes.txt should not be listed at all.
            folder.Package("a.a3", new XElement("Name", "Alpha\nmore"), new XElement("Category", "3"), Option("color", "Red", "Blue"));
            TestFolder.Zip(folder.PathOf("ModifiedFilesFC6", "b.a3"), ("Info.xml", "<Info><Description>My Sights\nall of them</Description><Category>19</Category></Info>"));
            folder.Package("c.bf", new XElement("DefaultInclude", "true"));
            TestFolder.Zip(folder.PathOf("ModifiedFilesFC6", "d.a3"), ("readme.txt", "no info"));
            File.WriteAllText(folder.PathOf("ModifiedFilesFC6", "e.a5"), "not a zip");
            File.WriteAllText(folder.PathOf("ModifiedFilesFC6", "notes.txt"), "not a package");

            shared.ParseJson(false, new List<string>());

            Assert.Equal(new[] { "a.a3", "b.a3", "c.bf", "d.a3", "e.a5" }, shared.Packages.Select(p => p.Filename));
            Assert.Equal(new[] { "Alpha", "My Sights", Package.NoName }, shared.Packages.Take(3).Select(p => p.Name));
            Assert.Equal(new[] { "3", "19", "0" }, shared.Packages.Take(3).Select(p => p.Category));
            // The archive with no info file and the non-zip file are still listed, but marked
            // Ignore.
            Assert.Equal(new[] { false, false, false, true, true }, shared.Packages.Select(p => p.Ignore));
            Assert.True(Load("c.bf").Include);
            PackageOption option = Assert.Single(Load("a.a3").Options);
            Assert.Equal(("color", "color name", "Blue"), (option.OptionID, option.OptionName, option.OptionNames[1]));
        }

        [Fact]
        public void PackageWithOnlyAnOwnCategoryHasNoConfigCategory()
        {
            folder.Package("a.a3", new XElement("Name", "A"), new XElement("OwnCategory", "My mods"));

            shared.ParseJson(false, new List<string>());

            // Unlike c.bf, which has no category and gets "0", a package with only OwnCategory is
            // expected to keep Category null.
            Assert.Equal(("My mods", null), (Load("a.a3").OwnCategory, Load("a.a3").Category));
        }

        /// <summary>
        /// State 2 marks a broken rule and 1 a satisfied one: Required needs every listed package,
        /// Selective needs at least one, and Conflict needs none of them selected.
        /// </summary>
        [Theory]
        [InlineData("Required", new[] { "b.a3" }, 2)]
        [InlineData("Required", new[] { "b.a3", "c.a3" }, 1)]
        [InlineData("Selective", new string[0], 2)]
        [InlineData("Selective", new[] { "c.a3" }, 1)]
        [InlineData("Conflict", new[] { "b.a3" }, 2)]
        [InlineData("Conflict", new string[0], 1)]
        public void DependencyRules(string action, string[] others, int state)
        {
            folder.Package("a.a3", new XElement("Name", "A"), Dependency(action, null, "b.a3", "c.a3"));
            folder.Package("b.a3", new XElement("Name", "B"));
            folder.Package("c.a3", new XElement("Name", "C"));
            // a.a3 is always selected; b.a3 and c.a3 are selected only when listed in others.
            shared.IncludeFile = new[] { "a.a3", "b.a3", "c.a3" }.ToDictionary(f => f, f => f == "a.a3" || others.Contains(f));
            shared.ParseJson(false, new List<string>());

            shared.VerifySelectedPackages();

            Assert.Equal(state, Load("a.a3").State);
            Assert.Equal(state == 1, shared.EnablePack);
        }

        [Theory]
        [InlineData(true, 2)]
        [InlineData(false, 1)]
        public void OnlyOneGroupTakesOnePackage(bool bothIncluded, int state)
        {
            // a.a3 is in groups scopes and hud, and b.a3 only in scopes, so both clash only when
            // b.a3 is included too; an unselected b.a3 is expected at state 0.
            folder.Package("a.a3", new XElement("Name", "A"), new XElement("OnlyOne", "scopes, hud"), new XElement("DefaultInclude", "true"));
            folder.Package("b.a3", new XElement("Name", "B"), new XElement("OnlyOne", "scopes"), new XElement("DefaultInclude", bothIncluded.ToString()));
            shared.ParseJson(false, new List<string>());

            shared.VerifySelectedPackages();

            Assert.Equal(state, Load("a.a3").State);
            Assert.Equal(bothIncluded ? 2 : 0, Load("b.a3").State);
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 2)]
        public void DependencyBoundToAnOptionAppliesWhileItIsSelected(int selected, int state)
        {
            // "mode=1" ties the Required rule to option index 1 ("On"), so with index 0 selected,
            // the missing b.a3 is not an error.
            folder.Package("a.a3", new XElement("Name", "A"), new XElement("DefaultInclude", "true"), Option("mode", "Off", "On"), Dependency("Required", "mode=1", "b.a3"));
            folder.Package("b.a3", new XElement("Name", "B"));
            shared.IncludeFileOption["a.a3"] = new Dictionary<string, int> { ["mode"] = selected };
            shared.ParseJson(false, new List<string>());

            shared.VerifySelectedPackages();

            Assert.Equal(state, Load("a.a3").State);
        }

        [Theory]
        [InlineData(false, false, 1)]
        [InlineData(true, true, 0)]
        public void UserChoicesAppliedUnlessDisabled(bool disable, bool include, int option)
        {
            folder.Package("a.a3", new XElement("Name", "A"), new XElement("DefaultInclude", "true"), Option("color", "Red", "Blue"));
            // The saved choices contradict the defaults (DefaultInclude true, option index 0), so
            // the asserts show which side won.
            shared.IncludeFile["a.a3"] = false;
            shared.IncludeFileOption["a.a3"] = new Dictionary<string, int> { ["color"] = 1 };

            // With disable true, the saved IncludeFile and IncludeFileOption entries are expected
            // to be ignored in favour of the defaults.
            shared.ParseJson(disable, new List<string>());

            Assert.Equal(include, Load("a.a3").Include);
            Assert.Equal(option, Load("a.a3").Options[0].OptionSelected);
        }

        [Fact]
        public void IdsAreListIndexesAfterFiltering()
        {
            // a.a3 ends up with Ignore set and c.a3 fails MatchCurrentGame for FC6, so both are
            // dropped before VerifyPackages runs.
            File.WriteAllText(folder.PathOf("ModifiedFilesFC6", "a.a3"), "broken");
            folder.Package("b.a3", new XElement("Name", "B"));
            folder.Package("c.a3", new XElement("Name", "C"), new XElement("Game", "FC5"));
            folder.Package("d.a3", new XElement("Name", "D"), new XElement("Game", "FC6"));
            shared.ParseJson(false, new List<string>());

            // as LoadPackages keeps them
            shared.Packages = shared.Packages.Where(p => !p.Ignore && p.MatchCurrentGame(true)).ToList();
            shared.VerifyPackages();

            // IDs are renumbered from the filtered list: b.a3 becomes 0 and d.a3 becomes 1, not
            // their positions among the four files.
            Assert.Equal(new[] { ("b.a3", 0), ("d.a3", 1) }, shared.Packages.Select(p => (p.Filename, p.ID)));
        }
    }
}
