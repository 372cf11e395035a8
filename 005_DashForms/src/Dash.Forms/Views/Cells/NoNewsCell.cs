/*
 * Builds a plain message cell: a single small black label, centered vertically, inside a white
 * stack padded 15 on the left and right and 10 above and below. TextLabel is the only exposed part
 * and starts with no text.
 */
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public class NoNewsCell : ViewCell
    {
        public Label TextLabel { get; }

        public NoNewsCell()
        {
            TextLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Styles.BlackTextColor,
                FontFamily = Styles.DefaultFontFamily,
            };

            View = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    TextLabel,
                },
                BackgroundColor = Color.White,
                Spacing = 5,
                Padding = new Thickness(15, 10)
            };
        }
    }
}
