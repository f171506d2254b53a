using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ModInstallerData.Tests
{
    [Collection("BaseDir")]
    public class PackagesTests
    {
        [Fact]
        public void LoadsPackagesOfTheModifiedFilesFolder()
        {
            using TestFolder folder = new TestFolder();
            folder.Package("a.a3", new XElement("Name", "Alpha\nsecond line"), new XElement("Category", "3"));
            SharedFunctions shared = new SharedFunctions("v", GameType.FC6);

            shared.ParseJson(false, new System.Collections.Generic.List<string>());

            Package package = Assert.Single(shared.Packages);
            Assert.Equal("Alpha", package.Name);
            Assert.Equal("3", package.Category);
        }
    }
}
