/*
 * Builds a white page that hides the platform navigation bar and stacks a custom back-navigation
 * bar above MainView, which fills the remaining space and which subclasses fill in. On iOS a
 * primary-colored box the height of the status bar goes on top, and the page background becomes
 * the primary color; other platforms get only the bar and MainView. Taps on the bar's icon
 * container go through ExecuteActionCommand to whichever command ConfigureNavigationBarText last
 * stored, so subclasses set the action after construction. On iOS, construction also asks the
 * tabbed page to refresh its alerts badge.
 */
using System.Windows.Input;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Views.Controls;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public abstract class BaseBackContentPage : ContentPage
    {
        /// <summary>
        /// Runs when the icon container is tapped; while null, taps do nothing.
        /// </summary>
        private ICommand _actionCommand;

        protected ContentView MainView { get; }

        protected CustomBackNavigationBar NavigationBar { get; }
        /// <summary>
        /// Assigned only on iOS, so on other platforms it stays null and callers must check it.
        /// </summary>
        public BoxView StatusBarBoxView { get; }

        protected BaseBackContentPage(string title)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White;

            NavigationBar = new CustomBackNavigationBar(Navigation, title, string.Empty);

            // Clearing first leaves the recognizer added below as the only tap handler on the
            // container, whatever the bar attached itself.
            NavigationBar.IconContainer.GestureRecognizers.Clear();
            // The recognizer calls ExecuteActionCommand instead of holding a fixed command, so
            // replacing _actionCommand later changes what a tap does without touching the
            // recognizers.
            NavigationBar.IconContainer.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(ExecuteActionCommand)
            });

            MainView = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            SetNotificationNumber();

            if (Device.RuntimePlatform == Device.iOS)
            {
                var primaryColor = Helpers.Styles.PrimaryColor;

                StatusBarBoxView = new BoxView
                {
                    BackgroundColor = primaryColor,
                    HeightRequest = Helpers.ScreenHelper.Instance.StatusBarHeight
                };

                // Replaces the white background set at the start, but only on iOS.
                BackgroundColor = Helpers.Styles.PrimaryColor;
                var stackLayout = new StackLayout
                {
                    Spacing = 0
                };

                stackLayout.Children.Add(StatusBarBoxView);
                stackLayout.Children.Add(NavigationBar);
                stackLayout.Children.Add(MainView);

                Content = stackLayout;
            }
            else
            {
                var containerStackLayout = new StackLayout
                {
                    Spacing = 0
                };

                containerStackLayout.Children.Add(NavigationBar);
                containerStackLayout.Children.Add(MainView);

                Content = containerStackLayout;
            }
        }

        /// <summary>
        /// Both null-conditionals make this a no-op when there is no tabbed page or it has no badge
        /// command.
        /// </summary>
        private static void SetNotificationNumber()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                App.TabbedPage?.UpdateAlertsBadge?.Execute(null);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Each time a page appears on iOS it overwrites the app-wide navigation, so the
                // page shown most recently wins.
                App.AppNavigation = Navigation;
            }
        }

        private void ExecuteActionCommand()
        {
            _actionCommand?.Execute(null);
        }

        /// <summary>
        /// The icon is always hidden and the command is stored even when the text is blank. For
        /// example, ("Done", cmd) shows "Done" centered at the default size and taps run cmd, while
        /// a call with no arguments hides the label and disables the tap action.
        /// </summary>
        protected void ConfigureNavigationBarText(string text = null, ICommand command = null)
        {
            NavigationBar.Icon.IsVisible = false;
            var hasTitle = !string.IsNullOrWhiteSpace(text);
            NavigationBar.IconTitle.IsVisible = hasTitle;
            _actionCommand = command;
            NavigationBar.IconTitle.Text = text;
            // Blank text returns before styling, so the hidden label keeps its previous font and
            // alignment.
            if(!hasTitle)
                return;

            NavigationBar.IconTitle.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            NavigationBar.IconTitle.VerticalTextAlignment = TextAlignment.Center;
            NavigationBar.IconTitle.VerticalOptions = LayoutOptions.CenterAndExpand;
        }
    }
}
