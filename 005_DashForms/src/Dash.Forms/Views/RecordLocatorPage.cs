/*
 * Shows an information screen with a text, an image and an OK button inside a scroll view. The OK
 * button pops the navigation stack that was passed in. On Android, each time the page appears it
 * hides the keyboard through the device service, unfocuses the given DashEntry and runs its
 * HideKeyboard command. It then records the screen view with the analytics tracker.
 */
using FFImageLoading.Forms;
using Dash.Common.Localization.Resources;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Xamarin.Forms;
using Dash.Util.Interfaces;

namespace Dash.Forms.Views
{
    public class RecordLocatorPage : BaseBackContentPage
    {
        private readonly DashEntry _entry;

        public RecordLocatorPage(INavigation navigation, DashEntry entry) : base(LocalizedStrings.RecordLocator)
        {
            _entry = entry;
            BackgroundColor = Styles.PearlColor;

            // An empty string leaves the navigation bar with no title text.
            ConfigureNavigationBarText("");

            var genericInfoLbl = new Label()
            {
                Text = LocalizedStrings.RecordLocatorInfoText, 
                TextColor = Styles.PrimaryColor, 
                Margin = 10, 
                HorizontalTextAlignment = TextAlignment.Center, 
                FontFamily = Styles.DefaultFontFamily
            };

            var genericCloseImage = new CachedImage
            {
                Source = "img_recordlocator.png",
                Aspect = Aspect.AspectFit,
            };

            var okButton = new Button
            {
                Style = Styles.ActionButtonStyle,
                Text = LocalizedStrings.OK,
                Margin = 10
            };

            var layout = new StackLayout
            {
                BackgroundColor = Styles.PearlColor, 
                Children = { genericInfoLbl, genericCloseImage, okButton }
            };

            var scrollView = new ScrollView
            {
                Content = layout, 
                BackgroundColor = Styles.PearlColor
            };
            MainView.Content = scrollView;


            // Pops the navigation passed to the constructor, not this page's own Navigation
            // property.
            okButton.Clicked += async (sender, e) =>
            {
                await navigation.PopAsync();
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Keyboard hiding runs only on Android; other platforms skip straight to tracking.
            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IDevice>().HideKeyboard();
                _entry.Unfocus();
                // The page itself is the command's parameter.
                _entry.HideKeyboard.Execute(this);
            }

            Dash.Util.AnalyticsTracker.Instance.TrackScreenView("Record Locator", @"C:\TFS04\Dash\DashMobile.App\Dash_DEV\Dash.Forms\Views\RecordLocatorPage.cs");
        }
    }
}
