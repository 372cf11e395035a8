/*
 * Shows a single label centred across and down a white padded row. The cell binds nothing itself,
 * so callers set or bind the text of TextLabel.
 */
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    /// <summary>
    /// A row holding one centred text, used where a list has nothing to show.
    /// </summary>
    public class CenteredTextCell : ViewCell
    {
        public Label TextLabel { get; }

        public CenteredTextCell()
        {
            // The label fills the width and centres its text, so lines of any length stay centred,
            // wrapped ones included.
            TextLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Styles.BlackTextColor,
                FontFamily = Styles.DefaultFontFamily,
            };

            // The padding gives the row its height around the label.
            View = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    TextLabel,
                },
                BackgroundColor = Color.White,
                Padding = new Thickness(15, 20)
            };
        }
    }
}
