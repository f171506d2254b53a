// Stand-in for the Gibbed.IO number helpers (the library is not served by any registry).
namespace Gibbed.IO
{
    public static class NumberHelpers
    {
        /// <summary>The smallest multiple of <paramref name="align"/> that is not below <paramref name="value"/>.</summary>
        public static long Align(this long value, long align)
        {
            if (align <= 1)
            {
                return value;
            }
            long rest = value % align;
            return rest == 0 ? value : value + (align - rest);
        }
    }
}
