// Stand-in for Xamarin.GooglePlayServices.Maps (not served here): a map that keeps the markers and settings the app
// gives it and draws nothing. The map is handed to its callback on the main thread, as Google's MapView does. The
// markers are open to the host, which shows them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Phone;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; }

        public bool ScrollGesturesEnabled { get; set; } = true;
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        readonly List<Model.Marker> markers = new List<Model.Marker>();

        internal GoogleMap()
        {
        }

        public interface IInfoWindowAdapter
        {
            View GetInfoContents(Model.Marker marker);

            View GetInfoWindow(Model.Marker marker);
        }

        /// <summary>
        /// The Marker of these arguments has no setter and nothing sets it, so it is always null in
        /// this stub, unlike Xamarin's bindings, which carry the clicked marker.
        /// </summary>
        public sealed class InfoWindowClickEventArgs : EventArgs
        {
            public Model.Marker Marker { get; }
        }

        /// <summary>
        /// Nothing in this stub ever raises this event, while Google's map raises it when a
        /// marker's info window is tapped.
        /// </summary>
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public UiSettings UiSettings { get; } = new UiSettings();

        public bool MyLocationEnabled { get; set; }

        public IReadOnlyList<Model.Marker> Markers => markers.ToArray();

        /// <summary>
        /// The adapter is dropped here; Google's map uses it to build the info windows it shows for
        /// markers.
        /// </summary>
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter)
        {
        }

        public void Clear() => markers.Clear();

        public Model.Marker AddMarker(Model.MarkerOptions options)
        {
            var marker = new Model.Marker(this, options);
            markers.Add(marker);
            return marker;
        }

        public Model.Polyline AddPolyline(Model.PolylineOptions options) => new Model.Polyline();

        internal void Remove(Model.Marker marker) => markers.Remove(marker);
    }

    public class MapView : FrameLayout
    {
        GoogleMap map;

        public MapView(Context context)
            : base(context)
        {
        }

        // The map this view hands to its callbacks (null until one asks for it); open to the host, which reads it.
        public GoogleMap Map => map;

        /// <summary>
        /// This lifecycle call does nothing in this stub, while Google's MapView needs it forwarded
        /// from the host to work.
        /// </summary>
        public void OnCreate(Bundle savedInstanceState)
        {
        }

        public void OnResume()
        {
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            map ??= new GoogleMap();
            var ready = map;
            MainQueue.Post(() => callback.OnMapReady(ready));
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => $"lat/lng: ({Latitude},{Longitude})";
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(string description)
        {
            Description = description;
        }

        internal string Description { get; }

        public override string ToString() => Description;
    }

    public static class BitmapDescriptorFactory
    {
        public const float HueRed = 0f;
        public const float HueOrange = 30f;
        public const float HueGreen = 120f;

        // Google throws later for an id that names no image; here it throws at once.
        public static BitmapDescriptor FromResource(int resourceId)
        {
            var bitmap = Android.Graphics.Bitmap.FromResource(resourceId);
            if (bitmap == null)
                throw new ArgumentException("Failed to decode image. The provided image must be a Bitmap.");
            return new BitmapDescriptor(bitmap.Name);
        }

        public static BitmapDescriptor DefaultMarker() => DefaultMarker(HueRed);

        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor("marker hue " + hue);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public string Title { get; private set; }

        public string Snippet { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Id = "m" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public string Id { get; }

        public LatLng Position { get; set; }

        public string Title { get; set; }

        public string Snippet { get; set; }

        public BitmapDescriptor Icon { get; }

        public void Remove() => map.Remove(this);
    }

    // Nothing draws or reads a polyline: its points and colour are not kept.
    public sealed class PolylineOptions : Java.Lang.Object
    {
        public PolylineOptions InvokeColor(int color) => this;

        public PolylineOptions Add(params LatLng[] points) => this;
    }

    public sealed class Polyline : Java.Lang.Object
    {
        internal Polyline()
        {
        }
    }
}
