/*
 * Shows a pull-to-refresh list of locations. With no array passed in, the page is the root list;
 * otherwise it shows the given locations. Each row shows a name, an address and a formatted phone
 * number, and the address and phone are hidden when empty. Tapping a row clears the selection and
 * asks the view model to view that location. Disposing the page disposes the view model it
 * created.
 */
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Util;
using System;
using Xamarin.Forms;
using ListView = Xamarin.Forms.ListView;

namespace Dash.Forms.Views
{
    public sealed class LocationsPage : BaseBackNavBarContentPage, IDisposable
    {
        /// <summary>
        /// This public static flag is reset to false whenever any instance appears. This class
        /// never sets it to true.
        /// </summary>
        public static bool LocationsPageIsBusy;

        private readonly LocationsViewModel _viewModel;
        /// <summary>
        /// Inverts the null-or-empty test, so a label is visible only when its bound string has
        /// text.
        /// </summary>
        private readonly IValueConverter _stringIsNotNullOrEmptyConverter = new InverseConverter(new StringIsNullOrEmptyConverter());
        /// <summary>
        /// Wraps FormatPhoneNumber so a binding can turn a whole location into display text.
        /// </summary>
        private readonly IValueConverter _phoneFormatterConverter = new FuncConverter<BaseLocation, string>(FormatPhoneNumber);
        private readonly ListView _locationsListView;
        private readonly bool _isRoot;

        private bool _disposedValue;

        public LocationsPage(string title, int selectedIndex, ILocation[] locations = null) : base(title, selectedIndex)
        {
            // A null array marks this page as the root list. The view model is told which kind of
            // page it is, and only the root page records a screen view.
            _isRoot = locations == null;
            _viewModel = new LocationsViewModel(Navigation, locations, _isRoot);

            BindingContext = _viewModel;

            NavigationBar.IconContainer.IsVisible = false;

            _locationsListView = new ListView(ListViewCachingStrategy.RetainElement)
            {
                ItemTemplate = new DataTemplate(CreateCell),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                RefreshCommand = _viewModel.RefreshCommand
            };

            var mainLayout = new StackLayout
            {
                Spacing = 0,
                Children = { _locationsListView }
            };

            MainView.Content = mainLayout;

            // The two-way binding lets the ListView set IsRefreshing when the user pulls down, and
            // lets the view model turn the spinner off.
            _locationsListView.SetBinding(ListView.IsRefreshingProperty, nameof(LocationsViewModel.IsRefreshing), BindingMode.TwoWay);
            _locationsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(LocationsViewModel.LocationsList));

            _locationsListView.ItemTapped += LocationsListView_ItemTapped;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LocationsPageIsBusy = false;
            if (_isRoot)
            {
                AnalyticsTracker.Instance.TrackScreenView(LocalizedStrings.CompanyLocations);
            }
        }

        private async void LocationsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (_locationsListView != null)
            {
                _locationsListView.SelectedItem = null;
            }

            // Items that are not ILocation are ignored after the selection is cleared.
            if (e.Item is ILocation location)
            {
                await _viewModel.ViewLocationAsync(location);
            }
        }

        private Cell CreateCell()
        {
            var cell = new LocationCell
            {
                BindingContext = _viewModel.LocationsList
            };

            cell.NameLabel.SetBinding(Label.TextProperty, nameof(BaseLocation.Name), BindingMode.TwoWay);
            cell.AddressLabel.SetBinding(Label.TextProperty, nameof(BaseLocation.FullAddress), BindingMode.TwoWay);
            cell.AddressLabel.SetBinding(Label.IsVisibleProperty, nameof(BaseLocation.FullAddress), BindingMode.TwoWay, _stringIsNotNullOrEmptyConverter);

            // The phone label binds to the whole row item (SelfPath) because formatting needs both
            // Phone and Country. Its visibility still depends on Phone alone.
            cell.PhoneLabel.SetBinding(Label.TextProperty, Binding.SelfPath, BindingMode.TwoWay, _phoneFormatterConverter);
            cell.PhoneLabel.SetBinding(Label.IsVisibleProperty, nameof(BaseLocation.Phone), BindingMode.TwoWay, _stringIsNotNullOrEmptyConverter);

            return cell;
        }

        private static string FormatPhoneNumber(BaseLocation location)
        {
            // Returning an empty string keeps the label blank when there is no item.
            if (location == null)
            {
                return string.Empty;
            }

            return ContactTravelAdvisorService.Instance.FormatPhoneNumber(location.Phone, location.Country);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _viewModel?.Dispose();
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
