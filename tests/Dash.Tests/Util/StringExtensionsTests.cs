/*
 * Tests email validation, the check for missing values and the strict JSON parsing helpers.
 */
using Dash.Util.Helpers;
using Xunit;

namespace Dash.Tests.Util
{
    public class StringExtensionsTests
    {
        [Theory]
        [InlineData("jane.doe+trips@example.com", true)]
        [InlineData("jane@127.0.0.1", true)]
        [InlineData("jane@example", false)]
        [InlineData("jane@example.c", false)]
        [InlineData("jane doe@example.com", false)]
        [InlineData("jane@@example.com", false)]
        [InlineData(" ", false)]
        [InlineData(null, false)]
        public void EmailAddressesAreValidated(string address, bool valid)
        {
            Assert.Equal(valid, address.IsValidEmailAddress());
        }

        [Fact]
        public void BlankAndNotAvailableCountAsMissing()
        {
            Assert.True(((string)null).IsNullWhiteSpaceOrNotAvailable());
            Assert.True("  ".IsNullWhiteSpaceOrNotAvailable());
            // The literal N/A counts as missing, just like null or blank.
            Assert.True("N/A".IsNullWhiteSpaceOrNotAvailable());
            Assert.False("Gate B12".IsNullWhiteSpaceOrNotAvailable());
        }

        [Fact]
        public void OnlyAWholeJsonObjectIsParsed()
        {
            // Whitespace around the object is tolerated.
            Assert.True(" {\"gate\":\"B12\"} ".TryParseToJson(out var json));
            Assert.Equal("B12", (string)json["gate"]);

            // On failure the method returns false and sets the out value to null, both for text
            // that is not JSON and for a truncated object.
            Assert.False("Gate B12".TryParseToJson(out json));
            Assert.Null(json);
            Assert.False("{\"gate\":".TryParseToJson(out json));
            Assert.Null(json);
        }
    }
}
