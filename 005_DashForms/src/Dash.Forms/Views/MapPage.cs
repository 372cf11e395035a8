/*
 * Shows a map inside a back-navigable page in one of two forms: a route from an origin to a
 * destination with optional stops, or a single location with optional stops. Each constructor
 * picks a map center and radius, then fills the map's CustomPins from Place values through
 * CreateCustomPin. Each pin can carry Google and Apple map link formats. On iOS both constructors
 * also call AddMapOptions, which lays an Apple Maps / Google Maps option bar over the top of the
 * map in the same grid cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.Models;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Dash.Forms.Views
{
    public class MapPage : BaseBackContentPage
    {
        /// <summary>
        /// Lower bound on the visible radius. The upper bound applies only when the location
        /// constructor picks a radius from stop distances.
        /// </summary>
        private const double MIN_RADIUS_IN_METERS = 1000;
        private const double MAX_RADIUS_IN_METERS = 5000;

        public MapPage(string title, Place origin, Place destination, IEnumerable<Position> routeCoordinates, Place[] places)
            : base(title)
        {
            NavigationBar.IconContainer.IsVisible = false;
            // The span centers on the midpoint, so 0.6 of the full distance reaches each endpoint
            // with some margin; the distance is treated as meters. Example: points 4000 m apart
            // give 2400 m, while points 1000 m apart give 600, which is raised to 1000.
            double mapRadius = Math.Max(Mapping.DistanceBetweenPoints(origin.Position, destination.Position) * .6, MIN_RADIUS_IN_METERS);
            RouteMap routeMap = new RouteMap(MapSpan.FromCenterAndRadius(Mapping.GetMidpoint(origin.Position, destination.Position), Distance.FromMeters(mapRadius)))
            {
                IsShowingUser = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RouteCoordinates = new List<Position>(routeCoordinates)
            };

            // A hidden place gets no pin. The origin pin carries no link formats.
            if (origin.Visibility)
            {
                routeMap.CustomPins.Add(CreateCustomPin(origin));
            }

            // Stops alone are enough to build the links, because each stop pin extends the
            // destination link even when the destination pin is hidden.
            bool hasStops = places != null && places.Any();
            if (destination.Visibility || hasStops)
            {
                // With no address the destination falls back to its comma-separated coordinates.
                // An address is URL-encoded so spaces and symbols survive as a query value.
                string encodedDestination = string.IsNullOrEmpty(destination.Address) ? destination.Position.ToCommaSeparatedString() : WebUtility.UrlEncode(destination.Address);
                string encodedOrigin = origin.Position.ToCommaSeparatedString();
                string googleMapsFormat = "https://www.google.com/maps/dir/?api=1&origin=" + encodedOrigin + "&destination=" + encodedDestination + "&travelmode=driving";
                string appleMapsFormat = "https://maps.apple.com/?t=m&saddr=" + encodedOrigin + "&daddr=" + encodedDestination + "&dirflag=d";
                if (destination.Visibility)
                {
                    routeMap.CustomPins.Add(CreateCustomPin(destination, googleMapsFormat, appleMapsFormat));
                }

                if (hasStops)
                {
                    foreach (Place place in places)
                    {
                        string placeAddress = WebUtility.UrlEncode(place.Address);
                        string placeId = place.Id;
                        // Each stop's Google link is the route link plus that stop as a waypoint,
                        // given by address and place id. Stop pins get no Apple format.
                        string newFormat = googleMapsFormat + "&waypoints=" + placeAddress + "&waypoint_place_ids=" + placeId;
                        routeMap.CustomPins.Add(CreateCustomPin(place, newFormat));
                    }
                }
            }

            Grid container = new Grid();
            container.Children.Add(routeMap, 0, 0);
            if (Device.RuntimePlatform == Device.iOS)
            {
                // These iOS bar links use plain coordinates for both ends, unlike the pin links,
                // which prefer the destination address.
                Uri appleUri = new Uri($"http://maps.apple.com/?saddr={origin.Position.ToCommaSeparatedString()}&daddr={destination.Position.ToCommaSeparatedString()}&dirflg=d");
                Uri googleUri = new Uri($"https://www.google.com/maps/dir/?api=1&origin={origin.Position.ToCommaSeparatedString()}&destination={destination.Position.ToCommaSeparatedString()}");
                AddMapOptions(container, appleUri, googleUri);
            }

            MainView.Content = container;
        }

        public MapPage(string title, Place location, Place[] places = null) : base(title)
        {
            NavigationBar.IconContainer.IsVisible = false;
            bool hasStops = places != null && places.Any();
            // Starts at the minimum, so a location without stops shows a 1000 m radius.
            double mapRadius = MIN_RADIUS_IN_METERS;
            if (hasStops)
            {
                // Distances to the stops are sorted and filtered to the 1000–5000 m range, and the
                // last one, the largest in range, is taken. If none is in range the result is 0,
                // which Max raises back to 1000. Example: stops at 800, 2500 and 7000 m give 2500
                // m.
                mapRadius = Math.Max(
                    places
                        .Select(p => Mapping.DistanceBetweenPoints(location.Position, p.Position))
                        .OrderBy(dist => dist)
                        .ToArray()
                        .Where(dist =>
                            dist >= MIN_RADIUS_IN_METERS &&
                            dist <= MAX_RADIUS_IN_METERS)
                        .LastOrDefault(),
                    mapRadius);
            }

            RouteMap routeMap = new RouteMap(MapSpan.FromCenterAndRadius(location.Position, Distance.FromMeters(mapRadius)))
            {
                IsShowingUser = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            if (location.Visibility)
            {
                string destination = string.IsNullOrEmpty(location.Address) ? location.Position.ToCommaSeparatedString() : WebUtility.UrlEncode(location.Address);
                string googleMapsFormat = "https://www.google.com/maps/dir/?api=1&destination=" + destination + "&travelmode=driving";
                string appleMapsFormat = "https://maps.apple.com/?t=m&daddr=" + destination + "&dirflag=d";
                routeMap.CustomPins.Add(CreateCustomPin(location, googleMapsFormat, appleMapsFormat));
            }

            if (hasStops)
            {
                foreach (Place stop in places)
                {
                    // Stop pins get fixed format strings that still hold a {0} placeholder, not a
                    // filled-in destination.
                    string googleMapsFormat = "https://www.google.com/maps/dir/?api=1&destination={0}&travelmode=driving";
                    string appleMapsFormat = "https://maps.apple.com/?t=m&daddr={0}&dirflag=d";
                    routeMap.CustomPins.Add(CreateCustomPin(stop, googleMapsFormat, appleMapsFormat));
                }
            }

            Grid container = new Grid();
            container.Children.Add(routeMap, 0, 0);
            if (Device.RuntimePlatform == Device.iOS)
            {
                Uri appleUri, googleUri;
                if (location.Visibility)
                {
                    // Coordinates stand in for an address that is empty or only whitespace, and
                    // the page title stands in for an empty name in the Apple query.
                    string encodedAddress = !string.IsNullOrWhiteSpace(location.Address) ? WebUtility.UrlEncode(location.Address) : location.Position.ToCommaSeparatedString();
                    string encodedName = !string.IsNullOrEmpty(location.Name) ? WebUtility.UrlEncode(location.Name) : WebUtility.UrlEncode(title);
                    appleUri = new Uri($"http://maps.apple.com/?ll={location.Position.Latitude},{location.Position.Longitude}&q={encodedName}");
                    googleUri = new Uri($"https://www.google.com/maps/search/?api=1&query=" + encodedAddress);
                }
                else
                {
                    // For a hidden location the links only center a map on its coordinates, with
                    // no search term and no label.
                    string appleUriString = $"http://maps.apple.com/?ll={location.Position.Latitude},{location.Position.Longitude}";
                    string googleUriString = $"https://www.google.com/maps/@?api=1&map_action=map&center={location.Position.Latitude},{location.Position.Longitude}";
                    appleUri = new Uri(appleUriString);
                    googleUri = new Uri(googleUriString);
                }

                AddMapOptions(container, appleUri, googleUri);
            }

            MainView.Content = container;
        }

        /// <summary>
        /// Copies the position, name, address, id and pin type from the place. Formats that are
        /// left out stay null, so such a pin carries no links.
        /// </summary>
        private static CustomPin CreateCustomPin(Place place, string googleMapUrlFormat = null, string appleMapsUrlFormat = null)
        {
            return new CustomPin()
            {
                Pin = new Pin()
                {
                    Position = place.Position,
                    Label = place.Name,
                    Type = PinType.Generic,
                    Address = place.Address
                },
                GoogleMapsUrlFormat = googleMapUrlFormat,
                AppleMapsUrlFormat = appleMapsUrlFormat,
                Id = place.Id,
                PinType = place.PinType
            };
        }

        /// <summary>
        /// Builds a horizontal bar of two tappable labels and adds it to grid cell (0,0) after the
        /// map. It is therefore drawn over the map's top edge rather than taking its own row. The
        /// Apple label opens its URI through the Xamarin.Essentials Launcher. The Google label
        /// wraps its URI in a Launchable and passes it to AppLauncher together with Navigation.
        /// </summary>
        private void AddMapOptions(Grid container, Uri appleMapsUri, Uri googleMapsUri)
        {
            Label appleMapOptionLabel = new Label()
            {
                Text = LocalizedStrings.AppleMaps,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.MapOptionLabelStyle
            };
            appleMapOptionLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async obj => await Launcher.OpenAsync(appleMapsUri))
            });

            Label googleMapOptionLabel = new Label()
            {
                Text = LocalizedStrings.GoogleMaps,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.MapOptionLabelStyle
            };
            googleMapOptionLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async obj =>
                {
                    Launchable googleMapsApp = new Launchable(LocalizedStrings.GoogleMaps, "", "", googleMapsUri.AbsoluteUri, "");
                    await AppLauncher.LaunchAsync(Navigation, googleMapsApp, true);
                })
            });

            StackLayout navigationOptions = new StackLayout()
            {
                Children = { appleMapOptionLabel, googleMapOptionLabel },
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromRgb(252, 246, 237),
                Padding = new Thickness(0, 10, 0, 10)
            };

            container.Children.Add(navigationOptions, 0, 0);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Map");
        }
    }
}
