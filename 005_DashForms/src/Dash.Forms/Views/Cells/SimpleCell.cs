/*
 * Lays out a navigation-style row: a truncating title on the left and a bold ">" text arrow on the
 * right.
 */
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public class SimpleCell : ViewCell
    {
        public Label Title { get; }

        public Label Arrow { get; }

        public SimpleCell()
        {
            Title = new Label { TextColor = Styles.BlackTextColor, HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = 16, LineBreakMode = LineBreakMode.TailTruncation, FontFamily = Styles.DefaultFontFamily };
            // Only iOS centers the title vertically. Other platforms keep the label's default
            // vertical alignment.
            if (Device.RuntimePlatform == Device.iOS) 
            {
                Title.VerticalOptions = LayoutOptions.CenterAndExpand;
            }

            // The arrow is a text character rather than an image, fixed at 25x25 and centered
            // vertically at the row's end.
            Arrow = new Label { WidthRequest = 25, HeightRequest = 25, Text = ">", TextColor = Styles.Gray2, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    Title,
                    Arrow
                }
            };
        }
    }
}
