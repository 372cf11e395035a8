/*
 * Checks how AlertCell splits alert data into its first link and its phone number, and that each
 * getter returns null when its part is absent.
 */
using Dash.Forms.Views.Cells;
using Xunit;

namespace Dash.Tests.Forms
{
    public class AlertCellTests
    {
        [Fact]
        public void AlertDataSplitsIntoItsFirstLinkAndItsPhoneNumber()
        {
            const string data = "tel:+13125551234|https://example.com/rebook alretia-dash://trip/7";

            Assert.Equal("https://example.com/rebook", AlertCell.GetAlertUrl(data));
            // A semicolon also separates links, and the first one in the text is returned.
            Assert.Equal("alretia-dash://trip/7", AlertCell.GetAlertUrl("alretia-dash://trip/7;ftp://example.com/x"));
            Assert.Equal("+13125551234", AlertCell.GetAlertPhoneNumber(data));
            Assert.Null(AlertCell.GetAlertUrl("+13125551234"));
            Assert.Null(AlertCell.GetAlertPhoneNumber("https://example.com/rebook"));
        }
    }
}
