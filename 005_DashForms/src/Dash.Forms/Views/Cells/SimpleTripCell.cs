/*
 * Lays out a trip card: an icon beside three stacked labels (detail, bold title, date) inside a
 * bordered Frame over a pearl background. The icon and labels are exposed as properties and start
 * empty. Callers set their content.
 */
using Dash.Forms.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public class SimpleTripCell : ViewCell
    {
        public Label DetailLbl { get; }

        public Label TitleLbl { get; }

        public Label DateLbl { get; }

        public CachedImage Icon { get; }

        public SimpleTripCell()
        {
            // No Source is set here, so the icon shows nothing until a caller assigns one.
            Icon = new CachedImage() { WidthRequest = 30, HeightRequest = 30 };
            // Named sizes resolve to platform-specific point values. Detail and date use Micro,
            // and the title uses Medium.
            DetailLbl = new Label { TextColor = Styles.BlackTextColor, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), FontFamily = Styles.DefaultFontFamily };
            TitleLbl = new Label { TextColor = Styles.BlackTextColor, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold, FontFamily = Styles.TitleFontFamily };
            DateLbl = new Label { TextColor = Styles.BlackTextColor, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), FontFamily = Styles.DefaultFontFamily };

            var cardTxt = new StackLayout
            {
                Spacing = 1,
                Children = { DetailLbl, TitleLbl, DateLbl }
            };

            var icons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children = { Icon, cardTxt }
            };

            // The vertical stack holds only the icon row. Its spacing takes effect only if more
            // children are added.
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 15,
                Children = { icons }
            };

            // Android gets padding 10 and a shadow. Every other platform gets padding 8 and no
            // shadow.
            var isAndroid = Device.RuntimePlatform == Device.Android;
            var boundary = new Frame
            {
                Content = stack,
                BorderColor = Color.FromRgba(196, 196, 196, 200),
                Padding = isAndroid ? 10 : 8,
                HasShadow = isAndroid
            };

            View = new StackLayout
            {
                Padding = 10,
                BackgroundColor = Styles.PearlColor,
                Children = { boundary }
            };
        }
    }
}
