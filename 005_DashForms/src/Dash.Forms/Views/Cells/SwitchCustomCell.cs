/*
 * Builds a settings-style list cell with a title on the left and a switch on the right in one
 * horizontal row, wrapped in a padded outer stack. Callers set the title text and bind or read the
 * switch through the two public properties.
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
    public class SwitchCustomCell : ViewCell
    {
        /// <summary>
        /// Long titles are cut with an ellipsis at the end, so the row keeps a single line next to
        /// the switch.
        /// </summary>
        public Label TitleLbl { get; }
        public Switch Switch { get; }

        public SwitchCustomCell()
        {
            // Title label
            TitleLbl = new Label() { TextColor = Styles.BlackTextColor, FontSize = 16, LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, FontFamily = Styles.DefaultFontFamily };

            // EndAndExpand pushes the switch to the right edge of the row, whatever the title
            // length.
            Switch = new Switch()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            // Cell layout
            var layout = new StackLayout()
            {
                Padding = 10,
                Children =
                {
                    new StackLayout()
                    {
                        // Horizontal orientation places the title and switch side by side, both
                        // centred vertically.
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            TitleLbl,
                            Switch,
                        }
                    }
                }
            };

            View = layout;
        }
    }
}
