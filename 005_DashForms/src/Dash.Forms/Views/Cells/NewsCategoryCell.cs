/*
 * Builds a category heading cell: one large, bold title label that fills the width and is centered
 * vertically on a pearl-colored background. TitleLbl is the only exposed part. Padding 15 applies
 * to all four sides, and the single-child stack has no spacing.
 */
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public class NewsCategoryCell : ViewCell
    {
        public Label TitleLbl { get; }

        public NewsCategoryCell()
        {
            TitleLbl = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Styles.BlackTextColor,
                FontFamily = Styles.TitleFontFamily,
            };

            View = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    TitleLbl
                },
                BackgroundColor = Styles.PearlColor,
                Padding = 15
            };
        }
    }
}
