// Stand-in for the Gibbed.IO stream helpers (the library is not served by any registry).
// Written from the calls of this program: little-endian values and zero-terminated strings.
using System;
using System.IO;
using System.Text;

namespace Gibbed.IO
{
    public static class StreamHelpers
    {
        /// <summary>Writes a little-endian Int32; returns the bytes written.</summary>
        public static int WriteValueS32(this Stream stream, int value)
        {
            stream.Write(BitConverter.GetBytes(value), 0, 4);
            return 4;
        }

        /// <summary>Writes one byte, 1 or 0; returns the bytes written.</summary>
        public static int WriteValueBoolean(this Stream stream, bool value)
        {
            stream.WriteByte(value ? (byte)1 : (byte)0);
            return 1;
        }

        /// <summary>Writes the text and a terminating zero byte; returns the bytes written.</summary>
        public static int WriteStringZ(this Stream stream, string value, Encoding encoding)
        {
            byte[] data = encoding.GetBytes(value ?? "");
            stream.Write(data, 0, data.Length);
            stream.WriteByte(0);
            return data.Length + 1;
        }

        public static int ReadValueS32(this Stream stream)
        {
            byte[] data = new byte[4];
            stream.ReadExactly(data, 0, 4);
            return BitConverter.ToInt32(data, 0);
        }

        public static bool ReadValueBoolean(this Stream stream)
        {
            int value = stream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }
            return value != 0;
        }

        public static string ReadStringZ(this Stream stream, Encoding encoding)
        {
            MemoryStream data = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) > 0)
            {
                data.WriteByte((byte)b);
            }
            if (b < 0)
            {
                throw new EndOfStreamException();
            }
            return encoding.GetString(data.ToArray());
        }
    }
}
