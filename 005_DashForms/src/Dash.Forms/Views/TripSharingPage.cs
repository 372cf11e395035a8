/*
 * Shows the user's trip shares grouped by a key, under a header that explains sharing and offers a
 * button to create a new share. Tapping a share that is editable opens it in `ShareMyTripsPage`;
 * other shares only lose their selection highlight. Shares are loaded each time the page appears,
 * and the view model's `IsBusy` drives the list's refresh indicator.
 */
using System;
using System.Linq;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Templates;
using Dash.Util;
using Xamarin.Forms;
using Resources = Dash.Common.Localization.Resources.LocalizedStrings;
using ViewModels = Dash.Forms.ViewModels;

namespace Dash.Forms.Views
{
    public class TripSharingPage : BaseBackNavBarContentPage
    {
        private readonly ViewModels.TripSharingPageViewModel _tripSharingVm;

        private IValueConverter _textConverter;

        /// <summary>
        /// The uppercase converter is created on first use and cached in `_textConverter`.
        /// </summary>
        private IValueConverter TextConverter => _textConverter ?? (_textConverter = new TextUppercaseConverter());

        public TripSharingPage(string pageTitle, int selectedIndex) : base(pageTitle, selectedIndex)
        {
            _tripSharingVm = new ViewModels.TripSharingPageViewModel();
            BindingContext = _tripSharingVm;

            // This page hides the navigation bar's icon and icon title.
            NavigationBar.IconTitle.IsVisible = false;
            NavigationBar.Icon.IsVisible = false;

            var infoLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Resources.TripSharingInfo,
                Style = Styles.NormalGrayLabelStyle,
                Margin = new Thickness(10, 10, 10, 5)
            };

            var shareBtn = new Button
            {
                Margin = new Thickness(10, 0),
                Style = Styles.ActionButtonStyle,
                Text = Resources.ShareMyTrips
            };

            var deviderGrey = new Separator();

            var buttonContainer = new StackLayout
            {
                BackgroundColor = Styles.PearlColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 15,
                Children =
                {
                    infoLabel,
                    shareBtn,
                    deviderGrey
                }
            };

            // On Android, group header keys pass through `TextConverter`; on other platforms no
            // converter is used and the key's default string is shown.
            IValueConverter toLowerConverter = Device.RuntimePlatform == Device.Android
                ? TextConverter
                : null;

            // Grouping is on, so `ItemsSource` is read as groups, each headed by its `Key`. Row
            // separators are hidden on iOS only.
            var listView = new ListView(RuntimePlatform.GetGroupedListViewCachingStrategy())
            {
                ItemTemplate = new TripShareDataTemplateSelector(Navigation, _tripSharingVm),
                IsPullToRefreshEnabled = true,
                RefreshCommand = _tripSharingVm.RefreshCommand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                Header = buttonContainer,
                IsGroupingEnabled = true,
                SeparatorVisibility = Device.RuntimePlatform == Device.iOS ? SeparatorVisibility.None : SeparatorVisibility.Default,
                GroupDisplayBinding =
                    new Binding(nameof(IGrouping<DateTime, ITripShare>.Key), BindingMode.OneWay, toLowerConverter)
            };

            var contentStack = new StackLayout {Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand};
            contentStack.Children.Add(listView);
            contentStack.BackgroundColor = Styles.PearlColor;

            MainView.Content = contentStack;

            //Adding a new trip share.
            shareBtn.Clicked += async (sender, e) =>
                await Navigator.PushPageAsync(Navigation, new ShareMyTripsPage(Resources.ShareMyTrips, Navigator.TabIndex.More));

            // Rows come from the view model's `ShareGrouping`.
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(ViewModels.TripSharingPageViewModel.ShareGrouping), BindingMode.TwoWay);
            // The refresh spinner follows `IsBusy`, so it shows while the view model is loading,
            // including loads started by pull-to-refresh.
            listView.SetBinding(ListView.IsRefreshingProperty, nameof(ViewModels.TripSharingPageViewModel.IsBusy), BindingMode.OneWay);
            //Editing an existing trip share
            listView.ItemTapped += OnShareTapped;
        }

        /// <summary>
        /// Only an editable `SharedTrip` opens the editor, and the navigation is awaited first. The
        /// selection is then cleared for every tapped item, editable or not.
        /// </summary>
        private async void OnShareTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is SharedTrip share && share.IsEditable)
            {
                await Navigator.PushPageAsync(Navigation, new ShareMyTripsPage(share, Resources.ShareMyTrips, Navigator.TabIndex.More));
            }

            //Get rid of the selection highlight
            if (sender is ListView listView)
            {
                listView.SelectedItem = null;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Share My Trips");
            // `ConfigureAwait(false)` lets the rest of the method run off the UI thread, but
            // nothing follows the load.
            await _tripSharingVm.LoadTripSharesAsync(false).ConfigureAwait(false);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forwards the disappearance to the view model.
            _tripSharingVm.OnDisappearing();
        }
    }
}
