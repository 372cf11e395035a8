/*
 * Checks that a number given without a region gets the +1 prefix, that a region code picks the
 * country prefix, and that text that is not a number is returned unchanged.
 */
using Dash.Forms.Helpers;
using Xunit;

namespace Dash.Tests.Forms
{
    /// <summary>
    /// Tests in one xunit collection run one at a time, so this test never overlaps the other
    /// DataStore tests.
    /// </summary>
    [Collection("DataStore")]
    public class ContactTravelAdvisorServiceTests
    {
        [Fact]
        public void PhoneNumbersAreShownInternationallyAndDialledWithoutPunctuation()
        {
            var service = ContactTravelAdvisorService.Instance;

            Assert.Equal("+1 312-555-1234", service.FormatPhoneNumber("(312) 555-1234"));
            Assert.Equal("+44 20 7946 0000", service.FormatPhoneNumber("020 7946 0000", "GB"));
            Assert.Equal("call us", service.FormatPhoneNumber("call us"));
            Assert.Equal("tel:3125551234", service.TryCreateTelephonyUri("(312) 555-1234")?.ToString());
            Assert.Null(service.TryCreateTelephonyUri("12"));
        }
    }
}
