/*
 * Builds the car rental detail page in code: a list whose header holds a banner, the pick-up and
 * drop-off dates and an optional alert strip, and whose rows are footer items shaped by
 * FooterTemplateSelector. The list shares an AbsoluteLayout with two floating buttons, one
 * carrying the segment's tool screen and one opening an agent chat. Values come from
 * CarRentalDetailPageViewModel through bindings set at the end of the constructor. A tapped row
 * either launches its link or app or copies its value, and disappearing and Dispose pass cleanup
 * on to the view model and both buttons.
 */
using System;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.DependencyServices;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Templates;
using Dash.Util;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public sealed class CarRentalDetailPage : BaseBackNavBarContentPage, IDisposable
    {
        private readonly CarRentalDetailPageViewModel _carRentalDetailVm;
        private readonly IFabControl _floatingActionBtn;
        private readonly IFabControl _chatActionBtn;
        private bool _disposedValue;

        public CarRentalDetailPage(string pageTitle, int selectedIndex, ISegment carRentalSegment) : base(pageTitle, selectedIndex)
        {
            // The segment must be present before anything is built, because it feeds the view
            // model, the alert strip, the tool screen and the chat subject.
            if (carRentalSegment == null)
            {
                throw new ArgumentNullException(nameof(carRentalSegment));
            }

            _carRentalDetailVm = new CarRentalDetailPageViewModel(carRentalSegment);
            // Set before the views are built, so the bindings at the end of the constructor
            // resolve against this view model.
            BindingContext = _carRentalDetailVm;

            var bannerView = new ImageBanner(true, true);

            var pickUpLabel = new Label
            {
                Text = LocalizedStrings.PickUp,
                Style = Styles.BlackBoldLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            var startDayLabel = new Label
            {
                Style = Styles.BlackLightLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Styles.CustomFontSize.Xl
            };

            var startFormattedDateLabel = new Label
            {
                Style = Styles.BlackSmallLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var pickUpStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { pickUpLabel, startDayLabel, startFormattedDateLabel }
            };

            var dropOffLabel = new Label
            {
                Text = LocalizedStrings.DropOff,
                Style = Styles.BlackBoldLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            var endDayLabel = new Label
            {
                Style = Styles.BlackLightLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Styles.CustomFontSize.Xl
            };

            var endFormattedDateLabel = new Label
            {
                Style = Styles.BlackSmallLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var dropOffStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { dropOffLabel, endDayLabel, endFormattedDateLabel }
            };

            // A TranslationY of -40 draws the dates row 40 units higher, over the bottom of the
            // banner, while it keeps its place in the layout.
            var datesStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                TranslationY = -40,
                Children =
                {
                    pickUpStackLayout,
                    dropOffStackLayout
                }
            };

            var alertIcon = new CachedImage
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Source = carRentalSegment.Alert?.Icon
            };

            var alertLabel = new Label
            {
                Text = carRentalSegment.Alert?.Summary,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 13,
                TextColor = Styles.BlackTextColor,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Styles.DefaultFontFamily
            };

            // The alert strip is built even when there is no alert, but stays hidden then; it is
            // shifted up 15 units in the same way as the dates row.
            var alertLayout = new StackLayout
            {
                BackgroundColor = Styles.PearlColor,
                Padding = new Thickness(28, 10),
                Spacing = 28,
                Orientation = StackOrientation.Horizontal,
                TranslationY = -15,
                IsVisible = carRentalSegment.Alert != null,
                Children =
                {
                    alertIcon,
                    alertLabel
                }
            };

            alertLayout.GestureRecognizers.Clear();
            // A tap passes the segment's alert, which may be null, to DisplayAlertCommand.
            alertLayout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = _carRentalDetailVm.DisplayAlertCommand,
                CommandParameter = carRentalSegment.Alert
            });

            var headerView = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    bannerView,
                    datesStackLayout,
                    alertLayout,
                    new Separator()
                }
            };

            //need extra space below list view to be able to click on the FAB
            var footerView = new BoxView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = Math.Max(ScreenHelper.Instance.Height * 0.04, 75),
                BackgroundColor = Color.White
            };

            // RecycleElement reuses cells across items, so each cell must take its values from its
            // binding context; pull to refresh runs the view model's RefreshCommand.
            var carInfoListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                BackgroundColor = Color.White,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Header = headerView,
                Footer = footerView,
                BindingContext = _carRentalDetailVm,
                ItemTemplate = new FooterTemplateSelector(),
                IsPullToRefreshEnabled = true,
                RefreshCommand = _carRentalDetailVm.RefreshCommand
            };

            carInfoListView.ItemTapped += async (sender, e) =>
            {
                // Clearing the selection first keeps the tapped row from staying highlighted.
                carInfoListView.SelectedItem = null;
                await FooterItemTappedAsync(e);
            };

            var layout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The tool screen starts hidden and is passed to the floating action button, which
            // gets no click handler and separate open and close icons.
            var floatingButtonScreen = new FloatingButtonScreen(Navigation, carRentalSegment.Tools, carRentalSegment, selectedIndex) { IsVisible = false };
            _floatingActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(layout, floatingButtonScreen, null, 1f, 1f, -1, -1, "ic_fab_open.png", "ic_fab_close.png");
            // The chat button gets no screen but a click handler instead; for trip "42", screen
            // "CarRental" and title "Compact" the subject is "42 - CarRental - Compact", and a
            // segment with no parent gives a subject that starts with " - ".
            _chatActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(layout, null, async (s, e) =>
            {
                await Navigator.NavigateToChat(Navigation, $"{carRentalSegment.Parent?.TripId} - {_carRentalDetailVm.ScreenName} - {carRentalSegment.Title}");
            }, 1f, FabControlFactory.CalculateYProportionalPosition(RuntimePlatform.On(90f, RuntimePlatform.Android(100f))), -1, -1,
                "btn_contextual_agent_chat.png", "btn_contextual_agent_chat.png");
            // When chat is unavailable the button is hidden here and is also never added to the
            // layout below.
            _chatActionBtn.IsVisible = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();

            // The All flag with bounds 0,0,1,1 makes the list fill the whole layout
            // proportionally.
            AbsoluteLayout.SetLayoutFlags(carInfoListView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(carInfoListView, new Rectangle(0, 0, 1, 1));
            layout.Children.Add(carInfoListView);

            // The buttons are added after the list, so they draw above it.
            _floatingActionBtn.AddSelfToLayout();
            if (ContactTravelAdvisorService.IsTravelAdvisorChatAvailable())
            {
                _chatActionBtn.AddSelfToLayout();
            }

            MainView.Content = layout;

            // ItemsSource and IsRefreshing bind to view model properties by name; IsRefreshing is
            // one-way, so the spinner follows IsBusy and stops when IsBusy turns false.
            carInfoListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(_carRentalDetailVm.InfoList));
            carInfoListView.SetBinding(ListView.IsRefreshingProperty, nameof(_carRentalDetailVm.IsBusy), BindingMode.OneWay);

            // The banner title gets the view model as its own binding context, and the other
            // banner and date labels take theirs from the views that hold them.
            bannerView.Title.BindingContext = _carRentalDetailVm;
            bannerView.Title.SetBinding(Label.TextProperty, nameof(_carRentalDetailVm.BannerTitle));
            bannerView.Detail.SetBinding(Label.TextProperty, nameof(_carRentalDetailVm.BannerDetail));
            bannerView.BackgroundImg.SetBinding(CachedImage.SourceProperty, nameof(_carRentalDetailVm.BannerUrl));
            bannerView.BadgeImg.SetBinding(CachedImage.SourceProperty, nameof(_carRentalDetailVm.BadgeImage));
            startDayLabel.SetBinding(Label.TextProperty, nameof(_carRentalDetailVm.StartDay));
            startFormattedDateLabel.SetBinding(Label.TextProperty, nameof(_carRentalDetailVm.StartFormattedDate));
            endDayLabel.SetBinding(Label.TextProperty, nameof(_carRentalDetailVm.EndDay));
            endFormattedDateLabel.SetBinding(Label.TextProperty, nameof(_carRentalDetailVm.EndFormattedDate));
        }

        private async Task FooterItemTappedAsync(ItemTappedEventArgs e)
        {
            // Rows that are not BaseFooter items are ignored.
            if (e?.Item is BaseFooter footer)
            {
                // A footer launches when it has a Url, or both an AppId and an AppUrl; an AppId
                // with an empty AppUrl falls through to the key check.
                if (!string.IsNullOrEmpty(footer.Url) || (!string.IsNullOrEmpty(footer.AppId) && !string.IsNullOrEmpty(footer.AppUrl)))
                {
                    await AppLauncher.LaunchAsync(Navigation, footer, true);
                }
                else if (footer.Key == "loyaltyNum" || footer.Key == "confNum")
                {
                    // Only the loyalty and confirmation number rows copy their value, and any
                    // other footer without a link does nothing.
                    await ShareHelper.CopyToClipboardAsync(footer.Value);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each appearance records a screen view under the view model's ScreenName.
            AnalyticsTracker.Instance.TrackScreenView(_carRentalDetailVm.ScreenName);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _carRentalDetailVm?.OnDisappearing();
            // Resets TripDetailViewModel's static flag on every disappearance, then closes the
            // floating action button so it is not open when the page returns.
            TripDetailViewModel.NavigatedToSegmentDetailPage = false;
            _floatingActionBtn?.Close();
        }

        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Disposes the view model and both buttons, including the chat button when it was
                // never added to the layout.
                if (disposing)
                {
                    _carRentalDetailVm?.Dispose();
                    _floatingActionBtn?.Dispose();
                    _chatActionBtn?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
