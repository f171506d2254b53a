// Stand-in for Gibbed.Dunia2's CRC32 helper (the library is not served by any registry):
// the standard CRC-32 of the text's UTF-8 bytes, computed by System.IO.Hashing.
using System.Text;

namespace Gibbed.Dunia2.FileFormats
{
    public static class CRC32
    {
        public static uint Hash(string text)
        {
            return System.IO.Hashing.Crc32.HashToUInt32(Encoding.UTF8.GetBytes(text));
        }
    }
}
