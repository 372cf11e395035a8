/*
 * Builds a white, tab-aware page with a custom back bar and a MainView that subclasses fill in.
 * The bar's action icon is preset to call the advisor. Android stacks the bar, MainView and a
 * bottom TabControlView; other platforms place a primary-colored box the height of the status bar
 * above the bar and never create the bottom bar. The page listens for "OnDataRefresh" only while
 * visible, and each message refreshes the alerts badge, through the tabbed page's command on iOS
 * or by copying App.NotificationNumber into the bottom bar otherwise. Icon-container taps run the
 * command most recently passed to ConfigureActionBarIcon.
 */
using System.Windows.Input;
using Dash.Common.Localization.Resources;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Controls;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public abstract class BaseBackNavBarContentPage : ContentPage, ITabbedPage
    {
        /// <summary>
        /// Holds the call-advisor command from the constructor until a subclass calls
        /// ConfigureActionBarIcon again.
        /// </summary>
        private ICommand _actionCommand;

        protected ContentView MainView { get; }

        protected CustomBackNavigationBar NavigationBar { get; }

        /// <summary>
        /// Created only on Android; null on every other platform.
        /// </summary>
        public TabControlView BottomNavigationBar { get; }
        public int SelectedIndex { get; }

        protected BaseBackNavBarContentPage(string title, int selectedIndex)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White;

            NavigationBar = new CustomBackNavigationBar(Navigation, title, "ic_callagent.png")
            {
            };
            SelectedIndex = selectedIndex;
            // This runs before the tap recognizer exists, which is harmless because the recognizer
            // reads _actionCommand only when a tap happens.
            ConfigureActionBarIcon("ic_callagent.png", LocalizedStrings.CallAdvisor, new Command(CallAdvisor));

            // Removes the bar's own handlers so that a tap runs only the stored action command.
            NavigationBar.IconContainer.GestureRecognizers.Clear();
            NavigationBar.IconContainer.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(ExecuteActionCommand)
            });

            MainView = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                BottomNavigationBar = new TabControlView(selectedIndex, false);

                var containerStackLayout = new StackLayout
                {
                    Spacing = 0
                };

                containerStackLayout.Children.Add(NavigationBar);
                containerStackLayout.Children.Add(MainView);
                containerStackLayout.Children.Add(BottomNavigationBar);

                Content = containerStackLayout;
            }
            else
            {
                var primaryColor = Helpers.Styles.PrimaryColor;
                var statusBarBoxView = new BoxView
                {
                    BackgroundColor = primaryColor,
                    HeightRequest = ScreenHelper.Instance.StatusBarHeight
                };

                // Keeps the content area white even though the status-bar box above it is
                // primary-colored.
                MainView.BackgroundColor = Color.White;

                var containerStackLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Spacing = 0
                };

                containerStackLayout.Children.Add(statusBarBoxView);
                containerStackLayout.Children.Add(NavigationBar);
                containerStackLayout.Children.Add(MainView);

                Content = containerStackLayout;
            }

            // Called last because on Android it writes to BottomNavigationBar, which must already
            // exist.
            SetNotificationNumber();
        }

        protected override void OnDisappearing()
        {
            // Paired with the Subscribe in OnAppearing, so a hidden page ignores refresh messages
            // and subscribes again when it reappears.
            MessagingCenter.Unsubscribe<string>(this, "OnDataRefresh");
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            // Matches "OnDataRefresh" messages sent with a string sender; OnDataRefresh ignores
            // that value.
            MessagingCenter.Subscribe<string>(this, "OnDataRefresh", OnDataRefresh);

            if (Device.RuntimePlatform == Device.iOS)
            {
                App.AppNavigation = Navigation;
            }

            base.OnAppearing();
        }

        private void ExecuteActionCommand()
        {
            _actionCommand?.Execute(null);
        }

        /// <summary>
        /// Wrapped in a Command in the constructor; nothing runs after the awaited call.
        /// </summary>
        private static async void CallAdvisor()
        {
            await ContactTravelAdvisorService.Instance.CallAdvisorAsync();
        }

        /// <summary>
        /// Sets the icon and stores the command; the label stays hidden unless iconTitle is
        /// non-blank. For example, the constructor's call shows both the call-agent icon and the
        /// localized call-advisor text, with the icon centered vertically.
        /// </summary>
        protected void ConfigureActionBarIcon(string iconSource, string iconTitle, ICommand command)
        {
            NavigationBar.IconTitle.IsVisible = false;
            NavigationBar.Icon.Source = iconSource;
            _actionCommand = command;
            if (string.IsNullOrWhiteSpace(iconTitle))
                return;

            NavigationBar.IconTitle.IsVisible = true;
            NavigationBar.IconTitle.Text = iconTitle;

            NavigationBar.Icon.VerticalOptions = LayoutOptions.CenterAndExpand;
        }

        private void OnDataRefresh(string message)
        {
            SetNotificationNumber();
        }

        public void SetNotificationNumber()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                App.TabbedPage?.UpdateAlertsBadge?.Execute(null);
            }
            else
            {
                // Copies the app-wide count as it stands when a refresh arrives or the page is
                // built.
                BottomNavigationBar.BottomNavigation.AlertsBadgeNumber = App.NotificationNumber;
            }
        }
    }
}
