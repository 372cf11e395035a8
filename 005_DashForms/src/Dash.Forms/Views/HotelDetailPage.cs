/*
 * Builds the detail screen for one hotel segment. The constructor first creates a view model from
 * the segment and binds almost every label, image and list to it by property name. It then
 * assembles a header with the banner, check-in and check-out dates, an alert strip shown only when
 * the segment has an alert, the phone and the address. A list shows the view model's InfoList
 * rows, and its footer holds the amenities. The list is placed in an AbsoluteLayout with a
 * floating action button and, when chat is available, a chat button. Taps on rows, address, phone
 * and alert are routed to footer handling or view model commands, and Dispose releases the view
 * model and both buttons.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Dash.Data.Models.Dto;
using Dash.Forms.CustomRenderers;
using Dash.Forms.DependencyServices;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Templates;
using FFImageLoading.Forms;
using Dash.Data.Models.Interfaces;
using System.Collections;
using Device = Xamarin.Forms.Device;
using Dash.Common.Localization.Resources;
using Dash.Util;

namespace Dash.Forms.Views
{
    public sealed class HotelDetailPage : BaseBackNavBarContentPage, IDisposable
    {
        /// <summary>
        /// Created in the constructor and used as the binding context for the page, header, banner
        /// and list. OnDisappearing notifies it, and Dispose disposes it.
        /// </summary>
        private readonly HotelDetailPageViewModel _hotelDetailVm;
        /// <summary>
        /// Turns an amenity type string into an image file name for each amenity cell's image
        /// binding.
        /// </summary>
        private readonly IValueConverter _amenityImageConverter = new FuncConverter<string, string>(ConvertAmenityTypeToImageSource);
        /// <summary>
        /// Hides the amenity section when HotelAmenities is null or has no items.
        /// </summary>
        private readonly IValueConverter _collectionIsNotNullOrEmptyConverter = new FuncConverter<ICollection, bool>(CollectionIsNotNullOrEmpty);
        /// <summary>
        /// Floating button that receives a FloatingButtonScreen built from the segment's Tools. It
        /// is closed in OnDisappearing and disposed in Dispose.
        /// </summary>
        private readonly IFabControl _floatingActionBtn;
        /// <summary>
        /// Chat button. It is added to the layout only when travel advisor chat is available.
        /// </summary>
        private readonly IFabControl _chatActionBtn;
        /// <summary>
        /// Set by the first Dispose, so later calls release nothing twice.
        /// </summary>
        private bool _disposedValue;

        public HotelDetailPage(string pageTitle, int selectedIndex, ISegment hotelSegment) : base(pageTitle, selectedIndex)
        {
            // Must come first, because the command properties read below and all the bindings
            // depend on this instance.
            _hotelDetailVm = new HotelDetailPageViewModel(Navigation, hotelSegment);
            BindingContext = _hotelDetailVm;

            var bannerView = new ImageBanner(true, true);

            var checkInLabel = new Label
            {
                Text = LocalizedStrings.CheckIn,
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

            var startFormmatedDateLabel = new Label
            {
                Style = Styles.BlackSmallLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var checkInStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { checkInLabel, startDayLabel, startFormmatedDateLabel }
            };

            var checkOutLabel = new Label
            {
                Text = LocalizedStrings.CheckOut,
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

            var endFormmatedDateLabel = new Label
            {
                Style = Styles.BlackSmallLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var checkOutStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { checkOutLabel, endDayLabel, endFormmatedDateLabel }
            };

            // TranslationY of -40 draws the date row 40 units higher than its slot, over the lower
            // edge of the banner that precedes it in the header.
            var datesStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                TranslationY = -40,
                Children =
                {
                    checkInStackLayout,
                    checkOutStackLayout
                }
            };

            var phoneLabel = new Label
            {
                Text = LocalizedStrings.PhoneNumber,
                Style = Styles.BlackBoldLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            var phoneValueLabel = new Label
            {
                Style = Styles.BlackLightLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Styles.LinkColor
            };

            // Holds the phone caption and the bound phone number, which is tappable through
            // CallCommand.
            var timeStackLayout = new StackLayout
            {
                Padding = 10,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                    {
                        phoneLabel,
                        phoneValueLabel
                    }
            };

            var itinSeparatorView = new Separator();

            var addressLabel = new Label
            {
                Text = LocalizedStrings.Address,
                Style = Styles.BlackBoldLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            var addressValueLabel = new Label
            {
                Style = Styles.BlackLightLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Styles.LinkColor,
                LineBreakMode = LineBreakMode.WordWrap
            };

            var addressStackLayout = new StackLayout
            {
                Spacing = 5,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    addressLabel,
                    addressValueLabel
                }
            };

            var grayHorizontalSeparator0 = new BoxView { Style = Styles.GrayHorizontalSeparator };

            var grayHorizontalSeparator1 = new BoxView { Style = Styles.GrayHorizontalSeparator};


            var amenityTitle = new Label
            {
                Text = LocalizedStrings.IncludedAmenities,
                Style = Styles.BlackBoldLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            var includedAmenities = new Repeater
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions=LayoutOptions.FillAndExpand,
                Spacing = 10,
                ItemTemplate = new DataTemplate(CreateAmenityView),
            };

            var amenityStack = new StackLayout
            {
                Padding = new Thickness(0, 10, 0, 0),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    amenityTitle,
                    includedAmenities
                }
            };

            // Height is the larger of 4% of the screen height and 75. On an 800-unit screen that
            // gives max(32, 75) = 75, and on a 2000-unit screen it gives max(80, 75) = 80. The box
            // is transparent and only adds space at the end of the footer.
            var underLineView = new BoxView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = Math.Max(ScreenHelper.Instance.Height * .04, 75),
                BackgroundColor = Color.Transparent
            };
            var bottomMargin = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    amenityStack,
                    underLineView
                }
            };

            // Re-evaluated whenever HotelAmenities changes, so the title and repeater disappear
            // together for a null or empty collection.
            amenityStack.SetBinding(IsVisibleProperty, "HotelAmenities", converter: _collectionIsNotNullOrEmptyConverter);

             
            // The icon and summary are read once from the segment, and both are null when there is
            // no alert.
            var icon = new CachedImage { WidthRequest = 25, HeightRequest = 25, Source = hotelSegment.Alert != null ? hotelSegment.Alert.Icon : null };
            var summaryLabel = new Label
            {
                Text = hotelSegment.Alert?.Summary,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 13,
                TextColor = Styles.BlackTextColor,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Styles.DefaultFontFamily
            };
            // IsVisible is a fixed value rather than a binding, so the strip's visibility depends
            // only on whether an alert existed at construction.
            var alertLayout = new StackLayout
            {
                BackgroundColor = Styles.PearlColor,
                Padding = new Thickness(28, 10),
                Spacing = 28,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    icon,
                    summaryLabel                    
                },
                TranslationY = -15,
                IsVisible = hotelSegment.Alert != null
            };

            // Clearing first leaves exactly one recognizer on the strip.
            alertLayout.GestureRecognizers.Clear();
            // A tap passes the alert object itself to DisplayAlertCommand as its parameter.
            alertLayout.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = _hotelDetailVm.DisplayAlertCommand,
                CommandParameter = hotelSegment.Alert
            });

            // Child order here is the top-to-bottom order on screen, so the alert strip sits
            // between the date separator and the phone block.
            var headerView = new StackLayout { Spacing = 0,
                Children = 
                {
                    bannerView,
                    datesStackLayout,
                    itinSeparatorView,
                    alertLayout,
                    timeStackLayout,
                    grayHorizontalSeparator0,
                    addressStackLayout,
                    grayHorizontalSeparator1
                }
            };
            
            // Rows come from InfoList, bound below. Pull-to-refresh runs RefreshCommand, and the
            // spinner follows IsBusy through a one-way binding.
            var hotelInfoListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                BackgroundColor = Color.White,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Header = headerView,
                Footer = bottomMargin,
                BindingContext = _hotelDetailVm,
                IsPullToRefreshEnabled = true,
                RefreshCommand = _hotelDetailVm.RefreshCommand
            };

            hotelInfoListView.ItemTapped += async (sender, e) =>
            {
                // Clearing the selection before handling the tap keeps the row from staying
                // highlighted.
                hotelInfoListView.SelectedItem = null;
                await FooterItemTappedAsync(e);
            };


            var layout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Starts hidden and is handed to the factory as the panel for the first button.
            var floatingButtonScreen = new FloatingButtonScreen(this.Navigation, hotelSegment.Tools, hotelSegment, selectedIndex) {IsVisible = false};
            _floatingActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(layout, floatingButtonScreen, null, absY: 1f);
            // The chat button has no panel. Opening it navigates to chat with a topic such as "42
            // - Hotel - Grand Inn", built from the parent trip id and the segment title. Its
            // vertical position comes from 90, or 100 on Android, passed through
            // CalculateYProportionalPosition.
            _chatActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(layout, null, openButtonHandler: async (s, e) =>
            {
                await Navigator.NavigateToChat(this.Navigation, $"{hotelSegment.Parent.TripId} - Hotel - {hotelSegment.Title}");
            }, absY: FabControlFactory.CalculateYProportionalPosition(RuntimePlatform.On(90f,
                RuntimePlatform.Android(100f))),
                iconOpenFileName: "btn_contextual_agent_chat.png",
                iconCloseFileName: "btn_contextual_agent_chat.png");
            // The same availability check also decides below whether the button is added to the
            // layout at all.
            _chatActionBtn.IsVisible = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();

            // Proportional flags with bounds (0, 0, 1, 1) make the list fill the whole
            // AbsoluteLayout. It is added before the buttons, so the buttons are drawn on top of
            // it.
            AbsoluteLayout.SetLayoutFlags(hotelInfoListView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(hotelInfoListView, new Rectangle(0, 0, 1, 1));
            layout.Children.Add(hotelInfoListView);

            _floatingActionBtn.AddSelfToLayout();
            if (ContactTravelAdvisorService.IsTravelAdvisorChatAvailable())
            {
                _chatActionBtn.AddSelfToLayout();
            }

            // MainView comes from the base page, and its content is replaced by the layered
            // layout.
            MainView.Content = layout;

            // The selector chooses a cell template for each InfoList item.
            hotelInfoListView.ItemTemplate = new FooterTemplateSelector();
            hotelInfoListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "InfoList");
            hotelInfoListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
            includedAmenities.SetBinding(Repeater.ItemsSourceProperty, "HotelAmenities");

            // Set explicitly for the header and the banner so their bindings resolve against the
            // view model.
            headerView.BindingContext = _hotelDetailVm;
            // The chained assignment gives the banner and its title label the same binding
            // context.
            bannerView.BindingContext = bannerView.Title.BindingContext = _hotelDetailVm;
            bannerView.BadgeImg.Source = "im_badges_hotel.png";

            bannerView.Title.SetBinding(Label.TextProperty, "BannerTitle");
            bannerView.BackgroundImg.SetBinding(CachedImage.SourceProperty, "Banner");
            bannerView.Detail.SetBinding(Label.TextProperty, "AddressLine1");
            startDayLabel.SetBinding(Label.TextProperty, "StartDay");
            startFormmatedDateLabel.SetBinding(Label.TextProperty, "StartFormattedDate");
            endDayLabel.SetBinding(Label.TextProperty, "EndDay");
            endFormmatedDateLabel.SetBinding(Label.TextProperty, "EndFormattedDate");
            phoneValueLabel.SetBinding(Label.TextProperty, "PhoneNumber");
            addressValueLabel.SetBinding(Label.TextProperty, "CompleteAddress");
            bannerView.BackgroundImg.SetBinding(CachedImage.SourceProperty, "Banner");

            // Tapping the address runs OpenMapCommand, and tapping the phone number runs
            // CallCommand, both without a parameter.
            var command = _hotelDetailVm.OpenMapCommand;
            addressValueLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = command
            });

            phoneValueLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = _hotelDetailVm.CallCommand
            });
        }

        /// <summary>
        /// Template factory that the Repeater calls to build each amenity view. The image shows the
        /// unknown-amenity icon until the AmenityType binding supplies a name. The label and image
        /// bindings read Description and AmenityType from whatever binding context the view ends up
        /// with.
        /// </summary>
        private object CreateAmenityView() {
            var amenityImg =new CachedImage { DownsampleToViewSize=true, HeightRequest = 30, WidthRequest = 30, BackgroundColor=Color.White, HorizontalOptions = LayoutOptions.Center, Source = "ic_amenities_unknown.png" };
            var amenityLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, Style = Styles.BlackLabelStyle, FontSize = Styles.CustomFontSize.Xs, WidthRequest=40, LineBreakMode=LineBreakMode.WordWrap };
            var stackLayout = new StackLayout
            {
                BindingContext = _hotelDetailVm.HotelAmenities,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(1),
                BackgroundColor = Color.Transparent,
                Children =
                {
                    amenityImg,
                    amenityLabel
                }
            };

            amenityLabel.SetBinding(Label.TextProperty, "Description");
            amenityImg.SetBinding(CachedImage.SourceProperty, "AmenityType", converter: _amenityImageConverter);
            return stackLayout;
        }

        /// <summary>
        /// Lower-cases the whole name, so "WiFi" becomes "ic_amenities_wifi.png" and a null type
        /// becomes "ic_amenities_.png". FromFile is called only inside the try and its result is
        /// discarded. The unknown icon is substituted only when that call throws
        /// NullReferenceException, and otherwise the built name is returned as is.
        /// </summary>
        private static String ConvertAmenityTypeToImageSource(string amenityType)
        {
            var image = $"ic_amenities_{amenityType}.png".ToLower();
            try
            {
                ImageSource.FromFile(image);
            }
            catch (NullReferenceException)
            {
                image = "ic_amenities_unknown.png";
            }
            return image;
        }

        /// <summary>
        /// Returns false for null and for a count of zero, and true for any collection with at
        /// least one item.
        /// </summary>
        private static bool CollectionIsNotNullOrEmpty(ICollection collection)
        {
            return collection != null && collection.Count > 0;
        }

        /// <summary>
        /// Ignores taps on items that are not BaseFooter. A footer with a Url, or with both AppId
        /// and AppUrl, is launched through AppLauncher, and that check takes precedence over the
        /// key. Otherwise a footer whose Key is "loyaltyNum" or "confNum" has its Value copied to
        /// the clipboard, and any other footer does nothing.
        /// </summary>
        private async Task FooterItemTappedAsync(ItemTappedEventArgs e)
        {
            if (e?.Item is BaseFooter footer)
            {
                if (!string.IsNullOrEmpty(footer.Url) || (!string.IsNullOrEmpty(footer.AppId) && !string.IsNullOrEmpty(footer.AppUrl)))
                {
                    await AppLauncher.LaunchAsync(Navigation, footer, true);
                }
                else if (footer.Key == "loyaltyNum" || footer.Key == "confNum")
                {
                    await ShareHelper.CopyToClipboardAsync(footer.Value);
                }
            }
        }

        /// <summary>
        /// Records a "Hotel Details" screen view each time the page appears, not only on first
        /// display.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Hotel Details");
        }

        /// <summary>
        /// Notifies the view model, clears the static NavigatedToSegmentDetailPage flag on
        /// TripDetailViewModel and closes the floating button. This runs on every disappearance,
        /// not only on final removal.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _hotelDetailVm?.OnDisappearing();
            TripDetailViewModel.NavigatedToSegmentDetailPage = false;
            _floatingActionBtn?.Close();
        }

        /// <summary>
        /// Releases the view model and both buttons only when called with disposing true. The flag
        /// is set either way, so a second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _hotelDetailVm?.Dispose();
                    _floatingActionBtn?.Dispose();
                    _chatActionBtn?.Dispose();
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Public entry point, which always passes true to the private overload.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
