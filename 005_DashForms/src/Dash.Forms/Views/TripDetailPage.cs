/*
 * Builds the trip detail screen in code around a `TripDetailViewModel` created from the trip and
 * used as the binding context for every control. A pull-to-refresh list of trip segments carries a
 * header and a footer. The header holds an image banner, an advisor name label and a tappable
 * alert strip; the footer holds a banner image and a spacer. The list sits inside an
 * `AbsoluteLayout` so that a trip-tools menu button and an optional chat button can float above
 * it. `OnAppearing` forwards to the view model and logs a screen view, `OnDisappearing` closes the
 * floating menu, and `Dispose` releases the view model and both buttons once.
 */
using System;
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Data.Models;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Templates;
using Dash.Util;
using Dash.Util.Values;
using Dash.Forms.DependencyServices;

using Xamarin.Forms;


using FFImageLoading.Forms;
using Device = Xamarin.Forms.Device;
using Label = Xamarin.Forms.Label;
using TextAlignment = Xamarin.Forms.TextAlignment;
using AbsoluteLayoutFlags = Xamarin.Forms.AbsoluteLayoutFlags;

namespace Dash.Forms.Views
{
    public sealed class TripDetailPage : BaseBackNavBarContentPage, IDisposable
    {
        private readonly ViewModels.TripDetailViewModel _tripDetailVm;

        /// <summary>
        /// Two overlay buttons share the absolute layout: the first opens the trip's tool menu, and
        /// the second opens the chat.
        /// </summary>
        private readonly IFabControl _floatingActionBtn;
        private readonly IFabControl _chatActionBtn;

        private bool _disposedValue; // To detect redundant calls

        public TripDetailPage(string pageTitle, int selectedIndex, ITrip trip) : base(pageTitle, selectedIndex)
        {
            // The view model receives the page's `Navigation` so that it can push pages itself,
            // for example when a segment is tapped.
            _tripDetailVm = new ViewModels.TripDetailViewModel(Navigation, trip);
            BindingContext = _tripDetailVm;

            var imageBanner = new ImageBannerWithHeroIcon(false, true);

            var travelAdvisor = new Label
            {
                Style = Styles.NormalGrayLabelStyle,
                Margin = 10
            };

            var tripAlertView = new TripAlertView();
            var headerView = new StackLayout
            {
                Children =
                        {
                            imageBanner, travelAdvisor, tripAlertView,
                        },
            };

            var banner = new CachedImage
            {
                Margin = 10,
                Source = "im_worlmate.png",
            };

            // The spacer height is 4.5% of the screen height; an 800-unit screen gives a 36-unit
            // footer strip.
            var footer = new BoxView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = ScreenHelper.Instance.Height * 0.045,
                BackgroundColor = Styles.PearlColor,
            };

            var footerView = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Children =
                        {
                            banner, footer,
                        },
            };

