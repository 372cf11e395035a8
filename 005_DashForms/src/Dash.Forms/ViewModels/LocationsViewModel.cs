/*
 * Backs a list of office locations that can nest. The root instance loads its locations through
 * DataSyncManager and DataCache; child instances show the array they are given. Selecting a
 * location with children pushes another LocationsPage for them. Otherwise the location is placed
 * by stored coordinates, or by geocoding its address, and a map opens with its pin plus preferred
 * hotels within NEARBY_DISTANCE_METERS. Each load replaces the CancellationTokenSource, which is
 * cancelled when the page disappears. A static busy flag on LocationsPage blocks overlapping
 * selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.Models;
using Dash.Forms.Views;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using static Dash.Forms.Helpers.Mapping;

namespace Dash.Forms.ViewModels
{
    public sealed class LocationsViewModel : BaseViewModel, IDisposable
    {
        private readonly INavigation _navigation;
        /// <summary>
        /// Only the root instance loads data and allows refresh.
        /// </summary>
        private readonly bool _isRoot;
        private const double NEARBY_DISTANCE_METERS = 160934; // 160934 equiv 100 miles
        /// <summary>
        /// Replaced on every load and set to null once cancelled.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _isRefreshing;
        private bool _disposedValue;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public ObservableRangeCollection<ILocation> LocationsList { get; } = new ObservableRangeCollection<ILocation>();

        public LocationsViewModel(INavigation navigation, ILocation[] locations, bool isRoot)
        {
            _navigation = navigation;
            _isRoot = isRoot;

            if (isRoot)
            {
                // Not awaited: the constructor returns while loading continues, and IsRefreshing
                // stays true meanwhile.
                LoadLocationsAsync();
            }
            else if (locations?.Length > 0)
            {
                // A non-root instance given a null or empty array keeps an empty list.
                LocationsList.Reset(locations);
            }

            RefreshCommand = new Command(ExecuteRefresh, CanExecuteRefresh);
        }

        public ICommand RefreshCommand { get; }

        private void ExecuteRefresh(object arg)
        {
            LoadLocationsAsync(DataSourceOptions.Remote);
        }

        private bool CanExecuteRefresh(object arg)
        {
            // Refresh is enabled only on the root and only while no load is running.
            return !IsRefreshing && _isRoot;
        }

        private async Task LoadLocationsAsync(DataSourceOptions dataSourceOptions = DataSourceOptions.Any)
        {
            IsRefreshing = true;

            try
            {
                if (_isRoot == true)
                {
                    // Cancels any earlier load before starting a new one, so a refresh supersedes
                    // a pending request.
                    ResetLoadingToken();

                    await DataSyncManager.GetOfficeLocationsAsync(_cts.Token, dataSourceOptions);
                    var locations = DataCache.Instance.OfficeLocations?.Locations;
                    // If the cache has no locations, the current list is left unchanged.
                    if (locations != null)
                    {
                        LocationsList.Reset(locations);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }
            finally
            {
                IsRefreshing = false;
            }
        }
        public async Task ViewLocationAsync(ILocation location)
        {
            if (location == null)
                return;

            // The flag is static, so one pending selection on any LocationsPage blocks all others.
            if (LocationsPage.LocationsPageIsBusy)
                return;
            LocationsPage.LocationsPageIsBusy = true;

            // Groups open a nested page under the More tab.
            if (location.HasChildren())
            {
                await Navigator.PushPageAsync(_navigation, new LocationsPage(location.Name, Navigator.TabIndex.More, location.Locations));
            }
            else
            {
                var geolocationResult = await GeolocateLocationAsync(location);

                // Statuses other than Success and Failed show nothing.
                if (geolocationResult.Status == GeolocationResultStatus.Success)
                {
                    await DisplayLocationOnMapWithNearbyPreferredHotels(location, geolocationResult.Position);
                }
                else if (geolocationResult.Status == GeolocationResultStatus.Failed)
                {
                    await AlertAdapter.DisplayAlertAsync(Common.Localization.Resources.LocalizedStrings.UnknownLocation);
                }
            }
            LocationsPage.LocationsPageIsBusy = false;
        }

        private async Task DisplayLocationOnMapWithNearbyPreferredHotels(ILocation location, Position coordinates)
        {
#pragma warning disable CS0618
            var place = new Place(coordinates, location.Name, location.FullAddress, null, CustomPin.Type.CompanyLocation, true);
#pragma warning restore CS0618
            // A null hotel response becomes an empty array, so the map always receives an array.
            var nearbyHotels = (await GetNearbyPreferredHotels(coordinates))?.ToArray() ?? new Place[0];
            await Navigator.PushPageAsync(_navigation, new MapPage(location.Name, place, nearbyHotels));
        }

        private static async Task<GeolocationResult> GeolocateLocationAsync(ILocation location)
        {
            // Stored coordinates are used only when both latitude and longitude are present.
            if (location.Latitude.HasValue && location.Longitude.HasValue)
            {
                return new GeolocationResult(GeolocationResultStatus.Success, new Position(location.Latitude.Value, location.Longitude.Value));
            }

            // Null parts become empty strings. For example, a null AddressLine2, "Denver", "CO",
            // "80202" and "US" give ", Denver, CO, 80202, US". AddressLine1 is passed to the
            // geocoder separately.
            var address = string.Join(", ", location.AddressLine2, location.City, location.State, location.PostalCode, location.Country);
            return await Mapping.GeocodeAddressAsync(location.Name, location.AddressLine1, address);
        }

        private static async Task<IEnumerable<Place>> GetNearbyPreferredHotels(Position coordinates)
        {
            // Uses CancellationToken.None, so leaving the page does not cancel this request.
            var hotelsResponse = await DataLayer.Instance.GetPreferredHotelsAsync(CancellationToken.None);
            // Hotels missing either coordinate are dropped. A hotel is kept only if its distance
            // is below 160934, so 50000 is kept and 200000 is not.
            return hotelsResponse?.Locations?
#pragma warning disable CS0618
                .Where(hotel => hotel.Latitude.HasValue && hotel.Longitude.HasValue && Mapping.DistanceBetweenPoints(coordinates, new Position(hotel.Latitude.Value, hotel.Longitude.Value)) < NEARBY_DISTANCE_METERS)
                .Select(ph => new Place(new Position(ph.Latitude.Value, ph.Longitude.Value), ph.Name, ph.FullAddress, null, CustomPin.Type.Hotel, true));
#pragma warning restore CS0618
        }

        public void OnDisappearing()
        {
            CancelLoadingToken();
        }

        private void CancelLoadingToken()
        {
            try
            {
                // Cancel comes before Dispose. An ObjectDisposedException from a source already
                // disposed is caught. The field is cleared in finally, so the next reset starts
                // fresh.
                _cts?.Cancel();
                _cts?.Dispose();
            }
            catch (ObjectDisposedException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                _cts = null;
            }
        }

        private void ResetLoadingToken()
        {
            CancelLoadingToken();
            _cts = new CancellationTokenSource();
        }

        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Disposes the current source without cancelling it first.
                    _cts?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
