/*
 * Builds a list cell that shows one trip segment: an icon, a date, a time range, a title and a
 * description, a city and weather row, and a row of action links. The constructor creates every
 * view, nests them in stack layouts and two overlapping grids, and then binds each view to
 * properties of the cell's BindingContext, which is expected to be a segment. Several bindings
 * take the whole context through the "." path and use function converters to work out margins,
 * padding and vertical alignment from the segment. Tapping the alternate-flights or check-in link
 * reads the BindingContext at that moment and pushes a page through the INavigation passed to the
 * constructor.
 */
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using FFImageLoading.Forms;
using System;
using System.Collections;
using Xamarin.Forms;
using Resources=Dash.Common.Localization.Resources;

namespace Dash.Forms.Views.Cells.TripConnectionsCells
{
    /// <summary>
    /// All layout and binding setup happens once, in the constructor. When a recycled cell gets a
    /// new segment, only its BindingContext changes, and the bindings refresh the views.
    /// </summary>
    public class BigPlainCell : ViewCell
    {
        /// <summary>
        /// Backing field for the lazily created inverse-boolean converter. It is static, so every
        /// cell instance shares one converter.
        /// </summary>
        private static IValueConverter _inverseBooleanConverter;

        /// <summary>
        /// The converter is created on first access and reused after that. It is used only to hide
        /// the time row for all-day segments.
        /// </summary>
        private static IValueConverter InverseBooleanConverter =>
            _inverseBooleanConverter ?? (_inverseBooleanConverter = new InverseConverter(new BooleanConverter()));

        /// <summary>
        /// Converts the whole segment into the margin of the inner white box, using the segment's
        /// BgMargin extension.
        /// </summary>
        private readonly IValueConverter _bgMarginConverter =
            new FuncConverter<ISegment, Thickness>(SegmentExtensions.BgMargin);

        /// <summary>
        /// Converts the whole segment into the margin of the outer grey box, which sits behind the
        /// white box.
        /// </summary>
        private readonly IValueConverter _bgShadowMarginConverter =
            new FuncConverter<ISegment, Thickness>(SegmentExtensions.BgShadowMargin);

        /// <summary>
        /// Padding for the text content follows the background's top margin, so the text stays
        /// inside the white box. For example, a BgMargin top of 10 gives a padding of (30, 15, 30,
        /// 2).
        /// </summary>
        private readonly IValueConverter _mainStackLayoutPaddingConverter = new FuncConverter<ISegment, Thickness>(
            segment =>
            {
                var bgMargin = segment.BgMargin();
                return new Thickness(30, bgMargin.Top + 5, 30, 2);
            });

        /// <summary>
        /// These labels and the icon are public, so code outside the constructor can reach the
        /// cell's main views. The city and weather views stay local.
        /// </summary>
        public Label DetailLbl { get; }
        public Label TitleLbl { get; }
        public Label DateLbl { get; }
        public CachedImage Icon { get; }
        public Label StartTimeLbl { get; }
        public Label EndTimeLbl { get; }

        /// <summary>
        /// The navigation argument is captured by the tap commands below and used later, when a
        /// link is tapped.
        /// </summary>
        public BigPlainCell(INavigation navigation)
        {
            // The icon is a fixed 30x30 square, the same size as the weather image, so the two
            // rows line up.
            Icon = new CachedImage
            {
                WidthRequest = 30,
                HeightRequest = 30
            };

            DetailLbl = new Label
            {
                TextColor = Styles.BlackTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily
            };

            TitleLbl = new Label
            {
                TextColor = Styles.BlackTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontFamily = Styles.TitleFontFamily
            };

            StartTimeLbl = new Label
            {
                Style = Styles.TimeLabelStyle
            };

            EndTimeLbl = new Label
            {
                Style = Styles.TimeLabelStyle
            };

            DateLbl = new Label
            {
                TextColor = Styles.BlackTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily
            };

            // Start time, a literal " - " separator and end time. The whole row is hidden for
            // all-day segments.
            var timeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children =
                {
                    StartTimeLbl,
                    new Label
                    {
                        Text = " - ",
                        Style = Styles.TimeLabelStyle
                    },
                    EndTimeLbl
                }
            };

