using System;
using System.Globalization;
using Dash.Common.Localization.Resources;
using Dash.Util.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.ValueConverters
{
    /// <summary>
    /// Localizes a bound text: a resource key of <see cref="LocalizedStrings"/> gives its text, an English
    /// resource text (e.g. "All Trips") gives the same text in the app's culture, any other text is shown as it is.
    /// </summary>
    public class LocalizedTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text) || string.IsNullOrWhiteSpace(text))
            {
                return value;
            }

            var localized = LocalizedStrings.ResourceManager.GetString(text, LocalizedStrings.Culture);
            if (!string.IsNullOrEmpty(localized))
            {
                return localized;
            }

            return Localizer.Instance.Translate(text) ?? text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException($"{nameof(LocalizedTextConverter)} only converts one way.");
        }
    }
}
