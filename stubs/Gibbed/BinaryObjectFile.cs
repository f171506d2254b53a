// Stand-in for Gibbed.Dunia2's binary object file (.fcb) (the library is not served by any
// registry). Format of this build, little-endian: "nbCF", uint32 version, then the root object;
// an object is uint32 name hash, int32 field count, per field uint32 hash + int32 length + bytes,
// int32 child count, then the children.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Gibbed.Dunia2.FileFormats
{
    public class BinaryObject
    {
        public uint NameHash { get; set; }
        public Dictionary<uint, byte[]> Fields { get; } = new Dictionary<uint, byte[]>();
        public List<BinaryObject> Children { get; } = new List<BinaryObject>();
    }

    public class BinaryObjectFile
    {
        private static readonly byte[] magic = Encoding.ASCII.GetBytes("nbCF");

        public uint Version { get; set; } = 3;

        public BinaryObject Root { get; set; } = new BinaryObject();

        public void Deserialize(Stream input)
        {
            BinaryReader reader = new BinaryReader(input);
            if (!reader.ReadBytes(4).AsSpan().SequenceEqual(magic))
            {
                throw new FormatException("Not a binary object file.");
            }
            Version = reader.ReadUInt32();
            Root = ReadObject(reader);
        }

        public void Serialize(Stream output)
        {
            BinaryWriter writer = new BinaryWriter(output);
            writer.Write(magic);
            writer.Write(Version);
            WriteObject(writer, Root);
            writer.Flush();
        }

        /// <summary>
        /// Counts and lengths are plain int32s here, and every child is stored in full. The real
        /// reader also decodes packed counts and references back to objects it has already read.
        /// </summary>
        private static BinaryObject ReadObject(BinaryReader reader)
        {
            BinaryObject obj = new BinaryObject { NameHash = reader.ReadUInt32() };
            int fields = reader.ReadInt32();
            for (int i = 0; i < fields; i++)
            {
                uint hash = reader.ReadUInt32();
                obj.Fields[hash] = reader.ReadBytes(reader.ReadInt32());
            }
            int children = reader.ReadInt32();
            for (int i = 0; i < children; i++)
            {
                obj.Children.Add(ReadObject(reader));
            }
            return obj;
        }

        private static void WriteObject(BinaryWriter writer, BinaryObject obj)
        {
            writer.Write(obj.NameHash);
            writer.Write(obj.Fields.Count);
            foreach (KeyValuePair<uint, byte[]> field in obj.Fields)
            {
                writer.Write(field.Key);
                writer.Write(field.Value.Length);
                writer.Write(field.Value);
            }
            writer.Write(obj.Children.Count);
            foreach (BinaryObject child in obj.Children)
            {
                WriteObject(writer, child);
            }
        }
    }
}
