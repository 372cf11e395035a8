// Stand-in for Xamarin.Forms.Maps: the map view (region, pins, user location flag), positions, spans and distances.
// Nothing is drawn: stubs/Android's MapRenderer (or the host) shows what the map holds.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
        public static readonly BindableProperty HasScrollEnabledProperty = BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);
        public static readonly BindableProperty HasZoomEnabledProperty = BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();

        public Map()
        {
            pins.CollectionChanged += (sender, e) =>
            {
                // New pins are accepted whatever their Label; Xamarin.Forms.Maps throws an
                // ArgumentException when a pin with a null Label is added to Pins.
                if (e.NewItems != null)
                    foreach (Pin pin in e.NewItems)
                        AddLogicalChild(pin);
                if (e.OldItems != null)
                    foreach (Pin pin in e.OldItems)
                        RemoveLogicalChild(pin);
            };
        }

        public Map(MapSpan region) : this()
        {
            VisibleRegion = region ?? throw new ArgumentNullException(nameof(region));
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool HasScrollEnabled
        {
            get => (bool)GetValue(HasScrollEnabledProperty);
            set => SetValue(HasScrollEnabledProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        public IList<Pin> Pins => pins;

        public MapSpan VisibleRegion { get; private set; }

        internal override IEnumerable<Element> ScreenChildren => pins.ToList();
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult,
    }

    public class Pin : Element
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), null);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public override bool Equals(object obj) =>
            obj is Pin other && Type == other.Type && Position == other.Position && Label == other.Label && Address == other.Address;

        public override int GetHashCode() => HashCode.Combine(Type, Position, Label, Address);

        public static bool operator ==(Pin left, Pin right) => ReferenceEquals(left, right) || (left is object && left.Equals(right));

        public static bool operator !=(Pin left, Pin right) => !(left == right);
    }

    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000;

        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public sealed class MapSpan
    {
        const double EarthCircumferenceKm = 40075.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.99e-6), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.99e-6), 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitude = 2 * radius.Kilometers / EarthCircumferenceKm * 360;
            var longitude = latitude / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, latitude, longitude);
        }
    }
}
