/*
 * Builds map pages for Xamarin.Forms from the device's location and Google Maps web results, and
 * holds the spherical-geometry helpers those pages rely on. A page of nearby places needs location
 * permission and a position fix, then one nearby search around that point. A page of places along
 * a route asks for directions, walks the steps of the first leg placing search points with
 * CalculateBearing and CalculatePoint, and decodes each step's polyline into route coordinates.
 * When no leg comes back, it falls back to the nearby-places page. Geolocation and geocoding
 * report their outcome through GeolocationResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data.Mapping;
using Dash.Data.Models.GoogleMaps;
using Dash.Forms.Models;
using Dash.Forms.Views;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Dash.Util.Helpers;
using Dash.Util.Values;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Dash.Forms.Helpers
{
    public static class Mapping
    {
        /// <summary>
        /// Mean Earth radius in meters, so every distance passed to or returned by the geometry
        /// helpers is in meters.
        /// </summary>
        private const double RADIUS_OF_EARTH_IN_METERS = 6371.0E3;

        /// <summary>
        /// Ten seconds, used only when no last known location exists and a fresh fix has to be
        /// requested.
        /// </summary>
        private const double GEOLOCATION_DEFAULT_TIMEOUT_IN_MS = 10000.0;

        /// <summary>
        /// In degrees: a geocoded latitude or longitude whose absolute value is at most 0.01 counts
        /// as no match.
        /// </summary>
        private const double LAT_LONG_TOLERANCE = 0.01;

        /// <summary>
        /// Returns null after showing an alert when permission is not granted or no position is
        /// found. Otherwise it hands the position to the overload below.
        /// </summary>
        public static async Task<MapPage> MapNearbyPlaces(string title, string placeType, CustomPin.Type pinType = CustomPin.Type.Unknown, CancellationToken cancellationToken = default(CancellationToken))
        {
            MapPage result = null;
            if (await ObtainLocationPermissionStatusAsync() != Xamarin.Essentials.PermissionStatus.Granted)
            {
                await AlertAdapter.DisplayAlertAsync(Strings.LocationServicesUnavailable, "MapNearbyPlaces");
            }
            else
            {
                GeolocationResult geolocationResult = await GeolocateCurrentPosition(cancellationToken);
                if (geolocationResult.Status == GeolocationResultStatus.Success)
                {
                    result = await MapNearbyPlaces(geolocationResult.Position, title, placeType, pinType);
                }
                else
                {
                    await AlertAdapter.DisplayAlertAsync(Strings.LocationServicesUnavailable, "MapNearbyPlaces");
                }
            }
            return result;
        }

        public static async Task<MapPage> MapNearbyPlaces(Position position, string title, string placeType, CustomPin.Type pinType = CustomPin.Type.Unknown)
        {
            // The origin pin is created with clickable false, unlike the result pins.
            Place origin = new Place(position, LocalizedStrings.StartLocation, CustomPin.Type.Origin, clickable: false);
            IEnumerable<GooglePlace> responses = await GoogleMapsApi.Instance.NearbyPlacesSearch(position.Latitude, position.Longitude, placeType);
            // A null search response becomes an empty array, so the page is still built with only
            // the origin pin.
            Place[] places = ((responses != null) ? (from r in responses
                                                     select new Place(new Position(r.geometry.location.lat, r.geometry.location.lng), r.name, r.formatted_address, r.place_id, pinType)).ToArray() : null) ?? new Place[0];
            return new MapPage(title, origin, places);
        }

        /// <summary>
        /// Search points are placed along the first leg of the first route. Each search uses the
        /// "gas_station" type, and placeType and title are used only by the nearby-places fallback
        /// at the end.
        /// </summary>
        public static async Task<MapPage> MapPlacesAlongRoute(Position origin, string destinationTitle, string destinationAddress, string title, string placeType, CustomPin.Type pinType = CustomPin.Type.Unknown)
        {
            GoogleDirectionsResponse googleDirectionsResponse = await GoogleMapsApi.Instance.Directions(origin.ToCommaSeparatedString(), WebUtility.UrlEncode(destinationAddress));
            // Null-conditional access turns a missing response, or one with no routes or legs,
            // into a null leg and so into the fallback.
            GoogleRoute route = googleDirectionsResponse?.routes.FirstOrDefault();
            GoogleRoute.Leg leg = route?.legs.FirstOrDefault();
            if (leg != null)
            {
                List<GooglePlace> googlePlaces = new List<GooglePlace>();
                Position position = new Position(leg.end_location.lat, leg.end_location.lng);
                // Integer spacing in meters between search points: a 30,000 m leg gives 10,000.
                int searchSpacing = leg.distance.value / 3;
                GoogleRoute.Step[] steps = leg.steps;
                foreach (GoogleRoute.Step step in steps)
                {
                    int stepLength = step.distance.value;
                    // Searches per step are half the step's length over the spacing. Math.Round
                    // uses banker's rounding. With spacing 10,000, a 25,000 m step gives 1.25, so
                    // 1 search; a 50,000 m step gives 2.5, so 2; an 8,000 m step gives 0.4, so
                    // none.
                    int searchCount = (int)Math.Round((double)stepLength / searchSpacing / 2.0);
                    double lat = step.start_location.lat;
                    double lng = step.start_location.lng;
                    double lat2 = step.end_location.lat;
                    double lng2 = step.end_location.lng;
                    // The bearing is fixed for the whole step, so search points follow the
                    // straight great-circle line from the step's start to its end, not the curves
                    // of its polyline.
                    double bearing = CalculateBearing(lat, lng, lat2, lng2);
                    Position searchPosition = new Position(step.start_location.lat, step.start_location.lng);
                    for (int j = 0; j < searchCount; j++)
                    {
                        // Each search point moves on from the previous one by the full spacing, or
                        // by the step's length when the step is shorter than the spacing.
                        double searchDistance = ((stepLength > searchSpacing) ? searchSpacing : stepLength);
                        (double latitude, double longitude) = CalculatePoint(searchPosition.Latitude, searchPosition.Longitude, searchDistance, bearing);
                        searchPosition = new Position(latitude, longitude);
                        // The search radius is half the spacing, so circles around consecutive
                        // points 10,000 m apart each reach 5,000 m.
                        GooglePlace[] stations = (await GoogleMapsApi.Instance.NearbyPlacesSearch(searchPosition.Latitude, searchPosition.Longitude, "gas_station", searchSpacing / 2.0)).ToArray();
                        if (stations.Length != 0)
                        {
                            googlePlaces.AddRange(stations);
                        }
                    }
                }
                Place originPlace = new Place(origin, LocalizedStrings.StartLocation, CustomPin.Type.Origin);
                // The destination pin sits at the leg's reported end location, with the address
                // passed in as its label.
                Place destinationPlace = new Place(position, destinationAddress, destinationTitle, CustomPin.Type.Destination);
                List<Position> routeCoordinates = new List<Position>();
                // The drawn line joins the polylines of every leg's steps in order, even though
                // searching and the destination use only the first leg.
                string[] polylines = (from s in route.legs.SelectMany((GoogleRoute.Leg l) => l.steps)
                                      select s.polyline.points).ToArray();
                foreach (string polyline in polylines)
                {
                    routeCoordinates.AddRange(DecodeGooglePolyline(polyline));
                }
                // Different search points can return the same station, so duplicates are collapsed
                // by GooglePlaceComparer before pins are made.
                Place[] places = (from r in googlePlaces.Distinct(new GooglePlaceComparer())
                                  select new Place(new Position(r.geometry.location.lat, r.geometry.location.lng), r.name, r.formatted_address, r.place_id, pinType)).ToArray();
                return new MapPage(LocalizedStrings.FindFuel, originPlace, destinationPlace, routeCoordinates, places);
            }
            // Reached when directions yield no leg.
            return await MapNearbyPlaces(origin, title, placeType, pinType);
        }

        /// <summary>
        /// Uses the when-in-use location permission. The callers here treat any status other than
        /// Granted as unavailable.
        /// </summary>
        public static async Task<PermissionStatus> ObtainLocationPermissionStatusAsync()
        {
            return await PermissionsAdapter.ObtainPermissionStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>(default(CancellationToken));
        }

        /// <summary>
        /// Builds the "latitude,longitude" text passed as the origin to the directions request.
        /// Each coordinate is formatted by ToInvariantCultureString.
        /// </summary>
        public static string ToCommaSeparatedString(this Position position)
        {
            return $"{position.Latitude.ToInvariantCultureString()},{position.Longitude.ToInvariantCultureString()}";
        }

        /// <summary>
        /// Public entry point that applies the default ten-second timeout.
        /// </summary>
        public static Task<GeolocationResult> GeolocateCurrentPosition(CancellationToken cancellationToken = default(CancellationToken))
        {
            return GeolocateCurrentPosition(TimeSpan.FromMilliseconds(GEOLOCATION_DEFAULT_TIMEOUT_IN_MS), cancellationToken);
        }

        /// <summary>
        /// Only checks permission and never requests it, so a status other than Granted ends in
        /// Failed. A last known location wins over a fresh fix, which saves the timeout wait.
        /// Failed is also the result on cancellation, on null locations and on unexpected errors.
        /// </summary>
        private static async Task<GeolocationResult> GeolocateCurrentPosition(TimeSpan timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            GeolocationResult? result = null;
            try
            {
                PermissionStatus permissionStatus = await PermissionsAdapter.CheckPermissionStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>(cancellationToken);
                // A cancelled token skips the lookup entirely and the method returns Failed.
                if (!cancellationToken.IsCancellationRequested && permissionStatus == Xamarin.Essentials.PermissionStatus.Granted)
                {
                    Xamarin.Essentials.Location location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        return new GeolocationResult(GeolocationResultStatus.Success, new Position(location.Latitude, location.Longitude));
                    }
                    Xamarin.Essentials.Location currentLocation = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default, timeout), cancellationToken);
                    if (currentLocation != null)
                    {
                        return new GeolocationResult(GeolocationResultStatus.Success, new Position(currentLocation.Latitude, currentLocation.Longitude));
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                // A cancellation the caller did not request, such as the request timing out, is
                // reported. A cancellation from the caller's own token is not.
                if (!cancellationToken.IsCancellationRequested)
                {
                    ExceptionHandler.Instance.SendInBackground(ex);
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Missing or disabled location hardware gives Unavailable rather than Failed, and
                // the user is alerted.
                result = new GeolocationResult(GeolocationResultStatus.Unavailable);
                await AlertAdapter.DisplayAlertAsync(string.Format(LocalizedStrings.UnavailableFormat, LocalizedStrings.LocationServices));
            }
            catch (FeatureNotEnabledException)
            {
                result = new GeolocationResult(GeolocationResultStatus.Unavailable);
                await AlertAdapter.DisplayAlertAsync(string.Format(LocalizedStrings.UnavailableFormat, LocalizedStrings.LocationServices));
            }
            catch (Exception ex)
            {
                // Unexpected errors are reported only on a real device.
                if (!DependencyService.Get<Dash.Util.Interfaces.IDevice>().IsSimulator)
                {
                    ExceptionHandler.Instance.SendInBackground(ex);
                }
            }
            return result ?? new GeolocationResult(GeolocationResultStatus.Failed);
        }

        /// <summary>
        /// Tries up to five address strings from most to least complete and returns the first
        /// usable geocode. For name "Depot", line1 "1 Main St" and line2 "Springfield", the order
        /// is "Depot, 1 Main St, Springfield", then "1 Main St, Springfield", "Depot, 1 Main St",
        /// "Depot, Springfield", and finally "1 Main St". Any exception ends the whole search with
        /// Failed.
        /// </summary>
        public static async Task<GeolocationResult> GeocodeAddressAsync(string addressName, string addrLine1, string addrLine2)
        {
            try
            {
                string text;
                for (int i = 0; i < 5; i++)
                {
                    switch (i)
                    {
                        case 0:
                            text = addressName + ", " + addrLine1 + ", " + addrLine2;
                            break;
                        case 1:
                            text = addrLine1 + ", " + addrLine2;
                            break;
                        case 2:
                            text = addressName + ", " + addrLine1;
                            break;
                        case 3:
                            text = addressName + ", " + addrLine2;
                            break;
                        default:
                            text = addrLine1;
                            break;
                    }
                    GoogleMapsResponse googleMapsResponse = await GoogleMapsApi.Instance.GeocodeAddress(text);
                    // Only the first result's location is considered, and a missing response,
                    // result list or geometry yields null.
                    GoogleLocation googleLocation = googleMapsResponse?.results?.Any() == true ? googleMapsResponse.results.First().geometry?.location : null;
                    // Both coordinates must exceed the tolerance. A result near the equator or the
                    // prime meridian is skipped, and the next candidate string is tried.
                    if (googleLocation != null && Math.Abs(googleLocation.lat) > LAT_LONG_TOLERANCE && Math.Abs(googleLocation.lng) > LAT_LONG_TOLERANCE)
                    {
                        return new GeolocationResult(GeolocationResultStatus.Success, new Position(googleLocation.lat, googleLocation.lng));
                    }
                }
            }
            catch (Exception)
            {
                return new GeolocationResult(GeolocationResultStatus.Failed);
            }
            return new GeolocationResult(GeolocationResultStatus.Failed);
        }

        public static double DistanceBetweenPoints(Position position1, Position position2)
        {
            return DistanceBetweenPoints(position1.Latitude, position1.Longitude, position2.Latitude, position2.Longitude);
        }

        /// <summary>
        /// Finds the point reached by going the given distance in meters along a great circle from
        /// the start at the given bearing in degrees. The angular distance is distance over radius:
        /// 10,000 m is about 0.00157 rad, or roughly 0.09°. The longitude returned is not wrapped
        /// back into -180..180.
        /// </summary>
        private static (double, double) CalculatePoint(double lat1, double lon1, double distance, double bearing)
        {
            bearing = ConvertToRadians(bearing);
            double lat1Radians = ConvertToRadians(lat1);
            double lon1Radians = ConvertToRadians(lon1);
            double lat2Radians = Math.Asin(Math.Sin(lat1Radians) * Math.Cos(distance / RADIUS_OF_EARTH_IN_METERS) + Math.Cos(lat1Radians) * Math.Sin(distance / RADIUS_OF_EARTH_IN_METERS) * Math.Cos(bearing));
            double lon2Radians = lon1Radians + Math.Atan2(Math.Sin(bearing) * Math.Sin(distance / RADIUS_OF_EARTH_IN_METERS) * Math.Cos(lat1Radians), Math.Cos(distance / RADIUS_OF_EARTH_IN_METERS) - Math.Sin(lat1Radians) * Math.Sin(lat2Radians));
            return (ConvertToDegrees(lat2Radians), ConvertToDegrees(lon2Radians));
        }

        /// <summary>
        /// Great-circle distance in meters by the spherical law of cosines: the central angle from
        /// Acos, times the Earth radius.
        /// </summary>
        private static double DistanceBetweenPoints(double lat1, double lon1, double lat2, double lon2)
        {
            double deltaLonRadians = ConvertToRadians(lon2 - lon1);
            double lat1Radians = ConvertToRadians(lat1);
            double lat2Radians = ConvertToRadians(lat2);
            return Math.Acos(Math.Sin(lat1Radians) * Math.Sin(lat2Radians) + Math.Cos(lat1Radians) * Math.Cos(lat2Radians) * Math.Cos(deltaLonRadians)) * RADIUS_OF_EARTH_IN_METERS;
        }

        /// <summary>
        /// Initial great-circle bearing in degrees, in -180..180 because Atan2 returns -π..π. Going
        /// east along the equator from (0,0) to (0,1) gives y = sin 1°, x = 0, so the result is 90.
        /// </summary>
        private static double CalculateBearing(double lat1, double lon1, double lat2, double lon2)
        {
            lat1 = ConvertToRadians(lat1);
            lat2 = ConvertToRadians(lat2);
            lon1 = ConvertToRadians(lon1);
            lon2 = ConvertToRadians(lon2);
            double y = Math.Sin(lon2 - lon1) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1);
            double radians = Math.Atan2(y, x);
            return ConvertToDegrees(radians);
        }

        /// <summary>
        /// Midpoint on the great circle between two points, computed in radians and returned in
        /// degrees.
        /// </summary>
        private static Position GetMidpoint(double lat1, double lon1, double lat2, double lon2)
        {
            double deltaLonRadians = ConvertToRadians(lon2 - lon1);
            double lat1Radians = ConvertToRadians(lat1);
            double lat2Radians = ConvertToRadians(lat2);
            double lon1Radians = ConvertToRadians(lon1);
            double bx = Math.Cos(lat2Radians) * Math.Cos(deltaLonRadians);
            double by = Math.Cos(lat2Radians) * Math.Sin(deltaLonRadians);
            double midLatRadians = Math.Atan2(Math.Sin(lat1Radians) + Math.Sin(lat2Radians), Math.Sqrt((Math.Cos(lat1Radians) + bx) * (Math.Cos(lat1Radians) + bx) + by * by));
            double midLonRadians = lon1Radians + Math.Atan2(by, Math.Cos(lat1Radians) + bx);
            return new Position(ConvertToDegrees(midLatRadians), ConvertToDegrees(midLonRadians));
        }

        public static Position GetMidpoint(Position position1, Position position2)
        {
            return GetMidpoint(position1.Latitude, position1.Longitude, position2.Latitude, position2.Longitude);
        }

        private static double ConvertToRadians(double degrees)
        {
            return Math.PI * degrees / 180.0;
        }

        private static double ConvertToDegrees(double radians)
        {
            // 360/(2π) is 180/π, the inverse of ConvertToRadians.
            return radians * (360.0 / (Math.PI * 2.0));
        }

        /// <summary>
        /// Decodes Google's encoded polyline format into positions, scaling by 1e5. Each value is a
        /// run of 5-bit chunks, offset by 63, with 0x20 marking that more chunks follow. The lowest
        /// bit of the assembled value marks a negative delta, and each delta adds to the previous
        /// coordinate. For example, "A@" gives latitude chunk 2, value 2, delta +1, and longitude
        /// chunk 1, odd, delta ~0 = -1, which yields (0.00001, -0.00001).
        /// </summary>
        private static IEnumerable<Position> DecodeGooglePolyline(string polyline)
        {
            if (string.IsNullOrEmpty(polyline))
            {
                // Throws for null and for empty input alike.
                throw new ArgumentNullException("polyline");
            }
            char[] polylineChars = polyline.ToCharArray();
            int index = 0;
            int currentLat = 0;
            int currentLng = 0;
            while (index < polylineChars.Length)
            {
                int result = 0;
                int shift = 0;
                int chunk;
                do
                {
                    chunk = polylineChars[index++] - 63;
                    result |= (chunk & 0x1F) << shift;
                    shift += 5;
                }
                while (chunk >= 32 && index < polylineChars.Length);
                // When the latitude value uses up the string, no longitude remains, and decoding
                // stops without yielding that point.
                if (index >= polylineChars.Length)
                {
                    break;
                }
                currentLat += ((result & 1) == 1) ? (~(result >> 1)) : (result >> 1);
                result = 0;
                shift = 0;
                do
                {
                    chunk = polylineChars[index++] - 63;
                    result |= (chunk & 0x1F) << shift;
                    shift += 5;
                }
                while (chunk >= 32 && index < polylineChars.Length);
                // Stops only if the string ended partway through a longitude value; a longitude
                // ending exactly at the last character still yields its point.
                if (index >= polylineChars.Length && chunk >= 32)
                {
                    break;
                }
                currentLng += ((result & 1) == 1) ? (~(result >> 1)) : (result >> 1);
                yield return new Position(Convert.ToDouble(currentLat) / 100000.0, Convert.ToDouble(currentLng) / 100000.0);
            }
        }

        /// <summary>
        /// Position is meaningful only when Status is Success. Other statuses carry the default
        /// position.
        /// </summary>
        public struct GeolocationResult
        {
            public Position Position { get; }

            public GeolocationResultStatus Status { get; }

            public GeolocationResult(GeolocationResultStatus status, Position position = default(Position))
            {
                Status = status;
                Position = position;
            }
        }

        public enum GeolocationResultStatus
        {
            /// <summary>
            /// Failed is zero, so a default GeolocationResult reads as Failed.
            /// </summary>
            Failed = 0,
            Success = 1,
            Unavailable = 2
        }
    }
}
