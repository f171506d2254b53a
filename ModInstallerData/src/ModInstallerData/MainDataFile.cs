/*
 * Opens ModInstaller.bin in the base directory as a zip and parses one named entry as XML. It
 * returns null when that entry is not in the zip.
 */
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace ModInstallerData
{
    /// <summary>
    /// Reads XML entries of ModInstaller.bin, the zip beside the program.
    /// </summary>
    internal static class MainDataFile
    {
        public static string FilePath => Path.Combine(SharedFunctions.BaseDir, "ModInstaller.bin");

        /// <summary>
        /// The zip is opened on each call and closed on return, while the parsed document stays
        /// usable. If the zip itself is missing, ZipFile.OpenRead throws.
        /// </summary>
        public static XDocument Load(string entryName)
        {
            using ZipArchive archive = ZipFile.OpenRead(FilePath);
            ZipArchiveEntry entry = archive.GetEntry(entryName);
            if (entry == null)
            {
                return null;
            }
            using Stream stream = entry.Open();
            return XDocument.Load(stream);
        }
    }
}
