using System.Globalization;
using Dash.Common.Localization;
using Dash.Common.Localization.Resources;
using Xunit;

namespace Dash.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void StringsAreReadFromTheEmbeddedResource()
        {
            Assert.Equal("Accept", LocalizedStrings.Accept);
            Assert.Equal("'{0}' must have administrative access to this feature.", LocalizedStrings.AccessDeniedFormat);
        }

        [Theory]
        [InlineData("en-US", TemperatureScale.Fahrenheit)]
        [InlineData("en-GB", TemperatureScale.Celsius)]
        [InlineData("fr", TemperatureScale.Celsius)]
        public void TemperatureScaleFollowsTheRegion(string culture, TemperatureScale expected)
        {
            Assert.Equal(expected, CultureInfo.GetCultureInfo(culture).GetTemperatureScale());
        }
    }
}
