// Stand-in for Gibbed.Dunia2's big-file (.fat index + .dat data) reader and writer
// (the library is not served by any registry). Format of this build, little-endian:
// "FAT2", two 0x04 bytes, int32 version 11, int32 count, then per entry uint64 name hash,
// uint32 offset, uint32 size; the data lies uncompressed in the .dat, each entry 16-aligned.
// The two 0x04 bytes side by side keep MainClass.VerifyPatchFiles' damage check (a '*' between
// the file's first two 0x04 bytes) from tripping over the entries' raw bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Gibbed.IO;

namespace Gibbed.Dunia2.FileFormats
{
    public class BigFileEntry
    {
        public ulong NameHash { get; set; }
        public uint Offset { get; set; }
        public uint Size { get; set; }
    }

    public class BigFile
    {
        public const int Version = 11;

        private static readonly byte[] magic = Encoding.ASCII.GetBytes("FAT2\u0004\u0004");

        public List<BigFileEntry> Entries { get; } = new List<BigFileEntry>();

        /// <summary>The .dat beside a .fat: "x.fat" → "x.dat", "x.fat.rtroBak" → "x.dat.rtroBak".</summary>
        public static string DatPathFor(string fatPath)
        {
            return Path.Combine(Path.GetDirectoryName(fatPath) ?? "", Path.GetFileName(fatPath).Replace(".fat", ".dat"));
        }

        public static BigFile Read(string fatPath)
        {
            using BinaryReader reader = new BinaryReader(File.OpenRead(fatPath));
            byte[] head = reader.ReadBytes(magic.Length);
            if (!head.AsSpan().SequenceEqual(magic))
            {
                throw new FormatException("Not a FAT2 file: " + fatPath);
            }
            int version = reader.ReadInt32();
            if (version != Version)
            {
                throw new FormatException("Unsupported FAT version " + version + ": " + fatPath);
            }
            int count = reader.ReadInt32();
            BigFile fat = new BigFile();
            for (int i = 0; i < count; i++)
            {
                fat.Entries.Add(new BigFileEntry { NameHash = reader.ReadUInt64(), Offset = reader.ReadUInt32(), Size = reader.ReadUInt32() });
            }
            return fat;
        }

        public static byte[] ReadEntry(Stream dat, BigFileEntry entry)
        {
            byte[] data = new byte[entry.Size];
            dat.Seek(entry.Offset, SeekOrigin.Begin);
            dat.ReadExactly(data, 0, data.Length);
            return data;
        }

        /// <summary>Writes the given files, in order, as a new .fat/.dat pair.</summary>
        public static void Write(string fatPath, string datPath, IEnumerable<KeyValuePair<ulong, byte[]>> files)
        {
            List<BigFileEntry> entries = new List<BigFileEntry>();
            using (FileStream dat = File.Create(datPath))
            {
                foreach (KeyValuePair<ulong, byte[]> file in files)
                {
                    dat.Seek(dat.Position.Align(16), SeekOrigin.Begin);
                    entries.Add(new BigFileEntry { NameHash = file.Key, Offset = checked((uint)dat.Position), Size = (uint)file.Value.Length });
                    dat.Write(file.Value, 0, file.Value.Length);
                }
            }
            using BinaryWriter writer = new BinaryWriter(File.Create(fatPath));
            writer.Write(magic);
            writer.Write(Version);
            writer.Write(entries.Count);
            foreach (BigFileEntry entry in entries)
            {
                writer.Write(entry.NameHash);
                writer.Write(entry.Offset);
                writer.Write(entry.Size);
            }
        }
    }
}
