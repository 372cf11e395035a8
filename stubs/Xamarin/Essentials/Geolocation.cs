// Stand-in for Xamarin.Essentials.Geolocation: the phone's position comes from PhoneState.Latitude/Longitude.
using System;
using System.Threading;
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Here());

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            // The request's accuracy and timeout are ignored and no location permission is asked
            // for, unlike Xamarin.Essentials. The result is always the phone's set coordinates.
            return Task.FromResult(Here());
        }

        static Location Here() => new Location(PhoneState.Latitude, PhoneState.Longitude) { Timestamp = DateTimeOffset.UtcNow };
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best,
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }
}
