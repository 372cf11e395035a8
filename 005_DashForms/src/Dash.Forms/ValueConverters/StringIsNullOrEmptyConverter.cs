/*
 * Tells whether a bound value is empty text, for bindings that show or hide views by it, and
 * converts one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dash.Forms.ValueConverters
{
    /// <summary>
    /// True when the bound text is null or empty.
    /// </summary>
    public class StringIsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value is judged by its ToString text, so null gives true and whitespace
            // gives false.
            return string.IsNullOrEmpty(value as string ?? value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException($"{nameof(StringIsNullOrEmptyConverter)} only converts one way.");
        }
    }
}
