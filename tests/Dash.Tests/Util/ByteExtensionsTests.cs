/*
 * Checks that CleanByteOrderMark strips a complete UTF-8 byte order mark.
 */
using Dash.Util.Helpers;
using Xunit;

namespace Dash.Tests.Util
{
    public class ByteExtensionsTests
    {
        [Fact]
        public void OnlyAWholeUtf8ByteOrderMarkIsRemoved()
        {
            Assert.Equal(new byte[] { 0x7B, 0x7D }, new byte[] { 0xEF, 0xBB, 0xBF, 0x7B, 0x7D }.CleanByteOrderMark());
            // Only two of the three mark bytes are present, so nothing is removed.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0x7B }, new byte[] { 0xEF, 0xBB, 0x7B }.CleanByteOrderMark());
        }
    }
}
