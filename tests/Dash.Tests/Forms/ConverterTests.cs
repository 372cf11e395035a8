/*
 * Runs three value converters through the Xamarin.Forms IValueConverter interface with the
 * invariant culture: a vendor lookup that picks the vendor list by membership type, a text
 * localizer, and an inverted boolean.
 */
using Dash.Data.Models.Dto;
using Dash.Forms.ValueConverters;
using Xunit;

namespace Dash.Tests.Forms
{
    public class ConverterTests
    {
        /// <summary>
        /// Calls Convert the way a binding would, with string as the target type and a null
        /// parameter.
        /// </summary>
        private static object Convert(Xamarin.Forms.IValueConverter converter, object value) =>
            converter.Convert(value, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture);

        [Fact]
        public void VendorDescriptionLooksTheCodeUpAmongTheVendorsOfTheMembershipsKind()
        {
            var vendors = new Vendors
            {
                AirVendors = new[] { new AirVendor { Code = "ZE", Description = "Zeta Air" } },
                HotelVendors = new[] { new HotelVendor { Code = "ZE", Description = "Zeta Inns" } },
                CarVendors = new[] { new CarVendor { Code = "ZE", Description = "Zeta Cars" } },
            };
            // With true, the code and the description go through the format string; with false,
            // only the description is returned.
            var withCode = new VendorDescriptionConverter(vendors, true, "{0} - {1}");

            Assert.Equal("ZE - Zeta Air", Convert(withCode, new AirlineMembership { Vendor = "ZE" }));
            // The code lookup ignores case, but the output keeps the code exactly as the
            // membership spells it.
            Assert.Equal("ze - Zeta Inns", Convert(withCode, new HotelMembership { Vendor = "ze" }));
            Assert.Equal("ZE - Zeta Cars", Convert(withCode, new CarMembership { Vendor = "ZE" }));
            // A code that matches no vendor comes back as the bare code.
            Assert.Equal("QQ", Convert(withCode, new CarMembership { Vendor = "QQ" }));
            Assert.Equal("Zeta Inns", Convert(new VendorDescriptionConverter(vendors, false, null), new HotelMembership { Vendor = "ZE" }));
        }

        [Fact]
        public void LocalizedTextTurnsKeysAndResourceTextsIntoTheAppsTextAndLeavesOtherTextAlone()
        {
            var converter = new LocalizedTextConverter();

            Assert.Equal("All Trips", Convert(converter, "AllTrips"));
            // A text that matches a resource's text in another case maps back to the resource's
            // own spelling.
            Assert.Equal("All Trips", Convert(converter, "ALL TRIPS"));
            Assert.Equal("Gate B12", Convert(converter, "Gate B12"));
        }

        [Fact]
        public void InverseBooleanIsTrueOnlyForWhatIsNotTrue()
        {
            var converter = new InverseConverter(new BooleanConverter());

            Assert.Equal(false, Convert(converter, true));
            // Strings are trimmed and parsed without regard to case before inverting, and null or
            // unparseable text counts as not true.
            Assert.Equal(false, Convert(converter, " True "));
            Assert.Equal(true, Convert(converter, null));
            Assert.Equal(true, Convert(converter, "yes"));
        }
    }
}
