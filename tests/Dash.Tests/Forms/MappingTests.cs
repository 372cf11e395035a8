/*
 * Checks the great-circle distance in metres and the geographic midpoint, and checks that
 * positions are written with a dot as the decimal separator even under a comma culture.
 */
using System.Globalization;
using Dash.Forms.Helpers;
using Xamarin.Forms.Maps;
using Xunit;

namespace Dash.Tests.Forms
{
    public class MappingTests
    {
        [Fact]
        public void DistancesAndMidpointsFollowTheGreatCircleAndPositionsAreWrittenInvariantly()
        {
            var london = new Position(51.5074, -0.1278);
            var paris = new Position(48.8566, 2.3522);

            Assert.Equal(343556, Mapping.DistanceBetweenPoints(london, paris), 0);

            // For two points on the same parallel, the midpoint keeps the mean longitude but lies
            // north of it, at 40.4325 against 40, because a great circle bends toward the pole.
            var midpoint = Mapping.GetMidpoint(new Position(40, 0), new Position(40, 20));
            Assert.Equal(40.4325, midpoint.Latitude, 4);
            Assert.Equal(10, midpoint.Longitude, 4);

            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                Assert.Equal("51.5074,-0.1278", london.ToCommaSeparatedString());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
