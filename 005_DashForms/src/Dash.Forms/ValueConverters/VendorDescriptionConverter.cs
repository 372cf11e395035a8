/*
 * Turns a vendor code into the matching vendor's description from a Vendors list given at
 * construction. A membership limits the search to its own kind of vendor (air, hotel or car). A
 * bare string is searched in all three lists in that order, so when codes collide the air entry
 * wins. Codes are compared ignoring case. An empty code, an unmatched code or a match with an
 * empty description comes back as the code itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dash.Data.Models.Dto;
using Xamarin.Forms;

namespace Dash.Forms.ValueConverters
{
    /// <summary>
    /// Shows a membership's (or a plain) vendor code as the vendor's description, looked up in <see cref="Vendors"/>.
    /// With <c>includeCode</c> the text is <c>string.Format(format, code, description)</c>.
    /// A code that is not found is shown as it is.
    /// </summary>
    public class VendorDescriptionConverter : IValueConverter
    {
        private const string DefaultFormat = "{0} - {1}";

        private readonly Vendors _vendors;
        private readonly bool _includeCode;
        private readonly string _format;

        public VendorDescriptionConverter(Vendors vendors, bool includeCode, string format)
        {
            _vendors = vendors;
            _includeCode = includeCode;
            // A null or empty format falls back to "{0} - {1}", where {0} is the code and {1} the
            // description.
            _format = string.IsNullOrEmpty(format) ? DefaultFormat : format;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string code;
            IEnumerable<KeyValuePair<string, string>> candidates;

            switch (value)
            {
                case AirlineMembership airline:
                    code = airline.Vendor;
                    candidates = AirVendors;
                    break;
                case HotelMembership hotel:
                    code = hotel.Vendor;
                    candidates = HotelVendors;
                    break;
                case CarMembership car:
                    code = car.Vendor;
                    candidates = CarVendors;
                    break;
                case string text:
                    code = text;
                    candidates = AirVendors.Concat(HotelVendors).Concat(CarVendors);
                    break;
                default:
                    // Any other value is shown through ToString, and null gives null.
                    return value?.ToString();
            }

            if (string.IsNullOrEmpty(code))
            {
                return code;
            }

            // FirstOrDefault on KeyValuePair items returns a pair with a null Key and Value when
            // nothing matches, so the Value is null and the code is returned below.
            var description = candidates
                .FirstOrDefault(vendor => string.Equals(vendor.Key, code, StringComparison.OrdinalIgnoreCase))
                .Value;

            if (string.IsNullOrEmpty(description))
            {
                return code;
            }

            // E.g. code "ZZ" with the description "Sample" and the default format gives "ZZ -
            // Sample".
            return _includeCode
                ? string.Format(culture ?? CultureInfo.CurrentCulture, _format, code, description)
                : description;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException($"{nameof(VendorDescriptionConverter)} only converts one way.");
        }

        /// <summary>
        /// A null list counts as empty and null entries are skipped. The pairs are rebuilt on every
        /// read, so each Convert call walks the current lists.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> AirVendors =>
            (_vendors?.AirVendors ?? new AirVendor[0]).Where(v => v != null).Select(v => new KeyValuePair<string, string>(v.Code, v.Description));

        private IEnumerable<KeyValuePair<string, string>> HotelVendors =>
            (_vendors?.HotelVendors ?? new HotelVendor[0]).Where(v => v != null).Select(v => new KeyValuePair<string, string>(v.Code, v.Description));

        private IEnumerable<KeyValuePair<string, string>> CarVendors =>
            (_vendors?.CarVendors ?? new CarVendor[0]).Where(v => v != null).Select(v => new KeyValuePair<string, string>(v.Code, v.Description));
    }
}
