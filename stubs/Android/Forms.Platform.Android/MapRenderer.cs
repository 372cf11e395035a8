// Stand-in for Xamarin.Forms.Maps.Android.MapRenderer (not served here): the map view of a Forms Map. As in Forms,
// the renderer asks for the Google map when it gets its element; the map arrives in OnMapReady on the main thread.
using System.ComponentModel;
using Android.Content;
using Android.Gms.Maps;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        protected GoogleMap NativeMap;

        public MapRenderer(Context context)
            : base(context)
        {
        }

        protected Map Map => Element;

        protected override MapView CreateNativeControl() => new MapView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            var mapView = CreateNativeControl();
            mapView.OnCreate(null);
            mapView.OnResume();
            SetNativeControl(mapView);
            Control.GetMapAsync(this);
        }

        /// <summary>
        /// Only zoom controls, scroll gestures and the location layer are set here; the Forms
        /// renderer also applies the map type, pins and region.
        /// </summary>
        protected virtual void OnMapReady(GoogleMap map)
        {
            if (map == null || Map == null)
                return;
            map.UiSettings.ZoomControlsEnabled = Map.HasZoomEnabled;
            map.UiSettings.ScrollGesturesEnabled = Map.HasScrollEnabled;
            map.MyLocationEnabled = Map.IsShowingUser;
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            OnMapReady(map);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (NativeMap == null || Map == null)
                return;
            // Other Map properties, such as pins or map type, are not followed here, unlike in
            // Forms.
            if (e.PropertyName == Map.HasZoomEnabledProperty.PropertyName)
                NativeMap.UiSettings.ZoomControlsEnabled = Map.HasZoomEnabled;
            else if (e.PropertyName == Map.HasScrollEnabledProperty.PropertyName)
                NativeMap.UiSettings.ScrollGesturesEnabled = Map.HasScrollEnabled;
            else if (e.PropertyName == Map.IsShowingUserProperty.PropertyName)
                NativeMap.MyLocationEnabled = Map.IsShowingUser;
        }
    }
}
