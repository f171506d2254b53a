/*
 * Checks the language loader, the config reader and the log writer against a ModInstaller.bin
 * built in a TestFolder. The constructor zips the repository's FC6ModInstaller/ModInstaller folder
 * and adds a languages/de.xml that holds only string 39552. Dispose restores the UI culture
 * captured when the instance was made, then deletes the folder. The class is in the BaseDir
 * collection, so xUnit does not run it alongside other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace ModInstallerData.Tests
{
    [Collection("BaseDir")]
    public class LanguagesTests : IDisposable
    {
        private readonly TestFolder folder = new TestFolder();

        private readonly CultureInfo culture = CultureInfo.CurrentUICulture;

        public LanguagesTests()
        {
            // ModInstaller.bin as the app's build makes it, plus a second language
            string dir = AppContext.BaseDirectory;
            // Walks up from the test binaries until a folder holds FC6ModInstaller.sln. If none
            // does, GetDirectoryName eventually gives null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "FC6ModInstaller.sln")))
            {
                dir = Path.GetDirectoryName(dir)!;
            }
            string bin = folder.PathOf("ModInstaller.bin");
            ZipFile.CreateFromDirectory(Path.Combine(dir, "FC6ModInstaller", "ModInstaller"), bin);
            using ZipArchive zip = ZipFile.Open(bin, ZipArchiveMode.Update);
            using StreamWriter writer = new StreamWriter(zip.CreateEntry("languages/de.xml").Open());
            writer.Write("<Language Code=\"de\" Name=\"Deutsch\"><String ID=\"39552\">JA</String></Language>");
        }

        public void Dispose()
        {
            // Restored because the theory below changes CurrentUICulture, and later tests on the
            // same thread would otherwise see it.
            CultureInfo.CurrentUICulture = culture;
            folder.Dispose();
        }

        [Fact]
        public void PlaceholdersAreReplacedInBothForms()
        {
            string lang = "en";
            Languages.LoadLanguage(ref lang);

            Assert.Equal("Delete the save Before the bridge?", Languages.GetString(70558, new LangRepl { { "savegame", "Before the bridge" } }));
            Assert.Equal("Missing game archive: worlds\\a.fat",
                Languages.GetLanguageStringReplaced(44461, new List<LangRepl> { new("missingPak", "worlds\\a.fat") }));
        }

        [Fact]
        public void UnknownIdDoesNotThrow()
        {
            string lang = "en";
            Languages.LoadLanguage(ref lang);

            Assert.Equal("#12", Languages.GetString(12));
        }

        [Theory]
        [InlineData("de-DE", "de", "JA")]
        [InlineData("fr-FR", "en", "YES")]
        public void EmptyLanguageTakesTheSystemOneWhenThereIsAFile(string system, string picked, string yes)
        {
            // With de-DE the added de.xml exists, so de is picked and 39552 reads JA. With fr-FR
            // there is no file, so en is picked. In both cases 49607, which de.xml lacks, is
            // expected to read NO.
            CultureInfo.CurrentUICulture = new CultureInfo(system);
            string lang = "";

            Languages.LoadLanguage(ref lang);

            Assert.Equal(picked, lang);
            Assert.Equal(yes, Languages.GetString(39552));
            Assert.Equal("NO", Languages.GetString(49607));
            Assert.Equal(new Dictionary<string, string> { ["en"] = "English", ["de"] = "Deutsch" }, Languages.GetAllLanguages());
        }

        [Fact]
        public void ConfigSectionIsRead()
        {
            Assert.Contains(Config.GetConfig("Categories").Elements("category"), c => c.Attribute("id")!.Value == "19");
            Assert.NotEmpty(Config.GetConfig("LoadingTexts").Element("FC6")!.Elements("LoadingText"));
        }

        [Fact]
        public void LogLineIsWritten()
        {
            Logging.Write("a line for the test", false);

            Assert.NotEqual("", Logging.logName);
            Assert.Contains("a line for the test", File.ReadAllText(Logging.logName));
        }
    }
}
