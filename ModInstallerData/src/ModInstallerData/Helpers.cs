using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ModInstallerData
{
    public static class Helpers
    {
        /// <summary>
        /// 64-bit key of a file inside a game archive: FNV-1a of the lower-case path with backslashes.
        /// </summary>
        public static ulong FileNameToHash(string fileName)
        {
            ulong hash = 14695981039346656037UL;
            foreach (byte b in Encoding.UTF8.GetBytes(fileName.Replace('/', '\\').ToLowerInvariant()))
            {
                hash ^= b;
                hash *= 1099511628211UL;
            }
            return hash;
        }

        /// <summary>Reverses the byte order of a hex string: "0000C03F" → "3FC00000"; an odd length is padded to whole bytes ("0" → "00").</summary>
        public static string ReverseHexString(string hex)
        {
            if (hex.Length % 2 == 1)
            {
                hex = "0" + hex;
            }
            StringBuilder result = new StringBuilder(hex.Length);
            for (int i = hex.Length - 2; i >= 0; i -= 2)
            {
                result.Append(hex, i, 2);
            }
            return result.ToString();
        }

        /// <summary>The float whose IEEE bits are the (big-endian) hex string: "3FC00000" → 1.5.</summary>
        public static float FloatFromHexString(string hex)
        {
            return BitConverter.Int32BitsToSingle(unchecked((int)uint.Parse(hex, NumberStyles.HexNumber)));
        }

        public static string PadString(int length)
        {
            return new string(' ', length);
        }

        /// <summary>Size in whole kilobytes, rounded up.</summary>
        public static string ShowSizekB(long bytes)
        {
            return ((bytes + 1023) / 1024).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>A random 16-character name that is not in <paramref name="existing"/>.</summary>
        public static string RandomString(List<string> existing)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            string result;
            do
            {
                char[] name = new char[16];
                for (int i = 0; i < name.Length; i++)
                {
                    name[i] = chars[Random.Shared.Next(chars.Length)];
                }
                result = new string(name);
            } while (existing.Contains(result));
            return result;
        }
    }
}
