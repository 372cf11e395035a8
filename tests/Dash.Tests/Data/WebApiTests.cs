/*
 * Checks two WebApi helpers: splitting a query string into a name-to-value dictionary, and the
 * request signature made by hashing key, secret and time joined in that order.
 */
using System.Collections.Generic;
using Dash.Data;
using Xunit;

namespace Dash.Tests.Data
{
    public class WebApiTests
    {
        [Fact]
        public void AQueryStringBecomesItsNamesAndValues()
        {
            Assert.Equal(new Dictionary<string, string> { { "token", "abc" }, { "user", "42" } },
                WebApi.GetQueryStringValues("?token=abc&user=42"));
            // A null query string gives an empty dictionary rather than an exception.
            Assert.Empty(WebApi.GetQueryStringValues(null));
        }

        [Fact]
        public void TheApiSignatureIsTheBase64Sha256OfKeySecretAndTime()
        {
            // SHA-256("abc")
            Assert.Equal("ungWv48Bz+pBQUDeXa4iI7ADYaOWF3qctBD/YfIAFa0=", WebApi.CalculateApiSignature("a", "b", "c"));
        }
    }
}
