/*
 * Declares a contract to read, refresh and set a cached culture, and to get the phone's culture.
 */
using System.Globalization;

namespace Dash.Common.Localization
{
    public interface ICultureInfoProvider
    {
        CultureInfo CachedCulture { get; }
        void RefreshCachedCulture();
        void SetCulture(CultureInfo culture);
        CultureInfo GetPhoneCulture();
    }
}
