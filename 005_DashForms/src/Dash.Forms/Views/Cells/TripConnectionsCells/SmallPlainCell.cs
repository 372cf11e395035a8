/*
 * Builds a list cell for one trip segment: an icon beside a stack of date, start–end time, title
 * and description, drawn on a white card with a grey shadow card behind it, all over a stretched
 * background image. The whole view tree is built once in the constructor, and every value comes
 * from bindings against the cell's BindingContext, which is read as an ISegment. The card margins
 * and the content padding are computed per segment by converters that wrap SegmentExtensions
 * methods. The time row is hidden for all-day segments.
 */
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells.TripConnectionsCells
{
    public class SmallPlainCell : ViewCell
    {
        /// <summary>
        /// Static backing field, so every cell shares one inverse converter; the property below
        /// creates it on first access through the ?? assignment and reuses it afterwards.
        /// </summary>
        private static IValueConverter _inverseBooleanConverter;
        private static IValueConverter InverseBooleanConverter 
            => _inverseBooleanConverter 
               ?? (_inverseBooleanConverter = new InverseConverter(new BooleanConverter()));
        /// <summary>
        /// These converters take the whole segment rather than one property, because their bindings
        /// use the path "." and so receive the BindingContext itself.
        /// </summary>
        private readonly IValueConverter _bgMarginConverter;
        private readonly IValueConverter _bgShadowMarginConverter;
        private readonly IValueConverter _infoContainerPaddingConverter;

        public Label DetailLbl { get; }
        public Label TitleLbl { get; }
        public Label DateLbl { get; }
        public CachedImage Icon { get; }
        public Label StartTimeLbl { get; }
        public Label EndTimeLbl { get; }


        public SmallPlainCell()
        {
            _bgMarginConverter
                = new FuncConverter<ISegment, Thickness>(SegmentExtensions.BgMargin);
            _bgShadowMarginConverter
                = new FuncConverter<ISegment, Thickness>(SegmentExtensions.BgShadowMargin);
            // Derives the content padding from the same margin the white card gets, so the text
            // stays inside the card's vertical edges.
            _infoContainerPaddingConverter
                = new FuncConverter<ISegment, Thickness>(
                    segment =>
                    {
                        Thickness bgMargin = SegmentExtensions.BgMargin(segment);
                        // Example: if BgMargin returns a top of 10 and a bottom of 0, the padding
                        // becomes (30, 15, 30, 5), which keeps the text 5 units inside the card at
                        // top and bottom.
                        return new Thickness(30, bgMargin.Top + 5, 30, bgMargin.Bottom + 5);
                    });

            
            
            Icon = new CachedImage()
            {
                WidthRequest = 30,
                HeightRequest = 30
            };
            
            DetailLbl = new Label()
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
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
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

            // Start time, a literal " - " separator and end time sit on one row, so the whole
            // range can be hidden at once by binding this layout's visibility.
            var timeLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = 
                {
                    StartTimeLbl,
                    new Label { Text = " - ", Style = Styles.TimeLabelStyle},
                    EndTimeLbl
                }
            };

            var infoLayout = new StackLayout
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

            var containerLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    Icon,
                    infoLayout
                }
            };

            // This image is the lowest layer. The layout bounds set further down stretch it over
            // the full cell, and Aspect.Fill distorts it to fit.
            Image bg = new Image()
            {
                Margin = new Thickness(15, 0, 15, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill
            };

            BoxView background = new BoxView()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The grey, partly transparent box goes first in the shared grid cell, so the white
            // box is drawn on top of it. The grey shows only where BgShadowMargin leaves it larger
            // than the white box.
            BoxView backgroundShadow = new BoxView
            {
                BackgroundColor = Color.FromRgba(196, 196, 196, 200),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Grid bgGrid = new Grid
            {
                Children =
                {
                    {backgroundShadow, 0, 0},
                    {background,       0, 0},
                }
            };

            // Both children occupy cell (0,0), so the icon and text layout is drawn over the card
            // pair.
            Grid contentGrid = new Grid
            {
                Children =
                {
                    {bgGrid, 0, 0},
                    {containerLayout, 0, 0}
                }
            };

            // Proportional flags with bounds (0,0,1,1) give both children the full size of the
            // layout. The background image is added first, so the content grid covers it.
            AbsoluteLayout absLayout = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutFlags(bg, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(bg, new Rectangle(0, 0, 1, 1));
            absLayout.Children.Add(bg);
            AbsoluteLayout.SetLayoutFlags(contentGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(contentGrid, new Rectangle(0, 0, 1, 1));
            absLayout.Children.Add(contentGrid);

            StackLayout absCell = new StackLayout
            {
                BackgroundColor = Styles.PearlColor,
                Padding = -1,
                Children =
                {
                    absLayout
                }
            };

            // The view tree is complete here. Everything below wires it to the segment, so the
            // cell shows nothing until a BindingContext is set.
            View = absCell;
            
            
            
            // The "." path passes the entire segment to the converter. The padding is recomputed
            // whenever the BindingContext changes.
            containerLayout.SetBinding(
                Layout.PaddingProperty,
                ".",
                BindingMode.OneWay,
                _infoContainerPaddingConverter,
                null);
            // Each card's margin is recomputed from the bound segment, so a segment can shrink or
            // offset its card within the cell.
            background.SetBinding(
                View.MarginProperty,
                ".",
                BindingMode.TwoWay,
                _bgMarginConverter,
                null);
            backgroundShadow.SetBinding(
                View.MarginProperty, 
                ".",
                BindingMode.TwoWay,
                _bgShadowMarginConverter,
                null);
            bg.SetBinding(Image.SourceProperty, nameof(ISegment.CellBackground));
            DetailLbl.SetBinding(Label.TextProperty, nameof(ISegment.Description));
            TitleLbl.SetBinding(Label.TextProperty, nameof(ISegment.Title));
            DateLbl.SetBinding(Label.TextProperty, nameof(ISegment.FormattedDate));
            StartTimeLbl.SetBinding(Label.TextProperty, nameof(ISegment.StartTime));
            EndTimeLbl.SetBinding(Label.TextProperty, nameof(ISegment.EndTime));
            Icon.SetBinding(CachedImage.SourceProperty, nameof(ISegment.Icon));
            // The inverse converter hides the time row when IsAllDay is true and shows it when
            // IsAllDay is false.
            timeLayout.SetBinding(
                VisualElement.IsVisibleProperty,
                nameof(ISegment.IsAllDay),
                converter: InverseBooleanConverter);
        }
    }
}
