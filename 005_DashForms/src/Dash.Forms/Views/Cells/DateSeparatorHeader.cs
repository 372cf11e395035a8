/*
 * Builds a list header cell holding one small bold label on a pearl-coloured strip padded 15
 * horizontally and 8 vertically. Nothing here binds the label, so the caller fills it through
 * Text.
 */
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    /// <summary>
    /// The header of a group of segments that share a day.
    /// </summary>
    public class DateSeparatorHeader : ViewCell
    {
        /// <summary>
        /// Public so the list code can set the day text directly on each header instance.
        /// </summary>
        public Label Text { get; }

        public DateSeparatorHeader()
        {
            Text = new Label
            {
                Style = Styles.BlackSmallBoldLabelStyle,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            View = new StackLayout
            {
                BackgroundColor = Styles.PearlColor,
                Padding = new Thickness(15, 8),
                Children =
                {
                    Text
                }
            };
        }
    }
}
