/*
 * Builds the detail screen for one flight segment. The constructor creates a view model from the
 * segment, builds departure and arrival columns, an alert banner and a connecting-flight button,
 * and places them in a ListView header and footer bound to that view model. The list fills an
 * AbsoluteLayout, and floating action buttons are layered over it. A tap on a list item either
 * launches a link or app, or copies a value to the clipboard. Lifecycle overrides forward
 * appearing and disappearing to the view model, and Dispose releases the view model and both
 * button controls once.
 */
using System.Linq;
using System;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.DependencyServices;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Templates;
using FFImageLoading.Forms;
using Xamarin.Forms;
using System.Threading.Tasks;
using Dash.Util;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;

namespace Dash.Forms.Views
{
    public sealed class FlightDetailsPage : BaseBackNavBarContentPage, IDisposable
    {
        /*Fields*/
        private readonly FlightDetailsPageViewModel _flightDetailVm;
        /// <summary>
        /// Main floating button that wraps FloatingButtonScreen; it is closed in OnDisappearing and
        /// disposed in Dispose.
        /// </summary>
        private readonly IFabControl _floatingActionBtn;
        /// <summary>
        /// Contextual chat button; it is added to the layout only when travel advisor chat is
        /// available, but it is always created and disposed.
        /// </summary>
        private readonly IFabControl _chatActionBtn;

        /// <summary>
        /// Set by the first Dispose call so that later calls skip releasing the view model and
        /// buttons again.
        /// </summary>
        private bool _disposedValue;

