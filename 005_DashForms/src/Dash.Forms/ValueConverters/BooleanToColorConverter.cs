/*
 * Maps a bound boolean to one of two colours fixed at construction, and maps a colour back to true
 * only when it equals the true colour.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dash.Forms.ValueConverters
{
    /// <summary>
    /// Picks one of two colours from a bound boolean.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        private readonly Color _trueColor;
        private readonly Color _falseColor;

        public BooleanToColorConverter(Color trueColor, Color falseColor)
        {
            _trueColor = trueColor;
            _falseColor = falseColor;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a boolean true, null included, gives the false colour.
            return value is bool flag && flag ? _trueColor : _falseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color color && color.Equals(_trueColor);
        }
    }
}