            // Text column, top to bottom: date, time range, title and detail. The title expands
            // vertically and truncates at the tail.
            var vTextStack = new StackLayout
            {
                Spacing = 1,
                Children =
                {
                    DateLbl,
                    timeLayout,
                    TitleLbl,
                    DetailLbl
                }
            };

            var cityWithStarsImage = new CachedImage
            {
                WidthRequest = 30,
                HeightRequest = 30
            };

            var cityLbl = new Label
            {
                TextColor = Styles.BlackTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            var temperatureLbl = new Label
            {
                TextColor = Styles.BlackTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };

            var weatherStackLayout = new StackLayout
            {
                Spacing = 1,
                Children =
                {
                    cityLbl,
                    temperatureLbl
                }
            };

            // Main row: the segment icon next to the text column.
            var cityWithStarsStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    Icon,
                    vTextStack
                }
            };

            // Second row: the weather icon next to the city and temperature labels.
            var weatherStarsStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    cityWithStarsImage,
                    weatherStackLayout
                }
            };

            // Link labels have a fixed height of 35 and are aligned to the end. Each one's
            // visibility is bound to a flag on the segment further down.
            var alternativeFlightsLbl = new Label
            {
                Text = Resources.LocalizedStrings.AlternateFlights.ToUpper(),
                Style = Styles.LinkLabelStyle,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 35
            };

            var checkInLbl = new Label
            {
                Text = Resources.LocalizedStrings.CheckIn.ToUpper(),
                Style = Styles.LinkLabelStyle,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 35
            };

            var amenitiesLbl = new Label
            {
                Text = Resources.LocalizedStrings.IncludedAmenitiesAvailable,
                TextColor = Styles.BlackTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start
            };

            // The amenities notice and the two links share one row, which is pushed to the end of
            // the cell.
            var horizontalStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = 0,
                Spacing = 15,
                Children =
                {
                    amenitiesLbl,
                    alternativeFlightsLbl,
                    checkInLbl
                }
            };

            var mainStackLayout = new StackLayout
            {
                Spacing = 5,
                Children =
                {
                    cityWithStarsStackLayout,
                    weatherStarsStackLayout,
                    horizontalStackLayout
                }
            };

            // The stretched background image has a 15-unit horizontal margin, and its vertical
            // alignment depends on where the segment sits among its siblings.
            var bkgImage = new Image
            {
                Margin = new Thickness(15, 0, 15, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Aspect = Aspect.Fill
            };

            var innerBkgBoxView = new BoxView
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var outerBkgBoxView = new BoxView
            {
                BackgroundColor = Color.FromRgba(196, 196, 196, 200),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // All three views share cell (0,0), so they overlap. The grey box is drawn first, then
            // the image, and the white box ends up on top.
            var gridLayout = new Grid
            {
                Children =
                {
                    {
                        outerBkgBoxView,
                        0,
                        0
                    },
                    {
                        bkgImage,
                        0,
                        0
                    },
                    {
                        innerBkgBoxView,
                        0,
                        0
                    }
                }
            };

            // The text content sits in the same cell as the background grid and is drawn over it.
            var gridLayout2 = new Grid
            {
                Children =
                {
                    {
                        gridLayout,
                        0,
                        0
                    },
                    {
                        mainStackLayout,
                        0,
                        0
                    }
                }
            };

            // The root layout carries the pearl background color and holds the layered grid.
            View = new StackLayout
            {
                BackgroundColor = Styles.PearlColor,
                Padding = new Thickness(-1),
                Children =
                {
                    gridLayout2
                }
            };

            // These bindings use plain property paths on the BindingContext. The nameof targets
            // refer to TripSegment members, but any context with matching property names will
            // bind.
            bkgImage.SetBinding(Image.SourceProperty, "CellBackground");

            DetailLbl.SetBinding(Label.TextProperty, nameof(TripSegment.Description));
            TitleLbl.SetBinding(Label.TextProperty, nameof(TripSegment.Title));
            StartTimeLbl.SetBinding(Label.TextProperty, nameof(TripSegment.StartTime));
            EndTimeLbl.SetBinding(Label.TextProperty, nameof(TripSegment.EndTime));
            DateLbl.SetBinding(Label.TextProperty, nameof(TripSegment.FormattedDate));
            Icon.SetBinding(CachedImage.SourceProperty, nameof(TripSegment.Icon));

            // A segment whose Position differs from BrothersCount centers the background image;
            // one whose Position equals BrothersCount aligns it to the start. For example,
            // position 2 of 3 is centered and position 3 of 3 is aligned to the start.
            var converter = new FuncConverter<ISegment, LayoutOptions>(segment =>
                segment.BrothersCount != segment.Position ? LayoutOptions.Center : LayoutOptions.Start);

            // This converter ignores the segment and always gives FillAndExpand. It is bound so
            // that both boxes fill the cell vertically.
            var converter2 = new FuncConverter<ISegment, LayoutOptions>(segment => LayoutOptions.FillAndExpand);

            // The "." path passes the whole BindingContext to the converter instead of one
            // property.
            bkgImage.SetBinding(View.VerticalOptionsProperty, ".", converter: converter);
            innerBkgBoxView.SetBinding(View.VerticalOptionsProperty, ".", converter: converter2);
            outerBkgBoxView.SetBinding(View.VerticalOptionsProperty, ".", converter: converter2);
            alternativeFlightsLbl.SetBinding(VisualElement.IsVisibleProperty, nameof(TripSegment.AlternateFlightsVisibility));
            checkInLbl.SetBinding(VisualElement.IsVisibleProperty, nameof(TripSegment.CheckInVisibility));
            // The amenities notice shows only when the list is non-null and has at least one item.
            // A null or empty list hides it.
            amenitiesLbl.SetBinding(VisualElement.IsVisibleProperty, nameof(TripSegment.HotelAmenities),
                converter: new FuncConverter<IList, bool>(l => l != null && l.Count > 0));
            // The time row is visible exactly when IsAllDay is false.
            timeLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(TripSegment.IsAllDay), converter: InverseBooleanConverter);
            // The margins and the padding all come from the same segment, so the text padding
            // stays consistent with the white box it sits in.
            innerBkgBoxView.SetBinding(View.MarginProperty, ".", BindingMode.TwoWay, _bgMarginConverter);
            outerBkgBoxView.SetBinding(View.MarginProperty, ".", BindingMode.TwoWay, _bgShadowMarginConverter);
            mainStackLayout.SetBinding(Layout.PaddingProperty, ".", BindingMode.TwoWay, _mainStackLayoutPaddingConverter);
            cityLbl.SetBinding(Label.TextProperty, nameof(TripSegment.CityAndState));
            temperatureLbl.SetBinding(Label.TextProperty, nameof(TripSegment.Weather));
            cityWithStarsImage.SetBinding(CachedImage.SourceProperty, nameof(TripSegment.WeatherIcon));

            // The command checks the cell's context when the link is tapped, not when the cell is
            // built, so a recycled cell opens the segment it currently shows.
            alternativeFlightsLbl.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async obj =>
                {
                    // The second page argument is 0 only when the runtime type is exactly
                    // CurrentTripSegment. Subclasses and every other segment type get 1. A context
                    // that isn't an ISegment does nothing.
                    if (BindingContext is ISegment segment)
                        await Navigator.PushPageAsync(navigation,
                            new AlternateFlightsPage(Resources.LocalizedStrings.AlternateFlights,
                                segment.GetType() == typeof(CurrentTripSegment) ? 0 : 1, segment));
                })
            });

            checkInLbl.GestureRecognizers.Clear();
            checkInLbl.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async obj =>
                {
                    // Check-in navigation is handed to the navigator with the current segment. It
                    // is skipped when the context isn't an ISegment.
                    if (BindingContext is ISegment segment) await Navigator.NavigateToSegmentCheckIn(navigation, segment);
                })
            });
        }
    }
}