        /// <summary>Initializes a new page that displays the details for a segment.</summary>
        /// <param name="segment">An instance of the implementation of Dash.Data.Models.Interfaces.ISegment.</param>
        public FlightDetailsPage(string pageTitle, int selectedIndex, ISegment segment) : base(pageTitle, selectedIndex)
        {
            #region Main
            {
                // The view model is created before any control because RefreshCommand, the tap
                // recognizer command and every binding below read from it.
                _flightDetailVm = new FlightDetailsPageViewModel(Navigation, segment);
                // Page-level context; several controls below also get the same view model assigned
                // explicitly as their context.
                BindingContext = _flightDetailVm;

                // The header text is a static localized string, so only the labels below it are
                // bound.
                var depTimeHeaderLbl = new Label { Text = LocalizedStrings.Depart, HorizontalTextAlignment = TextAlignment.Center, Style = Styles.BlackBoldLabelStyle, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                // Text is bound later to DepartureTime; the label is created empty here.
                var depTime = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = Styles.BlackLightLabelStyle,
                    FontSize = Styles.CustomFontSize.Xl
                };
                var depDate = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = Styles.BlackSmallLabelStyle,
                    FontAttributes = FontAttributes.Bold
                };
                // Gate text comes through FormattedText binding, so there is no Style here, only a
                // font family and margins.
                var airportMinAirportLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 10, 0, 5),
                    FontFamily = Styles.DefaultFontFamily
                };
                // The fixed 140 width with word wrap lets a long airport name grow downward
                // instead of widening its column; Text binds to StartAirport through the context
                // inherited from topButtonsStackLayout.
                var departureAirportMinLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(10, 0),
                    WidthRequest = 140,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = Styles.BlackSmallLabelStyle,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                // Both columns use CenterAndExpand, so the horizontal parent splits the spare
                // width between them and centers each column.
                var StartStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        depTimeHeaderLbl,
                        depTime,
                        depDate,
                        airportMinAirportLabel,
                        departureAirportMinLabel
                    }
                };

                var arrTimeHeaderLbl = new Label { Text = LocalizedStrings.Arrive, HorizontalTextAlignment = TextAlignment.Center, Style = Styles.BlackBoldLabelStyle, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                var arrTime = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = Styles.BlackLightLabelStyle,
                    FontSize = Styles.CustomFontSize.Xl
                };
                var arrDate = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = Styles.BlackSmallLabelStyle,
                    FontAttributes = FontAttributes.Bold
                };
                var airportMaxAirportLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 10, 0, 5),
                    FontFamily = Styles.DefaultFontFamily
                };
                var arrivalAirportMaxLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(10, 0),
                    WidthRequest = 140,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = Styles.BlackSmallLabelStyle,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };

                var EndStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        arrTimeHeaderLbl,
                        arrTime,
                        arrDate,
                        airportMaxAirportLabel,
                        arrivalAirportMaxLabel
                    }
                };

                // TranslationY only shifts drawing, so the block overlaps the banner by 40 units
                // while the layout space it reserves stays the same.
                var timesStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        StartStackLayout,
                        EndStackLayout
                    },
                    TranslationY = -40
                };
                #endregion

                #region Alert Banner
                // A segment with no Alert gives a null Source here; the whole alert row is then
                // hidden further down.
                var alertIcon = new CachedImage { WidthRequest = 25, HeightRequest = 25, Source = segment.Alert?.Icon };
                var alertMsg = new Label
                {
                    Text = segment.Alert?.Summary,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 13,
                    TextColor = Styles.BlackTextColor,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = Styles.DefaultFontFamily
                };

                // Also shifted up visually without changing layout space, so it sits closer to the
                // times block.
                var alertStackLayout = new StackLayout
                {
                    BackgroundColor = Styles.PearlColor,
                    Padding = new Thickness(28, 10),
                    Spacing = 28,
                    Orientation = StackOrientation.Horizontal,
                    TranslationY = -15,
                    Children =
                    {
                        alertIcon,
                        alertMsg
                    }
                };
                #endregion

                #region Buttons
                // ImageBanner must stay the first child because the banner bindings below cast
                // Children.First() to ImageBanner.
                var topButtonsStackLayout = new StackLayout
                {
                    Spacing = 0,
                    Children =
                    {
                        new ImageBanner(true, true),
                        timesStackLayout,
                        alertStackLayout,
                        new Separator(),
                    }
                };

                // Visibility and command are bound below to HasConnectingFlights and
                // NavigateToConnectingFlightCommand.
                var actionButton = new Xamarin.Forms.Button
                {
                    Text = LocalizedStrings.ConnectingFlightDetails,
                    Style = Styles.ActionButtonStyle,
                    Margin = new Thickness(5, 10)
                };

                // Height is 4% of screen height with a floor of 75; for example, 1000 gives 40,
                // which becomes 75, and 2500 gives 100.
                var navBarBottomPlaceholder = new BoxView
                {
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HeightRequest = Helpers.ScreenHelper.Instance.Height * 0.04 < 75 ? 75 : Helpers.ScreenHelper.Instance.Height * 0.04,
                    BackgroundColor = Color.White
                };

                var bottomButtonsStackLayout = new StackLayout()
                {
                    Spacing = 0,
                    Padding = 0,
                    Children =
                    {
                        actionButton,
                        navBarBottomPlaceholder
                    }
                };
                #endregion

                #region CellsList
                // Pull-to-refresh runs RefreshCommand, and the spinner follows the IsBusy binding
                // below, so it stops only when the view model clears IsBusy.
                var flightInfoListView = new ListView(ListViewCachingStrategy.RecycleElement)
                {
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.None,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Header = topButtonsStackLayout,
                    Footer = bottomButtonsStackLayout,
                    BindingContext =_flightDetailVm,
                    ItemTemplate = new FooterTemplateSelector(),
                    IsPullToRefreshEnabled = true,
                    RefreshCommand = _flightDetailVm.RefreshCommand,
                };

                // SelectedItem is cleared before handling the tap so the row is not left
                // highlighted and the same row can be tapped again.
                flightInfoListView.ItemTapped += async (sender, e) =>
                {
                    flightInfoListView.SelectedItem = null;
                    await FooterItemTappedAsync(e);
                };
                #endregion

                #region FabButton
                // Root of the page content; the list and the floating buttons share it as
                // siblings.
                var absoluteLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.FillAndExpand };

                // Starts hidden; it receives the segment's Tools, the segment and the tab index.
                var dashFloatingActionButton = new Views.Controls.FloatingButtonScreen(Navigation, segment.Tools, segment, selectedIndex){IsVisible = false};
                // PositionProportional with (1, 1) anchors the button to the bottom-right corner
                // of absoluteLayout.
                _floatingActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(absoluteLayout, dashFloatingActionButton, null,
                    xProportional: 1, yProportional: 1, xConstant: -1, yConstant: -1,
                    defaultIcon: "ic_fab_open.png", pressedIcon: "ic_fab_close.png",
                    AbsoluteLayoutFlags.PositionProportional);

                // The chat subject is built from the parent trip id, the word Flight and the
                // segment title; the Y position comes from a platform-dependent value passed
                // through CalculateYProportionalPosition.
                _chatActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(absoluteLayout, null,
                    contextualChatClickHandler: async (s, e) => await Navigator.NavigateToChat(Navigation, $"{segment.Parent.TripId} - Flight - {segment.Title}"),
                    xProportional: 1, yProportional: FabControlFactory.CalculateYProportionalPosition(RuntimePlatform.On<float>(90, RuntimePlatform.Android<float>(100))), xConstant: -1, yConstant: -1,
                    defaultIcon: "btn_contextual_agent_chat.png", pressedIcon: "btn_contextual_agent_chat.png",
                    AbsoluteLayoutFlags.PositionProportional);

                // Availability is checked here and again before adding the button, so both calls
                // must agree for the button to be shown.
                _chatActionBtn.IsVisible = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();
                #endregion

                // Flags All with bounds (0, 0, 1, 1) make the list fill the whole absolute layout.
                AbsoluteLayout.SetLayoutFlags(flightInfoListView, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(flightInfoListView, new Rectangle(0, 0, 1, 1));

                // The list is added before the buttons, so the later children draw on top of it.
                absoluteLayout.Children.Add(flightInfoListView);

                _floatingActionBtn.AddSelfToLayout();

                if (ContactTravelAdvisorService.IsTravelAdvisorChatAvailable())
                {
                    _chatActionBtn.AddSelfToLayout();
                }

                // MainView comes from the base page; the absolute layout replaces its content.
                MainView.Content = absoluteLayout;

                /*Binding List*/
                flightInfoListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(_flightDetailVm.InfoList));
                // Ties the refresh indicator to IsBusy, as used by the pull-to-refresh command
                // above.
                flightInfoListView.SetBinding(ListView.IsRefreshingProperty, nameof(_flightDetailVm.IsBusy));

                #region Binding ItineraryDetails
                // These labels already inherit the page context; the explicit assignment pins them
                // to the same view model.
                depTime.BindingContext = _flightDetailVm;
                depDate.BindingContext = _flightDetailVm;
                airportMinAirportLabel.BindingContext = _flightDetailVm;
                arrTime.BindingContext = _flightDetailVm;
                arrDate.BindingContext = _flightDetailVm;
                airportMaxAirportLabel.BindingContext = _flightDetailVm;

                // Hides the banner row when the segment has no alert, matching the null icon and
                // summary above.
                alertStackLayout.IsVisible = (segment.Alert != null);
                // Clearing first leaves exactly one tap recognizer; the alert object itself is
                // passed to DisplayAlertCommand.
                alertStackLayout.GestureRecognizers.Clear();
                alertStackLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = _flightDetailVm.DisplayAlertCommand, CommandParameter = segment.Alert });
                #endregion

                #region Binding Controls
                topButtonsStackLayout.BindingContext = _flightDetailVm;

                // These two labels have no explicit context and resolve the view model through
                // topButtonsStackLayout.
                arrivalAirportMaxLabel.SetBinding(Label.TextProperty, nameof(_flightDetailVm.EndAirport));
                departureAirportMinLabel.SetBinding(Label.TextProperty, nameof(_flightDetailVm.StartAirport));

                actionButton.BindingContext = _flightDetailVm;
                actionButton.SetBinding(VisualElement.IsVisibleProperty, nameof(_flightDetailVm.HasConnectingFlights));
                actionButton.SetBinding(Xamarin.Forms.Button.CommandProperty, nameof(_flightDetailVm.NavigateToConnectingFlightCommand));

                depTime.SetBinding(Label.TextProperty, nameof(_flightDetailVm.DepartureTime));
                depDate.SetBinding(Label.TextProperty, nameof(_flightDetailVm.StartFormattedDate));

                arrTime.SetBinding(Label.TextProperty, nameof(_flightDetailVm.ArrivalTime));
                arrDate.SetBinding(Label.TextProperty, nameof(_flightDetailVm.EndFormattedDate));
                
                // FormattedText lets the view model supply a string with mixed spans, not plain
                // text.
                airportMinAirportLabel.SetBinding(Label.FormattedTextProperty, nameof(_flightDetailVm.DepartureGateFormattedString));
                airportMaxAirportLabel.SetBinding(Label.FormattedTextProperty, nameof(_flightDetailVm.ArrivalGateFormattedString));
                #endregion

                #region Banner
                // Reordering the header children would make this cast throw, since it expects
                // ImageBanner first.
                var banner = (ImageBanner)topButtonsStackLayout.Children.First();
                banner.Title.BindingContext = _flightDetailVm;
                banner.Title.SetBinding(Label.TextProperty, nameof(_flightDetailVm.BannerTitle));
                // BackgroundImg gets its context by inheritance from the header stack, unlike
                // Title and Detail, which are set explicitly.
                banner.BackgroundImg.SetBinding(CachedImage.SourceProperty, nameof(_flightDetailVm.BannerUrl));
                // A fixed badge file, not bound to the view model.
                banner.BadgeImg.Source = ImageSource.FromFile("im_badges_flight.png");

                banner.Detail.BindingContext = _flightDetailVm;
                banner.Detail.SetBinding(Label.TextProperty, nameof(_flightDetailVm.BannerDetail));
                #endregion
            }
        }

        /// <summary>
        /// Launching takes priority: an item with a Url, or with both AppId and AppUrl, is
        /// launched. For example, an empty Url with an AppId but no AppUrl falls through to the key
        /// check. The keys loyaltyNum and confNum copy Value to the clipboard, and any other item
        /// does nothing.
        /// </summary>
        private async Task FooterItemTappedAsync(ItemTappedEventArgs e)
        {
            // A null argument or an item that is not a BaseFooter is ignored.
            if (e?.Item is BaseFooter tappedItem)
            {
                if (!string.IsNullOrEmpty(tappedItem.Url) || (!string.IsNullOrEmpty(tappedItem.AppId) && !string.IsNullOrEmpty(tappedItem.AppUrl)))
                {
                    await AppLauncher.LaunchAsync(Navigation, tappedItem);
                }
                else if (tappedItem.Key == "loyaltyNum" || tappedItem.Key == "confNum")
                {
                    await ShareHelper.CopyToClipboardAsync(tappedItem.Value);
                }
            }
        }
        #region Lifecycle

        /// <summary>
        /// Base first, then the view model, then the analytics screen view under the name Flight
        /// Details.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _flightDetailVm?.OnAppearing();

            AnalyticsTracker.Instance.TrackScreenView("Flight Details");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _flightDetailVm?.OnDisappearing();

            // Clears the static flag shared with TripDetailViewModel each time this page goes
            // away.
            TripDetailViewModel.NavigatedToSegmentDetailPage = false;
            // Closes the main floating button so it is not left open when the page returns.
            _floatingActionBtn?.Close();
        }
        #endregion

        #region IDisposable Support

        /// <inheritdoc cref="IDisposable"/>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Only the disposing path releases the view model and buttons; the false path only
                // sets the flag.
                if (disposing)
                {
                    _flightDetailVm?.Dispose();
                    _floatingActionBtn?.Dispose();
                    _chatActionBtn?.Dispose();
                }

                _disposedValue = true;
            }
        }

        /// <inheritdoc cref="IDisposable"/>
        public void Dispose()
        {
            // Always passes true; this class has no finalizer that would call the false path.
            Dispose(true);
        }

        #endregion
    }
}
