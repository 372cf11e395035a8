/*
 * Builds a trip alert card as a list cell entirely in code and binds its labels, images, link
 * visibility and background margins to named properties of whatever object becomes the cell's
 * BindingContext. The card is made of two layers stacked in one grid cell: a set of coloured boxes
 * and an image whose margins come from the bound segment, and a content stack drawn over them. Two
 * tappable links read the BindingContext when tapped and, if it is an ISegment, navigate using the
 * INavigation passed to the constructor.
 */
using System.Collections;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;
using static Xamarin.Forms.VisualElement;
using static Xamarin.Forms.View;
using static Dash.Common.Localization.Resources.LocalizedStrings;

namespace Dash.Forms.Views.Cells.TripConnectionsCells
{
    public class TripAlertCell : ViewCell
    {
        /// <summary>
        /// Created on first use by InverseBooleanConverter and then shared by every TripAlertCell
        /// instance.
        /// </summary>
        private static IValueConverter _inverseBooleanConverter;
        /// <summary>
        /// Each of these three converters passes the whole bound ISegment to a SegmentExtensions
        /// method that returns a Thickness, so each background box's margin depends on the segment
        /// itself rather than on one property.
        /// </summary>
        private readonly IValueConverter _bgMarginConverter;
        private readonly IValueConverter _bgAlertMarginConverter;
        private readonly IValueConverter _bgShadowMarginConverter;

        /// <summary>
        /// Used only to derive the time row's visibility from IsAllDay, wrapping a BooleanConverter
        /// in an InverseConverter.
        /// </summary>
        private static IValueConverter InverseBooleanConverter => _inverseBooleanConverter ?? (_inverseBooleanConverter = new InverseConverter(new BooleanConverter()));
        /// <summary>
        /// These labels are public but still bound in the constructor, so their Text follows the
        /// BindingContext.
        /// </summary>
        public Label DetailLbl { get; }
        public Label TitleLbl { get; }
        public Label DateLbl { get; }
        public CachedImage Icon { get; }
        public Label StartTimeLbl { get; }
        public Label EndTimeLbl { get; }

        /// <summary>
        /// The navigation object is captured by both tap commands and used only when a link is
        /// tapped.
        /// </summary>
        public TripAlertCell(INavigation navigation)
        {
            _bgMarginConverter = new FuncConverter<Dash.Data.Models.Interfaces.ISegment, Thickness>(SegmentExtensions.BgMargin);
            _bgAlertMarginConverter = new FuncConverter<Dash.Data.Models.Interfaces.ISegment, Thickness>(SegmentExtensions.BgAlertMargin);
            _bgShadowMarginConverter = new FuncConverter<Dash.Data.Models.Interfaces.ISegment, Thickness>(SegmentExtensions.BgShadowMargin);

            // This summary row binds through the nested path Alert.Summary and Alert.Icon, so it
            // reads from the segment's Alert object.
            var alertSummaryImg = new Image { WidthRequest = 25, HeightRequest = 25 };
            var alertSummaryLbl = new Label { TextColor = Styles.Gray3, LineBreakMode = LineBreakMode.TailTruncation, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), VerticalTextAlignment = TextAlignment.Center };
            var alertSummaryStack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 15, Children = { alertSummaryImg, alertSummaryLbl } };

