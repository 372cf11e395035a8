/*
 * Checks that the card margins from the segment extensions depend on the CellBackground image
 * name, and that flight-alert cards get their own alert and shadow margins.
 */
using Dash.Forms.Helpers;
using Xamarin.Forms;
using Xunit;

namespace Dash.Tests.Forms
{
    public class SegmentExtensionsTests
    {
        [Fact]
        public void CardMarginsFollowTheCardBackground()
        {
            var alertCard = FakeSegment.With(("CellBackground", "img_card_flightalert.png"));
            var flightCard = FakeSegment.With(("CellBackground", "img_card_flight2.png"));

            Assert.Equal(new Thickness(100, 60, 15, 9), alertCard.BgMargin());
            Assert.Equal(new Thickness(100, 3, 15, 9), alertCard.BgAlertMargin());
            Assert.Equal(new Thickness(344, 5, 13, 7), alertCard.BgShadowMargin());
            Assert.Equal(new Thickness(100, 10, 15, 15), flightCard.BgMargin());
            Assert.Equal(new Thickness(0), flightCard.BgAlertMargin());
            // A segment with no background returns null for that property and gets zero margins.
            Assert.Equal(new Thickness(0), FakeSegment.With().BgMargin());
        }
    }
}
