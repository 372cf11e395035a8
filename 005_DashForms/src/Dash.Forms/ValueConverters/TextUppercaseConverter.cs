using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dash.Forms.ValueConverters
{
    /// <summary>
    /// Shows the bound text in upper case (Android list headers are written that way).
    /// </summary>
    public class TextUppercaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString()?.ToUpper(culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException($"{nameof(TextUppercaseConverter)} only converts one way.");
        }
    }
}
