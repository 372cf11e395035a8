using System.Linq;

namespace Dash.Util.Helpers
{
    public static class ByteExtensions
    {
        /// <summary>
        /// Removes a byte order mark from the byte array, if the byte order mark is present.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] CleanByteOrderMark(this byte[] bytes)
        {
            var array = new[] { (byte)239, (byte)187, (byte)191 };

            // Arrays shorter than the marker compare unequal and are returned as they are. A match
            // returns a new array.
            if (!bytes.Take(array.Length).SequenceEqual(array))
            {
                return bytes;
            }

            // Only one leading occurrence is removed.
            return bytes.Skip(array.Length).ToArray();
        }
    }
}
