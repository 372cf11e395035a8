/*
 * Tests for the localization helpers: lookup of resource strings, temperature scale by region,
 * culture lookups that return false or a fallback instead of throwing, platform culture parsing,
 * display names of localizations, and a translator built on the resources. Each test takes its
 * cultures from CultureInfo.GetCultureInfo, so the results do not depend on the machine's current
 * culture.
 */
using System;
using System.Globalization;
using Dash.Common.Localization;
using Dash.Common.Localization.Resources;
using Xunit;

namespace Dash.Tests.Localization
{
    public class LocalizationTests
    {
        [Fact]
        public void StringsAreReadFromTheEmbeddedResource()
        {
            Assert.Equal("Accept", LocalizedStrings.Accept);
            // The format string comes back unformatted, with its placeholder still in it.
            Assert.Equal("'{0}' must have administrative access to this feature.", LocalizedStrings.AccessDeniedFormat);
        }

        [Theory]
        [InlineData("en-US", TemperatureScale.Fahrenheit)]
        [InlineData("en-GB", TemperatureScale.Celsius)]
        [InlineData("en", TemperatureScale.Celsius)]          // neutral culture: no region, even for English
        [InlineData("en-BS", TemperatureScale.Fahrenheit)]    // no LCID of its own: the region is found by name
        public void TemperatureScaleFollowsTheRegion(string culture, TemperatureScale expected)
        {
            Assert.Equal(expected, CultureInfo.GetCultureInfo(culture).GetTemperatureScale());
        }

        [Fact]
        public void UnknownCulturesAreRefusedWithoutThrowing()
        {
            // The name overload and the integer overload both report failure by returning false;
            // an invalid name, a null name and a negative identifier all take that path.
            Assert.False(GlobalizationHelpers.TryGetCultureInfo("not a culture!", out _));
            Assert.False(GlobalizationHelpers.TryGetCultureInfo(null, out _));
            Assert.False(GlobalizationHelpers.TryGetCultureInfo(-1, out _));
            // For an identifier it cannot resolve, the safe variant returns the invariant culture
            // instead of throwing, while a known identifier such as 1036 still resolves normally.
            Assert.Equal(CultureInfo.InvariantCulture, GlobalizationHelpers.SafelyGetCultureInfo(0x7ffe));
            Assert.Equal("fr-FR", GlobalizationHelpers.SafelyGetCultureInfo(1036).Name);
        }

        [Fact]
        public void PlatformCultureUsesDashesAndDropsTheRegion()
        {
            var culture = new PlatformCulture("zh_Hans_CN");

            Assert.Equal("zh-Hans-CN", culture.ToString());
            // LanguageCode drops only the last segment, so the script subtag stays: zh-Hans-CN
            // gives zh-Hans, while a bare en has no region and comes back unchanged.
            Assert.Equal("zh-Hans", culture.LanguageCode);
            Assert.Equal("en", new PlatformCulture("en").LanguageCode);
            Assert.Throws<ArgumentException>(() => new PlatformCulture(""));
        }

        [Theory]
        [InlineData("zh-CN", "简体中文")]
        [InlineData("zh-TW", "繁體中文")]
        [InlineData("fr-FR", "français (France)")]
        public void SupportedLocalizationIsNamedInItsOwnLanguage(string culture, string displayName)
        {
            // The Chinese names give only the script form, while the French name adds the region
            // in parentheses.
            Assert.Equal(displayName, new SupportedLocalization(CultureInfo.GetCultureInfo(culture)).DisplayName);
        }

        [Fact]
        public void TranslatorMatchesTheSourceTextIgnoringCaseAndPassesUnknownTextThrough()
        {
            var translator = new ResourceTranslator(CultureInfo.GetCultureInfo("en-US"), CultureInfo.GetCultureInfo("fr-FR"));

            // The source text is uppercased before the lookup and still matches, so matching
            // ignores case.
            Assert.Equal(LocalizedStrings.Accept, translator.Translate(LocalizedStrings.Accept.ToUpperInvariant()));
            // Text with no resource entry is returned unchanged.
            Assert.Equal("Gate B12", translator.Translate("Gate B12"));
        }
    }
}
