using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using ModInstallerData;

namespace ModInstallerData.Tests
{
    /// <summary>A temporary program folder; SharedFunctions.BaseDir points at it while a test runs.</summary>
    public sealed class TestFolder : IDisposable
    {
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "mi-test-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public TestFolder()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "ModifiedFilesFC6"));
            SharedFunctions.BaseDir = Dir;
        }

        public string PathOf(params string[] parts) => Path.Combine(Dir, Path.Combine(parts));

        /// <summary>A zip at <paramref name="path"/> with the given (name, text) entries.</summary>
        public static void Zip(string path, params (string name, string text)[] entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            using ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach ((string name, string text) in entries)
            {
                using StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open());
                writer.Write(text);
            }
        }

        /// <summary>A package in ModifiedFilesFC6 whose info.xml holds the given elements.</summary>
        public void Package(string file, params object[] info)
        {
            Zip(PathOf("ModifiedFilesFC6", file), ("info.xml", new XDocument(new XElement("PackageInfo", info)).ToString()));
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
