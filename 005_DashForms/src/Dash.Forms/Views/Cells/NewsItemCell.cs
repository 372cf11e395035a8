/*
 * Builds a news list cell that stacks a bold medium title, a small gray publish date and an HTML
 * content preview, in that order, on a white background. The preview is an HtmlLabel set to drop a
 * fixed list of tags, remove whitespace, override styling with the cell's font and color, use an
 * approximate maximum length of 150, and not be selectable. All three labels are exposed for
 * callers to fill.
 */
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public class NewsItemCell : ViewCell
    {
        public Label TitleLbl { get; }

        public HtmlLabel ContentLbl { get; }

        public Label PublishDateLbl { get; }

        /// <summary>
        /// Because the field is static, every cell shares this one array, and editing its elements
        /// would change what all cells remove.
        /// </summary>
        static readonly string[] _htmlTagsToRemove =
            {
                "p", "br", "span", "b", "strong", "i", "em", "center", "div", "table", "tr", "td",
                "th", "tbody", "thead", "tfoot", "script", "img", "h1", "h2", "h3", "h4", "h5", "h6"
            };

        public NewsItemCell()
        {
            TitleLbl = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Styles.BlackTextColor,
                FontFamily = Styles.TitleFontFamily,
            };

            ContentLbl = new HtmlLabel
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily,
                TextColor = Styles.BlackTextColor,
                ApproximateMaxLength = 150,
                OverrideStyling = true,
                RemoveWhitespace = true,
                Selectable = false,
                HtmlTagsToRemove = _htmlTagsToRemove
            };

            PublishDateLbl = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Styles.GrayTextColor,
                FontFamily = Styles.DefaultFontFamily,
            };

            // Thickness(15, 5) puts 15 on the left and right and 5 above and below the stacked
            // labels.
            View = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    TitleLbl,
                    PublishDateLbl,
                    ContentLbl,
                },
                BackgroundColor = Color.White,
                Spacing = 5,
                Padding = new Thickness(15, 5)
            };
        }
    }
}
