/*
 * Wraps another converter and flips its boolean result in both directions, so a binding can show
 * the opposite of what the inner converter gives.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dash.Forms.ValueConverters
{
    /// <summary>
    /// Negates the boolean that the inner converter gives.
    /// </summary>
    public class InverseConverter : IValueConverter
    {
        private readonly IValueConverter _inner;

        public InverseConverter(IValueConverter inner)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var converted = _inner.Convert(value, typeof(bool), parameter, culture);
            // A null or non-boolean result from the inner converter counts as false, so it becomes
            // true.
            return !(converted is bool result && result);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is negated before the inner converter sees it, and a non-boolean value
            // counts as false, so it is passed on as true.
            return _inner.ConvertBack(!(value is bool result && result), targetType, parameter, culture);
        }
    }
}
