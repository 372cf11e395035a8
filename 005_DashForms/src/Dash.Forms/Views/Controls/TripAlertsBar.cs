/*
 * Shows one trip alert as a card: a 25-unit icon beside a delay message that is cut off at its end
 * when too long. Callers set the icon source and the text through the exposed properties. A
 * platform check gives Android a shadow and a light border, while other platforms draw no shadow.
 */
using Dash.Forms.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views.Controls
{
    public class TripAlertView : Frame
    {
        public CachedImage AlertIcon { get; }
        public Label DelayInfo { get; }

        public TripAlertView()
        {
            this.AlertIcon = new CachedImage()
            {
                WidthRequest = 25,
                HeightRequest = 25,
            };

            this.DelayInfo = new Label()
            {
                TextColor = Styles.Gray3,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Styles.DefaultFontFamily
            };

            var topLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    this.AlertIcon,
                    this.DelayInfo,
                }
            };

            // The runtime platform name is compared with a literal string, so every other
            // platform, including iOS, takes the else branch.
            if (Device.RuntimePlatform == "Android")
            {
                this.HasShadow = true;
                this.BorderColor = Color.FromRgba(196, 196, 196, 200);
            }
            else
            {
                this.HasShadow = false;
            }

            this.Margin = new Thickness(15, 0, 15, 15);
            this.BackgroundColor = Color.FromRgb(228, 228, 224);
            this.Content = topLayout;
        }
    }
}
