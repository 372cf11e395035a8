/*
 * Lists a user's previous trips and opens a trip's detail when it is tapped. A
 * PreviousTripsViewModel is built from the page's Navigation and the user id and becomes the
 * BindingContext. A spinner above the list shows while the view model is busy, and the list fills
 * from its TripsList. Tapping a row runs the view model's detail command and clears the highlight.
 * Disappearing is passed on to the view model, and disposing the page disposes the view model
 * once.
 */
using System;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Trip = Dash.Data.Models.Dto.Trip;

namespace Dash.Forms.Views
{
    public sealed class PreviousTripsPage : BaseBackNavBarContentPage, IDisposable
    {
        private readonly PreviousTripsViewModel _previousTripsVm;
        private readonly ListView _tripsListView;

        private bool _disposedValue = false;

        public PreviousTripsPage(string pageTitle, int selectedIndex, string userId) : base(pageTitle, selectedIndex)
        {
            // Receives this page's Navigation, so any navigation the view model does starts from
            // this page.
            _previousTripsVm = new PreviousTripsViewModel(Navigation, userId);
            BindingContext = _previousTripsVm;

            var spinner = new ActivityIndicator();

            // Uneven rows let each trip cell take its own height.
            _tripsListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(CreateCell),
                BackgroundColor = Styles.PearlColor,
                BindingContext = _previousTripsVm
            };

            var stack = new StackLayout()
            {
                Padding = new Thickness(0,5,0,0),
                Children = { spinner, _tripsListView },
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Styles.PearlColor,
            };

            MainView.Content = stack;

            // Binding path resolves against the view model's TripsList.
            _tripsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "TripsList");
            _tripsListView.ItemTapped += TripCellTapped;

            // Visibility and running state both follow IsBusy, so the spinner is hidden and
            // stopped together.
            spinner.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            spinner.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
        }

        private void TripCellTapped(object sender, ItemTappedEventArgs e)
        {
            // Guards against a null event or item; the command only ever gets a real trip.
            if (e?.Item != null)
            {
                _previousTripsVm.NavigateToDetailCommand.Execute(e.Item);
            }
            // Cleared on every tap, null or not, so the tapped row does not stay highlighted.
            _tripsListView.SelectedItem = null;
        }

        private Cell CreateCell()
        {
            // The ListView swaps this context for each trip, so the bindings below resolve on Trip
            // property names.
            var cell = new SimpleTripCell()
            {
                BindingContext = _previousTripsVm.TripsList
            };
            cell.DetailLbl.SetBinding(Label.TextProperty, nameof(Trip.Description));
            cell.TitleLbl.SetBinding(Label.TextProperty, nameof(Trip.Title));
            cell.DateLbl.SetBinding(Label.TextProperty, nameof(Trip.FormattedDate));
            cell.Icon.SetBinding(CachedImage.SourceProperty, nameof(Trip.Icon));

            return cell;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Dash.Util.AnalyticsTracker.Instance.TrackScreenView("Previous Trips", @"C:\TFS04\Dash\DashMobile.App\Dash_DEV\Dash.Forms\Views\PreviousTripsPage.cs");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _previousTripsVm?.OnDisappearing();
        }

        /// <summary>
        /// _disposedValue makes repeat calls do nothing; with disposing false only the flag is set,
        /// and only the public Dispose calls this, always with true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _previousTripsVm?.Dispose();
                }
                _disposedValue = true;
            }
        }

        /// <summary>
        /// The page never calls this itself; whoever holds the page must call it to dispose the
        /// view model.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }

    }
}
