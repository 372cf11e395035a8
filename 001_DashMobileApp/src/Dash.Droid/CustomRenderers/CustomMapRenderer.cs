/*
 * Draws a RouteMap on a Google map on Android: a polyline along the route coordinates, one marker
 * per custom pin, and a custom info window whose button leads to directions. OnElementChanged
 * copies pins and route from the new element and requests the map; OnMapReady applies settings,
 * the info-window adapter and click handler, enables the my-location layer when permission is
 * granted, then calls DrawMap. DrawMap paints at most once per renderer, guarded by _isDrawn, and
 * a VisibleRegion change retries it if nothing was drawn yet. Markers are matched back to their
 * pins by position, title and snippet, because the native Marker holds no reference to the
 * CustomPin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Dash.Droid.CustomRenderers;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Dash.Common.Localization.Resources;
using View = Android.Views.View;
using Button = Android.Widget.Button;

[assembly: ExportRenderer(typeof(RouteMap), typeof(CustomMapRenderer))]
namespace Dash.Droid.CustomRenderers
{
    /// <summary>
    /// Also acts as the map's info-window adapter, so the map calls GetInfoWindow and
    /// GetInfoContents for a marker whose window opens.
    /// </summary>
    public class CustomMapRenderer
        : Xamarin.Forms.Maps.Android.MapRenderer,
        GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Set after DrawMap first paints and never reset in this class, so DrawMap draws at most
        /// once per renderer instance.
        /// </summary>
        private bool _isDrawn;
        /// <summary>
        /// Copied from the RouteMap in OnElementChanged with null replaced by an empty list, so
        /// DrawMap and GetCustomPin can enumerate without null checks.
        /// </summary>
        private List<CustomPin> _customPins = new List<CustomPin>();
        /// <summary>
        /// Route positions joined into a single polyline in list order.
        /// </summary>
        private List<Position> _routeCoordinates = new List<Position>();

        public CustomMapRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Builds the contents shown inside the default info-window frame; returns null, so the map
        /// falls back to its default contents, when no inflater is available or the marker matches
        /// no custom pin.
        /// </summary>
        public View GetInfoContents(Marker marker)
        {
            if (CrossCurrentActivity.Current.Activity.GetSystemService(
                Context.LayoutInflaterService) is LayoutInflater inflater)
            {
                var customPin = GetCustomPin(marker);
                if (customPin == null)
                {
                    return null;
                }

                var view = inflater.Inflate(
                    Resource.Layout.map_custom_infowindow, null);

                var infoTitle = view.FindViewById<TextView>(Resource.Id.InfoWindowTitle);
                var infoSubtitle = view.FindViewById<TextView>(Resource.Id.InfoWindowSubtitle);
                var infoButton = view.FindViewById<Button>(Resource.Id.InfoWindowButton);

                if (infoTitle != null)
                {
                    infoTitle.Text = string.IsNullOrEmpty(marker.Title) ? LocalizedStrings.UnknownLocation : marker.Title;
                }
                if (infoSubtitle != null)
                {
                    // The subtitle is collapsed (Gone, so it takes no space) when the marker has
                    // no address snippet.
                    if (string.IsNullOrWhiteSpace(marker.Snippet))
                    {
                        infoSubtitle.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        infoSubtitle.Text = marker.Snippet;
                    }
                }
                if (infoButton != null)
                {
                    // The directions button shows only for pins with a maps URL format; its text
                    // stays the generic Directions unless the pin has a label.
                    if (string.IsNullOrWhiteSpace(customPin.GoogleMapsUrlFormat))
                    {
                        infoButton.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        string infoButtonText = LocalizedStrings.Directions;
                        if (!string.IsNullOrWhiteSpace(customPin.Pin.Label))
                        {
                            // Both flags are checked in turn, so a pin flagged Waypoint and
                            // Destination ends up with the destination wording.
                            if (customPin.PinType.HasFlag(CustomPin.Type.Waypoint))
                            {
                                infoButtonText = string.Format(
                                    LocalizedStrings.DirectionsWithWaypointFormat,
                                    customPin.Pin.Label);
                            }
                            if (customPin.PinType.HasFlag(CustomPin.Type.Destination))
                            {
                                infoButtonText = string.Format(
                                    LocalizedStrings.DirectionsToFormat,
                                    customPin.Pin.Label);
                            }
                        }

                        infoButton.Text = infoButtonText;
                        infoButton.SetTextColor(Android.Graphics.Color.White);
                    }
                }

                // Google Maps draws info windows as images, so the button is not clickable by
                // itself; taps on the window are handled in OnInfoWindowClick.
                return view;
            }
            return null;
        }

        /// <summary>
        /// Null keeps the default window frame and makes the map ask GetInfoContents for what goes
        /// inside it.
        /// </summary>
        public View GetInfoWindow(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// The base implementation is not called: the map is stored in NativeMap here and the
        /// element's zoom and scroll flags are applied directly.
        /// </summary>
        protected override async void OnMapReady(GoogleMap googleMap)
        {
            NativeMap = googleMap;
            NativeMap.UiSettings.ZoomControlsEnabled = Map.HasZoomEnabled;
            NativeMap.UiSettings.ScrollGesturesEnabled = Map.HasScrollEnabled;
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            NativeMap.SetInfoWindowAdapter(this);

            // Starts as Unknown, so a failed check leaves the location layer off; the error is
            // logged and reported but drawing still goes ahead.
            var permissionStatus = PermissionStatus.Unknown;
            try
            {
                permissionStatus = await PermissionsAdapter.CheckPermissionStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error checking permissions: " + exception.Message);
                ExceptionHandler.Instance.SendInBackground(exception);
            }

            if (permissionStatus == PermissionStatus.Granted)
            {
                NativeMap.MyLocationEnabled = true;
            }

            // Runs after the permission await with NativeMap set; if a VisibleRegion change
            // already drew the map, this call does nothing.
            DrawMap();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Retry path for drawing: while _isDrawn is false, each VisibleRegion change tries
            // DrawMap again, which does nothing until NativeMap is set.
            if ((e.PropertyName.Equals("VisibleRegion")) && (!_isDrawn))
            {
                DrawMap();
            }
        }

        // The title a pin's marker is drawn with: its label, or the unknown-location text when it has none.
        private static string MarkerTitle(CustomPin customPin) =>
            !string.IsNullOrWhiteSpace(customPin.Pin.Label) ? customPin.Pin.Label : LocalizedStrings.UnknownLocation;

        private void DrawMap()
        {
            if (NativeMap != null && !_isDrawn)
            {
                // Removes any markers, lines and overlays already on the map before the route and
                // pins are added.
                NativeMap.Clear();
                if (_routeCoordinates?.Any() == true)
                {
                    var options = new PolylineOptions();
                    // Route line colour as a packed ARGB integer.
                    options.InvokeColor(0x66FF0000);

                    foreach (var position in _routeCoordinates)
                    {
                        options.Add(new LatLng(position.Latitude, position.Longitude));
                    }
                    NativeMap.AddPolyline(options);
                }

                // Computed once for all pins: when any pin is a destination, pins of no specific
                // type get orange instead of red (see GetMarkerHue).
                var hasDestination = _customPins.Any(p => p.PinType.HasFlag(CustomPin.Type.Destination));
                foreach (CustomPin p in _customPins)
                {
                    var marker = new MarkerOptions();
                    marker.SetPosition(new LatLng(p.Pin.Position.Latitude, p.Pin.Position.Longitude));

                    // Uses the same MarkerTitle helper as GetCustomPin, so the title comparison
                    // there matches what was drawn here.
                    marker.SetTitle(MarkerTitle(p));

                    // The snippet is set only for non-blank addresses; otherwise the marker's
                    // Snippet stays null, and GetCustomPin compares that value with the pin's
                    // Address.
                    if (!string.IsNullOrWhiteSpace(p.Pin.Address))
                    {
                        marker.SetSnippet(p.Pin.Address);
                    }

                    var icon = GetMarkerIcon(p, hasDestination);
                    marker.SetIcon(icon);

                    NativeMap.AddMarker(marker);
                }

                _isDrawn = true;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            // Detaches the click handler when the renderer moves to a new element; OnMapReady
            // attaches it again when the map arrives.
            if ((e.OldElement != null) && (NativeMap != null))
            {
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }

            if (e.NewElement != null)
            {
                if (e.NewElement is RouteMap map)
                {
                    // A new element that is not a RouteMap leaves the previous pin and route lists
                    // in place.
                    _customPins = map.CustomPins ?? new List<CustomPin>();
                    _routeCoordinates = map.RouteCoordinates ?? new List<Position>();
                }

                // Requests the GoogleMap asynchronously; it arrives later in OnMapReady with this
                // renderer as the callback.
                Control.GetMapAsync(this);
            }
        }

        /// <summary>
        /// Opens the pin's maps URL with an ACTION_VIEW intent so the system picks the app that
        /// handles it; a URL lookup that throws is reported and treated as empty, so nothing opens.
        /// </summary>
        private async void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetCustomPin(e.Marker);
            if (customPin != null)
            {
                var googleMapsUrl = string.Empty;
                try
                {
                    googleMapsUrl = await customPin.GetGoogleMapsUrl();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Instance.SendInBackground(ex);
                }

                if (!string.IsNullOrWhiteSpace(googleMapsUrl))
                {
                    var url = Android.Net.Uri.Parse(googleMapsUrl);
                    var intent = new Intent(Intent.ActionView, url);
                    intent.AddFlags(ActivityFlags.NewTask);
                    CrossCurrentActivity.Current.Activity.StartActivity(intent);
                }
            }
        }

        /// <summary>
        /// Finds the pin a marker came from: both coordinates must lie within 0.05 degrees, and
        /// title and snippet must equal what DrawMap set. For example, a marker at latitude 51.50
        /// matches a pin at 51.53 (difference 0.03) but not one at 51.56. The first pin that passes
        /// all checks is returned.
        /// </summary>
        private CustomPin GetCustomPin(Marker marker)
        {
            return _customPins.FirstOrDefault(
                cp =>
                {
                    if (Math.Abs(marker.Position.Latitude - cp.Pin.Position.Latitude) < 0.05)
                    {
                        if (Math.Abs(marker.Position.Longitude - cp.Pin.Position.Longitude) < 0.05)
                        {
                            return (marker.Title == MarkerTitle(cp)) && (marker.Snippet == cp.Pin.Address);
                        }
                    }
                    return false;
                });
        }

        /// <summary>
        /// Prefers the pin's own drawable: ImageName with any ".png" removed, ignoring case, is
        /// looked up as a drawable in the app package, so "Stop.PNG" becomes "Stop". With no name,
        /// or a lookup that throws, a default marker tinted by GetMarkerHue is used.
        /// </summary>
        private BitmapDescriptor GetMarkerIcon(CustomPin customPin, bool mapContainsDestinationPin)
        {
            BitmapDescriptor icon = null;
            var pinType = customPin?.PinType ?? CustomPin.Type.Unknown;
            if (!string.IsNullOrEmpty(customPin?.ImageName))
            {
                try
                {
                    icon = BitmapDescriptorFactory.FromResource(
                        Resources.GetIdentifier(
                            customPin.ImageName.Replace(".png", string.Empty, StringComparison.OrdinalIgnoreCase),
                            "drawable",
                            CrossCurrentActivity.Current.Activity.PackageName));
                }
                catch (Exception ex)
                {
                    icon = null;
                    Console.WriteLine(ex.Message);
                }
            }

            if (icon == null)
            {
                icon = BitmapDescriptorFactory.DefaultMarker(GetMarkerHue(mapContainsDestinationPin, pinType));
            }

            return icon;
        }

        /// <summary>
        /// Rules are checked in order: exactly Destination gives red, the Origin flag green, the
        /// Waypoint flag orange, and anything else is orange when the map has a destination, red
        /// otherwise. The first test is an equality, so Destination combined with Waypoint gives
        /// orange and Destination with Origin gives green.
        /// </summary>
        private static float GetMarkerHue(bool mapContainsDestinationPin, CustomPin.Type pinType)
        {
            if(pinType == CustomPin.Type.Destination)
            {
                return BitmapDescriptorFactory.HueRed;
            }

            if (pinType.HasFlag(CustomPin.Type.Origin))
            {
                return BitmapDescriptorFactory.HueGreen;
            }

            if (pinType.HasFlag(CustomPin.Type.Waypoint))
            {
                return BitmapDescriptorFactory.HueOrange;
            }

            return mapContainsDestinationPin ? BitmapDescriptorFactory.HueOrange : BitmapDescriptorFactory.HueRed;
        }
    }
}
