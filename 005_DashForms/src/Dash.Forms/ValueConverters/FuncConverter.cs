using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dash.Forms.ValueConverters
{
    /// <summary>
    /// A one-way converter that hands the bound value to the function it was made with.
    /// A value that is not a <typeparamref name="TIn"/> (null included) is passed as default(TIn).
    /// </summary>
    public class FuncConverter<TIn, TOut> : IValueConverter
    {
        private readonly Func<TIn, TOut> _convert;

        public FuncConverter(Func<TIn, TOut> convert)
        {
            _convert = convert ?? throw new ArgumentNullException(nameof(convert));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _convert(value is TIn input ? input : default(TIn));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("FuncConverter only converts one way.");
        }
    }
}