            Icon = new CachedImage { WidthRequest = 30, HeightRequest = 30 };
            DetailLbl = new Label() { TextColor = Styles.BlackTextColor, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), FontFamily = Styles.DefaultFontFamily };
            TitleLbl = new Label() { TextColor = Styles.BlackTextColor, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation, VerticalOptions = LayoutOptions.FillAndExpand, FontFamily = Styles.TitleFontFamily };
            StartTimeLbl = new Label { Style = Styles.TimeLabelStyle };
            EndTimeLbl = new Label { Style = Styles.TimeLabelStyle };
            DateLbl = new Label() { TextColor = Styles.BlackTextColor, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), FontFamily = Styles.DefaultFontFamily };
            // Shows StartTime, a literal " - " and EndTime side by side; the whole row is hidden
            // or shown according to IsAllDay.
            var alertDetails = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5, Children = { StartTimeLbl, new Label { Text = " - ", Style = Styles.TimeLabelStyle }, EndTimeLbl } };
            // Stacks the date, the time range, the title and the description from top to bottom
            // with 1 unit of spacing.
            var titleDetailsStack = new StackLayout { Spacing = 1, Children = { DateLbl, alertDetails, TitleLbl, DetailLbl } };
            var weatherIcon = new CachedImage { WidthRequest = 30, HeightRequest = 30 };
            var cityLbl = new Label { TextColor = Styles.BlackTextColor, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontFamily = Styles.DefaultFontFamily };
            var temperatureLbl = new Label { TextColor = Styles.Gray3, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), FontFamily = Styles.DefaultFontFamily };
            var cityAndWeatherStack = new StackLayout { Spacing = 1, Children = { cityLbl, temperatureLbl } };

            var firstRow = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 12, 0, 0), Spacing = 15, Children = { Icon, titleDetailsStack } };
            var secondRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 15, Children = { weatherIcon, cityAndWeatherStack } };

            // Link captions come from localized strings and are uppercased; HeightRequest 35 gives
            // each link a taller tap target than its text.
            var tbdLink = new Label { Text = AlternateFlights.ToUpper(), Style = Styles.LinkLabelStyle, HeightRequest = 35 };
            var checkInLink = new Label { Text = CheckIn.ToUpper(), Style = Styles.LinkLabelStyle, HeightRequest = 35 };
            var hotelTag = new Label { Text = IncludedAmenitiesAvailable, TextColor = Styles.BlackTextColor, FontFamily = Styles.DefaultFontFamily, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), HorizontalOptions = LayoutOptions.Start };
            // EndAndExpand takes the remaining width and pushes the tag and links toward the
            // trailing edge.
            var links = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand, Padding = 0, Spacing = 15, Children = { hotelTag, tbdLink, checkInLink } };

            // The rows appear in this order: alert summary, icon with titles, weather, then links.
            var mainStack = new StackLayout { Padding = new Thickness(30, 23, 30, 2), Spacing = 8, Children = { alertSummaryStack, firstRow, secondRow, links } };

            // Inset 15 units on the left and right, and stretched to its bounds by Aspect.Fill.
            var background = new Image { Margin = new Thickness(15, 0, 15, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.Fill };

            // The three boxes are full-size, and their margins are set later by bindings, so how
            // much of each lower layer shows depends on the segment.
            var bgEmptyGreen = new BoxView { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            var bgGreenMargin = new BoxView { BackgroundColor = Color.FromRgb(228, 228, 224), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            var bgGrey = new BoxView { BackgroundColor = Color.FromRgba(196, 196, 196, 200), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            // All four children share row 0, column 0, so each one added later is drawn over the
            // earlier ones: grey at the bottom, then the image, then the margin box, then the
            // white box on top.
            var cardView = new Grid();
            cardView.Children.Add(bgGrey, 0, 0);
            cardView.Children.Add(background, 0, 0);
            cardView.Children.Add(bgGreenMargin, 0, 0);
            cardView.Children.Add(bgEmptyGreen, 0, 0);

            // The content stack is added after the card in the same cell, so the text is drawn
            // over the backgrounds.
            var grid = new Grid();
            grid.Children.Add(cardView, 0, 0);
            grid.Children.Add(mainStack, 0, 0);

            View = new StackLayout { BackgroundColor = Styles.PearlColor, Padding = -1, Children = { grid } };

            // Binding paths are plain strings resolved against the BindingContext at runtime, so
            // renaming a model property without updating these paths leaves the view empty instead
            // of failing to compile.
            background.SetBinding(Image.SourceProperty, "CellBackground");
            DetailLbl.SetBinding(Label.TextProperty, "Description");
            TitleLbl.SetBinding(Label.TextProperty, "Title");
            DateLbl.SetBinding(Label.TextProperty, "FormattedDate");
            StartTimeLbl.SetBinding(Label.TextProperty, "StartTime");
            EndTimeLbl.SetBinding(Label.TextProperty, "EndTime");
            Icon.SetBinding(CachedImage.SourceProperty, "Icon");
            tbdLink.SetBinding(IsVisibleProperty, "AlternateFlightsVisibility");
            checkInLink.SetBinding(IsVisibleProperty, "CheckInVisibility");
            // The tag shows only for a non-null list with at least one item, so a null list and a
            // list with Count 0 both hide it.
            hotelTag.SetBinding(IsVisibleProperty, "HotelAmenities", converter: new FuncConverter<IList, bool>(l => l != null && l.Count > 0));
            alertDetails.SetBinding(IsVisibleProperty, "IsAllDay", converter: InverseBooleanConverter);
            // The path "." binds the BindingContext itself, so the margin converters run again
            // whenever the cell is reused with another segment.
            bgEmptyGreen.SetBinding(MarginProperty, ".", BindingMode.OneWay, _bgMarginConverter);
            bgGreenMargin.SetBinding(MarginProperty, ".", BindingMode.OneWay, _bgAlertMarginConverter);
            bgGrey.SetBinding(MarginProperty, ".", BindingMode.OneWay, _bgShadowMarginConverter);
            cityLbl.SetBinding(Label.TextProperty, "CityAndState");
            temperatureLbl.SetBinding(Label.TextProperty, "Weather");
            weatherIcon.SetBinding(CachedImage.SourceProperty, "WeatherIcon");
            alertSummaryLbl.SetBinding(Label.TextProperty, "Alert.Summary");
            alertSummaryImg.SetBinding(Image.SourceProperty, "Alert.Icon");

            tbdLink.GestureRecognizers.Add(
                  new TapGestureRecognizer()
                  {
                      Command = new Command(async obj =>
                      {
                          // A BindingContext that is null or not an ISegment makes the tap do
                          // nothing.
                          var segment = BindingContext as Data.Models.Interfaces.ISegment;
                          if(segment == null)
                              return;

                          // This is an exact runtime type check, so a subclass of
                          // CurrentTripSegment does not match it: a CurrentTripSegment gives 0,
                          // and any other segment type gives 1.
                          var isflight = (segment.GetType() == typeof(Dash.Data.Models.Dto.CurrentTripSegment)) ? 0 : 1;
                          // The localized AlternateFlights string, the 0 or 1 flag and the segment
                          // are passed to the new page.
                          await navigation.PushPageAsync(new AlternateFlightsPage(AlternateFlights, isflight, segment));
                      })
                  });

            checkInLink.GestureRecognizers.Clear();
            checkInLink.GestureRecognizers.Add(
                    new TapGestureRecognizer()
                    {
                        Command = new Command(async obj =>
                        {
                            // The same guard as the other link: it returns without navigating
                            // unless the context is an ISegment.
                            if (!(BindingContext is Data.Models.Interfaces.ISegment segment))
                            {
                                return;
                            }

                            // Navigator.NavigateToSegmentCheckIn handles the check-in navigation,
                            // using the captured navigation and the tapped segment.
                            await Navigator.NavigateToSegmentCheckIn(navigation, segment);
                        })
                    });

        }
    }
}
