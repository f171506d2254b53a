using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ModInstallerData
{
    /// <summary>A package file (.a3, .a1, .a2, .a4, .a5, .bf): a zip archive.</summary>
    public class PackageArchive : IDisposable
    {
        private readonly ZipArchive zip;

        private PackageArchive(ZipArchive zip)
        {
            this.zip = zip;
        }

        public static PackageArchive LoadArchive(string path)
        {
            return new PackageArchive(ZipFile.OpenRead(path));
        }

        public IEnumerable<PackageArchiveEntry> Entries => zip.Entries.Select(e => new PackageArchiveEntry(e));

        /// <summary>The entry at <paramref name="path"/>, "/" or "\" alike and case-insensitive; null if none.</summary>
        public PackageArchiveEntry GetEntry(string path)
        {
            string wanted = path.Replace('\\', '/').TrimStart('/');
            ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => e.FullName.Replace('\\', '/').Equals(wanted, StringComparison.OrdinalIgnoreCase));
            return entry == null ? null : new PackageArchiveEntry(entry);
        }

        public void Dispose()
        {
            zip.Dispose();
        }
    }

    public class PackageArchiveEntry
    {
        private readonly ZipArchiveEntry entry;

        public PackageArchiveEntry(ZipArchiveEntry entry)
        {
            this.entry = entry;
        }

        public string Name => entry.Name;

        public Stream Open()
        {
            return entry.Open();
        }

        public byte[] ReadAll()
        {
            using Stream stream = entry.Open();
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            return data.ToArray();
        }

        public void ExtractToFile(string destination, bool overwrite)
        {
            entry.ExtractToFile(destination, overwrite);
        }
    }
}
