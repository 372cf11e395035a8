using System.Globalization;
using System.Threading;
using Dash.Common.Localization;
using Dash.Common.Localization.Resources;
using Dash.Droid.DependencyServices;
using Dash.Forms.Helpers;
using Dash.Util.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(DroidCultureInfoProvider))]

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// The culture Dash shows its texts, dates and numbers in: the one the user chose under
    /// Settings → Language &amp; culture, or else the phone's own language and region.
    /// </summary>
    public class DroidCultureInfoProvider : ICultureInfoProvider
    {
        public CultureInfo CachedCulture { get; private set; }

        /// <summary>
        /// Reads the culture again: the user's choice if there is one, otherwise the phone's, which may have changed
        /// while Dash was in the background.
        /// </summary>
        public void RefreshCachedCulture()
        {
            // 0 means no choice was made. An lcid that .NET doesn't know also falls back to the
            // phone's culture.
            var lcid = Settings.PreferredLocalizationLcid;

            if (lcid != 0 && GlobalizationHelpers.TryGetCultureInfo(lcid, out var preferredCulture))
            {
                SetCulture(preferredCulture);
            }
            else
            {
                SetCulture(GetPhoneCulture());
            }
        }

        public void SetCulture(CultureInfo culture)
        {
            // Null falls back to the phone's culture. Only the calling thread's cultures change;
            // other threads keep theirs.
            CachedCulture = culture ?? GetPhoneCulture();

            Thread.CurrentThread.CurrentCulture = CachedCulture;
            Thread.CurrentThread.CurrentUICulture = CachedCulture;
            LocalizedStrings.Culture = CachedCulture;
        }

        /// <summary>
        /// The phone's language and region as a .NET culture; its language alone when .NET doesn't know the pair.
        /// </summary>
        public CultureInfo GetPhoneCulture()
        {
            var platformCulture = new PlatformCulture(Java.Util.Locale.Default.ToString());

            // Tries language and region first, then the language alone, then
            // Localizer.DefaultCulture.
            if (GlobalizationHelpers.TryGetCultureInfo(platformCulture.ToString(), out var culture) ||
                GlobalizationHelpers.TryGetCultureInfo(platformCulture.LanguageCode, out culture))
            {
                return culture;
            }

            return Localizer.DefaultCulture;
        }
    }
}
