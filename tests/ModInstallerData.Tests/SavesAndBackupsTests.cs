/*
 * Tests, in a temporary folder, how SharedFunctions reads the saves archive and finds .rtroBak
 * backups. LoadSaves("") is expected to read ModInstallerSavesFC6.bin under BaseDir. It accepts
 * both the attribute form and the Item-element form of a save. ListAllBackups and
 * CheckMissingDependency are checked together: a backup whose original file is gone should raise
 * the matching restore flag.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace ModInstallerData.Tests
{
    [Collection("BaseDir")]
    public class SavesAndBackupsTests : IDisposable
    {
        private readonly TestFolder folder = new TestFolder();

        private readonly SharedFunctions shared = new SharedFunctions("v", GameType.FC6);

        public void Dispose() => folder.Dispose();

        [Fact]
        public void NoSavesArchiveIsNull()
        {
            // No archive has been written, so the expected result is null rather than an empty
            // dictionary.
            Assert.Null(shared.LoadSaves(""));
        }

        [Fact]
        public void LoadsSavesInTheOldAndTheNewForm()
        {
            string bin = folder.PathOf("ModInstallerSavesFC6.bin");
            // The old form keeps files and times in numbered attributes; the new form uses Name
            // and Index with Item children, and saves are keyed by Index (42).
            TestFolder.Zip(bin,
                ("saves.xml", "<ModInstallerSaves>" +
                              "<Save name=\"Old\" file1=\"o1\" file2=\"o2\" changeTime1=\"11\" changeTime2=\"12\" />" +
                              "<Save Name=\"New\" Index=\"42\"><Item Name=\"1.save\" Time=\"21\" ID=\"n1\" /></Save>" +
                              "</ModInstallerSaves>"),
                ("o1", new string('x', 1500)), ("o2", "y"), ("n1", new string('z', 3000)));

            var saves = shared.LoadSaves("");

            // Joining all fields into one string lets a single Equal compare names, times, sizes
            // and IDs together.
            static string Show(SavesEntry s) => string.Join(";", s.Name, string.Join(",", s.Files), string.Join(",", s.Times), string.Join(",", s.Sizes), string.Join(",", s.IDs));
            Assert.Equal("New;1.save;21;3;n1", Show(saves![42]));
            // The old save gets the names 1.save and 2.save. Entries of 1500 and 1 characters are
            // expected to give sizes 2 and 1, while 3000 characters gives 3.
            Assert.Equal("Old;1.save,2.save;11,12;2,1;o1,o2", Show(saves.Values.Single(s => s.Name == "Old")));
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void BackupsAndTheRestoresTheyNeed(bool originalsGone, bool needRestore)
        {
            string data = folder.PathOf("game", "data_final", "pc");
            string saves = folder.PathOf("profile", "5266");
            Directory.CreateDirectory(data);
            Directory.CreateDirectory(saves);
            shared.FatPath = Path.Combine(data, "patch.fat");
            // There is one backup each for the game's patch.fat, a save in profile/5266 and
            // profile.dat; the originals exist only when originalsGone is false.
            foreach (string original in new[] { shared.FatPath, Path.Combine(saves, "1.save"), folder.PathOf("profile", "profile.dat") })
            {
                File.WriteAllText(original + ".rtroBak", "backup");
                if (!originalsGone)
                {
                    File.WriteAllText(original, "original");
                }
            }

            var backups = shared.ListAllBackups(folder.PathOf("profile"));
            shared.CheckMissingDependency();

            // Backups are expected in Mod, Profile, Save order, each recording the path it
            // restores to.
            Assert.Equal(new[] { BackupKind.Mod, BackupKind.Profile, BackupKind.Save }, backups.Select(b => b.Kind));
            Assert.Equal(shared.FatPath, backups[0].Original);
            // NeedExeRestore stays false in both cases because no executable backup was created.
            Assert.Equal((needRestore, needRestore, needRestore, false),
                (shared.NeedModRestore, shared.NeedProfileRestore, shared.NeedSaveRestore, shared.NeedExeRestore));
        }
    }
}