            // `RecycleElement` reuses cells while scrolling, and the template selector picks a
            // cell per segment. Pull-to-refresh runs the view model's `RefreshCommand`.
            var segmentListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new TripConnectionTemplateSelector(Navigation),
                BackgroundColor = Styles.PearlColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BindingContext = _tripDetailVm,
                Header = headerView,
                Footer = footerView,
                IsPullToRefreshEnabled = true,
                RefreshCommand = _tripDetailVm.RefreshCommand,
            };
            // Clearing the selection on every tap stops the row from staying highlighted;
            // `TripCellTapped`, attached further down, also runs on each tap.
            segmentListView.ItemTapped += (sender, e) => segmentListView.SelectedItem = null;
            var listViewStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Styles.PearlColor,
            };

            var absoluteLay = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
            };


            // The menu button starts hidden and shares the view model's `LoadSegmentCts`.
            _floatingActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(absoluteLay,
                                                               new FloatingButtonScreen(Navigation, trip.Tools, trip, selectedIndex)
                                                               {
                                                                   IsVisible = false,
                                                                   LoadSegmentCts = _tripDetailVm.LoadSegmentCts,
                                                               });

            // The chat title joins id and title, so trip 42 "Paris" opens "42 - Paris". The
            // vertical position is computed from 90, or 100 on Android.
            _chatActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(absoluteLay,
                floatingButtonEvent: async (s, e) =>
				{
                    await Navigator.NavigateToChat(Navigation, trip.TripId + " - " + trip.Title);
                },
                heightFactor: 1f,
                proportionalY: FabControlFactory.CalculateYProportionalPosition(RuntimePlatform.On<float>(90f, RuntimePlatform.Android(100f))),
                normalButtonImage: "btn_contextual_agent_chat.png",
                openButtonImage: "btn_contextual_agent_chat.png");

            // Chat availability is checked here and again before adding the button, both only in
            // the constructor, so a change later does not show or hide it.
            _chatActionBtn.IsVisible = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();

            listViewStack.Children.Add(segmentListView);
            // The list stack fills the whole absolute layout through proportional bounds (0, 0, 1,
            // 1). It is added before the buttons, so the buttons draw on top.
            AbsoluteLayout.SetLayoutFlags(listViewStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(listViewStack, new Rectangle(0, 0, 1, 1));
            absoluteLay.Children.Add(listViewStack);

            _floatingActionBtn.AddSelfToLayout();

            if (ContactTravelAdvisorService.IsTravelAdvisorChatAvailable())
            {
                _chatActionBtn.AddSelfToLayout();
            }

            MainView.Content = absoluteLay;

            footerView.BindingContext = _tripDetailVm;
            
            

            // The banner image shows only for personal trips; the footer, header and list all
            // follow `BannerVisibility`.
            banner.SetBinding(VisualElement.IsVisibleProperty, nameof(TripDetailViewModel.IsPersonalTrip));
            footerView.SetBinding(VisualElement.IsVisibleProperty, nameof(TripDetailViewModel.BannerVisibility));

            segmentListView.BindingContext = _tripDetailVm;
            segmentListView.SetBinding(VisualElement.IsVisibleProperty, nameof(TripDetailViewModel.BannerVisibility));
            // The refresh spinner is bound to `IsRefreshing` only off Android; on Android the
            // list's own pull state is left unbound.
            if (Device.RuntimePlatform != Device.Android)
            {
                 segmentListView.SetBinding(ListView.IsRefreshingProperty,nameof(TripDetailViewModel.IsRefreshing), BindingMode.OneWay);
            }

            imageBanner.BackgroundImg.SetBinding(CachedImage.SourceProperty, nameof(TripDetailViewModel.BannerImage));
            imageBanner.FirstTitle.SetBinding(Label.TextProperty, nameof(TripDetailViewModel.BannerFirstTitle));
            imageBanner.SecondTitle.SetBinding(Label.TextProperty, nameof(TripDetailViewModel.BannerSecondTitle));
            imageBanner.Detail.SetBinding(Label.TextProperty, nameof(TripDetailViewModel.BannerDescription));
            imageBanner.HeroIcon.SetBinding(CachedImage.SourceProperty, nameof(TripDetailViewModel.HeroIcon));

            travelAdvisor.SetBinding(Label.TextProperty, nameof(TripDetailViewModel.Username));
            headerView.SetBinding(VisualElement.IsVisibleProperty, nameof(TripDetailViewModel.BannerVisibility));
            // Rows come from `SegmentList`, and a tap passes the tapped item to the view model
            // through `TripCellTapped`.
            segmentListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(TripDetailViewModel.SegmentList));
            segmentListView.ItemTapped += TripCellTapped;

            tripAlertView.BindingContext = _tripDetailVm;
            tripAlertView.SetBinding(VisualElement.IsVisibleProperty, nameof(TripDetailViewModel.TripAlertVisibility));
            tripAlertView.AlertIcon.SetBinding(CachedImage.SourceProperty, nameof(TripDetailViewModel.AlertIcon));
            tripAlertView.DelayInfo.SetBinding(Label.TextProperty, nameof(TripDetailViewModel.AlertSummary));

            // Existing recognizers are removed so that this tap command is the alert strip's only
            // one.
            tripAlertView.GestureRecognizers.Clear();
            // The command receives `AlertText` as its parameter through the binding below. It
            // shows a dialog only for a non-blank string, so null or whitespace text does nothing.
            var tapGestureRecognizer =
                new TapGestureRecognizer
                {
                    Command = new Command(async obj =>
                    {
                        if (obj is string alertText && !string.IsNullOrWhiteSpace(alertText))
                        {
                            await AlertAdapter.DisplayAlertAsync(alertText);
                        }
                    }),
                };
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(TripDetailViewModel.AlertText), BindingMode.OneWay);
            tripAlertView.GestureRecognizers.Add(tapGestureRecognizer);
        }

        void TripCellTapped(object sender, ItemTappedEventArgs e)
        {
            // Hands the tapped segment to the view model's navigation; the returned task is not
            // awaited here.
            _tripDetailVm.NavigateToDetailPageAsync(e.Item);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _tripDetailVm?.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Trip Details");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Leaving this page resets the shared static busy flag of the all-trips view model.
            ViewModels.AllTripsPageViewModel.AllTripsPageIsBusy = false;
            // Closing the floating menu keeps it from still being open when the page is shown
            // again.
            _floatingActionBtn?.Close();
        }



        #region IDisposable Support

        /// <summary>
        /// The `_disposedValue` guard makes repeated calls do nothing. Only the `disposing` path
        /// releases the view model and the two buttons.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _tripDetailVm?.Dispose();
                    _floatingActionBtn?.Dispose();
                    _chatActionBtn?.Dispose();
                }

                _disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion
    }
}
