/*
 * Builds one tour page in code as a vertical stack: a cached image, a centred title, a
 * word-wrapped detail text and a hidden button. The caller fills the public controls and decides
 * whether the button shows. Pressing the button pops the modal page through Navigator.
 */
using Dash.Common.Localization.Resources;
using Dash.Forms.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    /// <summary>
    /// One page of the Dash Mobile tour: a picture, a title, a text and, on the last page, a button that closes the tour.
    /// </summary>
    public class TourPageTemplateView : ContentView
    {
        public CachedImage ImageProperty { get; }

        public Label TitleProperty { get; }

        public Label DetailProperty { get; }

        public Button GetStartedBtn { get; }

        public TourPageTemplateView()
        {
            // The height is fixed at 220, and AspectFit scales the picture to fit inside it
            // without cropping.
            ImageProperty = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 220,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            TitleProperty = new Label
            {
                Style = Styles.BlackTitleStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            DetailProperty = new Label
            {
                Style = Styles.NormalGrayLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };

            // Starts hidden, so the button appears only on pages where the caller sets IsVisible
            // to true.
            GetStartedBtn = new Button
            {
                Text = LocalizedStrings.GetStarted,
                Style = Styles.ActionButtonStyle,
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = false,
                Command = new Command(ExecuteGetStartedAsync)
            };

            // The padding is 30 left and right, 40 on top and 20 at the bottom, and there are 20
            // units between the four children.
            Content = new StackLayout
            {
                Padding = new Thickness(30, 40, 30, 20),
                Spacing = 20,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    ImageProperty,
                    TitleProperty,
                    DetailProperty,
                    GetStartedBtn
                }
            };
        }

        /// <summary>
        /// async void because Command takes an Action. The command returns as soon as the pop
        /// starts, without waiting for it.
        /// </summary>
        private async void ExecuteGetStartedAsync()
        {
            await Navigator.PopModalPageAsync(Navigation);
        }
    }
}
