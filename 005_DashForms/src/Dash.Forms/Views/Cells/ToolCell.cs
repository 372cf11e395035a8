/*
 * Builds a navigation-style list cell: a 25x25 image, a single-line title and a bold ">" chevron
 * in one horizontal row. The chevron is pushed to the right edge to show that the row leads
 * somewhere. On iOS the icon and title are also centred vertically through their layout options.
 * Callers set the title text and image source through the public properties.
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
	/// <summary>
	/// Row view whose chevron is fixed text; only the title and icon change per item.
	/// </summary>
	public class ToolCell : ViewCell
    {
        /// <summary>
        /// Title label
        /// </summary>
        public Label TitleLbl { get; }

        /// <summary>
        /// Icon image
        /// </summary>
        public CachedImage Icon { get; }

        /// <summary>
        /// Image and chevron are both 25x25, so the row height stays steady whether or not an image
        /// loads.
        /// </summary>
        public ToolCell()
        {
            // Icon
            Icon = new CachedImage() { WidthRequest = 25, HeightRequest = 25 };

            // Title label
            TitleLbl = new Label() { TextColor = Styles.BlackTextColor, FontSize = 16, LineBreakMode = LineBreakMode.TailTruncation, FontFamily = Styles.DefaultFontFamily };

            // iOS alone gets CenterAndExpand here; other platforms keep the default vertical
            // options for these two views.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Icon.VerticalOptions = LayoutOptions.CenterAndExpand;
                TitleLbl.VerticalOptions = LayoutOptions.CenterAndExpand;
            }
            

            // Chevron
            var chevron = new Label() { WidthRequest = 25, HeightRequest = 25, Text = ">", TextColor = Styles.Gray2, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

            // Cell layout
            var layout = new StackLayout()
            {
                Padding = 10,
                Children =
                {
                    new StackLayout()
                    {
                        // Items run left to right as icon, title, chevron, with 10 units of
                        // spacing; the chevron's EndAndExpand takes up the leftover width.
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Spacing = 10,
                        Children =
                        {
                            Icon,
                            TitleLbl,
                            chevron
                        }
                    }
                }
            };

            // The outer stack adds 10 units of padding around the row.
            View = layout;
        }
    }
}
