/*
 * Shows a bound value as text, using the binding's culture for formattable values, and parses
 * edited text back into the binding's source type.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dash.Forms.ValueConverters
{
    /// <summary>
    /// Shows any bound value as text; converts the text back to the source type.
    /// </summary>
    public class ToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IFormattable formattable
                ? formattable.ToString(null, culture ?? CultureInfo.CurrentCulture)
                : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no target type, or a value already of that type, the value goes back unchanged.
            if (targetType == null || targetType.IsInstanceOfType(value))
            {
                return value;
            }

            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            var text = value?.ToString();

            // Blank text gives the default of a non-nullable value type (e.g. 0 for int), and null
            // for a Nullable or reference type.
            if (string.IsNullOrWhiteSpace(text))
            {
                return type.IsValueType && type == targetType ? Activator.CreateInstance(type) : null;
            }

            return System.Convert.ChangeType(text, type, culture ?? CultureInfo.CurrentCulture);
        }
    }
}
