/*
 * Extends the map with a list of route coordinates and a list of richer pins. Each pin carries a
 * flags-based kind, a marker image name and external map links. A link is built by filling a
 * caller-supplied format string with an address parameter. That parameter comes from the pin's
 * address, or from a place-details lookup when the address is empty, or from the pin's coordinates
 * as a last resort. It is cached after it is first computed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Dash.Data.Mapping;
using Dash.Data.Models.GoogleMaps;
using Dash.Util;
using Xamarin.Forms.Maps;

namespace Dash.Forms.Views.Controls
{
    public class RouteMap : Map
    {
        public List<Position> RouteCoordinates { get; set; }

        public List<CustomPin> CustomPins { get; }

        public RouteMap(MapSpan region)
            : base(region)
        {
            this.RouteCoordinates = new List<Position>();
            this.CustomPins = new List<CustomPin>();
        }
    }

    public class CustomPin
    {
        /// <summary>
        /// Values are distinct powers of two, so a pin can combine kinds; for example, Hotel |
        /// CompanyLocation is 96.
        /// </summary>
        [Flags]
        public enum Type
        {
            Unknown = 0,
            Origin = 1,
            Destination = 2,
            Waypoint = 4,

            GasStation = 8,
            CarRental = 16,
            Hotel = 32,
            CompanyLocation = 64
        }

        public Pin Pin { get; set; }
        public string GoogleMapsUrlFormat { get; set; }
        public string AppleMapsUrlFormat { get; set; }
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public Type PinType { get; set; }

        private string _imageName;
        public string ImageName
        {
            get
            {
                // Only a non-empty name is cached, so when no place kind matches, null is returned
                // and the checks rerun on every read. The checks run in order, so a pin flagged
                // GasStation | Hotel gets the fuel image, and Origin, Destination and Waypoint map
                // to no image here.
                if (string.IsNullOrEmpty(this._imageName))
                {
                    if (this.PinType.HasFlag(Type.GasStation))
                    {
                        this._imageName = "map_fuel_location.png";
                    }
                    else if (this.PinType.HasFlag(Type.CarRental))
                    {
                        this._imageName = "map_car_rental.png";
                    }
                    else if (this.PinType.HasFlag(Type.Hotel))
                    {
                        this._imageName = "map_hotel.png";
                    }
                    else if (this.PinType.HasFlag(Type.CompanyLocation))
                    {
                        this._imageName = "map_office.png";
                    }
                }

                return this._imageName;
            }
        }

        private string _addressParameter;
        private async Task<string> GetAddressParameter()
        {
            // Once cached, the parameter ignores later changes to the pin or its address. With no
            // Pin the method returns null without caching anything.
            if (string.IsNullOrEmpty(this._addressParameter) && this.Pin != null)
            {
                if (string.IsNullOrEmpty(this.Pin.Address))
                {
                    // A failed lookup is reported in the background and swallowed, which leaves
                    // the coordinate fallback below to supply the parameter.
                    try
                    {
                        if (string.IsNullOrWhiteSpace(this.Pin.Address) && !string.IsNullOrEmpty(this.Id))
                        {
                            // The pin's Id is passed as the place identifier. Because of
                            // ConfigureAwait(false), the address may be written from a thread
                            // other than the caller's.
                            var response = await GoogleMapsApi.Instance.GetPlaceDetailsAsync(this.Id).ConfigureAwait(false);
                            if (!string.IsNullOrEmpty(response?.formatted_address))
                            {
                                this.Pin.Address = response.formatted_address;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.Instance.SendInBackground(ex);
                    }
                }

                // An address such as "1 Main St" becomes "1+Main+St" after URL encoding; without
                // an address, the position is converted to a comma-separated string instead.
                this._addressParameter = string.IsNullOrEmpty(this.Pin.Address) ? Helpers.Mapping.ToCommaSeparatedString(this.Pin.Position) : WebUtility.UrlEncode(this.Pin.Address);
            }

            return this._addressParameter;
        }

        public async Task<string> GetGoogleMapsUrl()
        {
            string addressParameter = await this.GetAddressParameter().ConfigureAwait(false);
            // The format string receives the parameter at {0}. An empty format yields an empty
            // string, but the address lookup above has already run by then.
            return !string.IsNullOrEmpty(this.GoogleMapsUrlFormat) ?
                string.Format(this.GoogleMapsUrlFormat, addressParameter) :
                string.Empty;
        }

        public async Task<string> GetAppleMapsUrl()
        {
            string addressParameter = await this.GetAddressParameter().ConfigureAwait(false);
            return !string.IsNullOrEmpty(this.AppleMapsUrlFormat) ?
                string.Format(this.AppleMapsUrlFormat, addressParameter) :
                string.Empty;
        }
    }
}
