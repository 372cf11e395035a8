/*
 * Builds a list cell with a text-based icon label followed by a title in one horizontal row. The
 * icon's font size depends on the platform, and on iOS both labels also get vertical centring
 * through layout options. Callers fill both labels through the public properties.
 */
using Xamarin.Forms;
using Dash.Forms.Helpers;
using Dash.Common.Localization;
using FFImageLoading.Forms;
using Dash.Data.Models.Dto;
using Dash.Forms.DependencyServices;
using Dash.Data;

namespace Dash.Forms.Views.Cells
{
    public class TextIconCell : ViewCell
    {
        public Label TitleLbl { get; }

        /// <summary>
        /// Icon shown as label text, so its size comes from FontSize rather than a width or height
        /// request.
        /// </summary>
        public Label IconLbl { get; }

        public TextIconCell()
        {
            // Icon
            var iconFontSize = 0.0;
            // Picks the icon font size by platform: iOS uses 40, Android 25, and any other
            // platform 15.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    iconFontSize = 40;
                    break;
                case Device.Android:
                    iconFontSize = 25;
                    break;
                default:
                    iconFontSize = 15;
                    break;
            }
            // A horizontal margin of 5 on each side keeps the icon glyph away from the cell edge
            // and from the title.
            IconLbl = new Label() { TextColor = Styles.BlackTextColor, FontSize = iconFontSize, Margin = new Thickness(5, 0), VerticalTextAlignment = TextAlignment.Center, FontFamily = Styles.DefaultFontFamily };

            // Title label
            TitleLbl = new Label() { TextColor = Styles.BlackTextColor, FontSize = 15, LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, FontFamily = Styles.DefaultFontFamily };

            // Only iOS adds CenterAndExpand; on other platforms the labels rely on
            // VerticalTextAlignment for centring.
            if (Device.RuntimePlatform == Device.iOS)
            {
                 IconLbl.VerticalOptions = LayoutOptions.CenterAndExpand;
                 TitleLbl.VerticalOptions = LayoutOptions.CenterAndExpand;

            }
            

            // Cell layout
            var layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Padding = 10,
                Children =
                {
                    IconLbl,
                    TitleLbl,
                }
            };

            // Padding and spacing of 10 separate the icon from the title and from the cell edges.
            View = layout;
        }
    }
}
