using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dash.Forms.ValueConverters
{
    /// <summary>
    /// Turns a bound value into a boolean: null is false, text is parsed ("true"/"false"),
    /// anything else goes through <see cref="System.Convert.ToBoolean(object, IFormatProvider)"/>.
    /// </summary>
    public class BooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ToBoolean(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ToBoolean(value, culture);
        }

        private static bool ToBoolean(object value, CultureInfo culture)
        {
            switch (value)
            {
                case null:
                    return false;
                case bool flag:
                    return flag;
                case string text:
                    return bool.TryParse(text.Trim(), out var parsed) && parsed;
                default:
                    return System.Convert.ToBoolean(value, culture ?? CultureInfo.CurrentCulture);
            }
        }
    }
}
