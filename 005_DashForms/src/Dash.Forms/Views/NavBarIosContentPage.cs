/*
 * Hosts an IFragmentPage view in a ContentPage that hides the platform navigation bar and draws
 * its own header instead: a primary-colored strip the height of the status bar, a
 * CustomNavigationBar, then the view. It passes appearing and disappearing on to the view, and
 * while visible it listens for "OnDataRefresh" messages to refresh the alerts badge.
 */
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Controls;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public class NavBarIosContentPage : ContentPage
    {
        public CustomNavigationBar NavigationBar { get; }
        public IFragmentPage MainView { get; }

        public NavBarIosContentPage(IFragmentPage customView)
        {
            MainView = customView;
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White;

            NavigationBar = new CustomNavigationBar();
            SetNotificationNumber();

            var accentColor = Styles.PrimaryColor;
            var accentSegment = new BoxView
            {
                BackgroundColor = accentColor,
                HeightRequest = ScreenHelper.Instance.StatusBarHeight,
            };

            var segmentsStack = new StackLayout { Spacing = 0, BackgroundColor = Styles.PrimaryColor };
            segmentsStack.Children.Add(accentSegment);
            segmentsStack.Children.Add(NavigationBar);
            // The cast needs customView to be a View, or it throws InvalidCastException.
            segmentsStack.Children.Add((View)customView);
            Content = segmentsStack;
        }

        protected override void OnDisappearing()
        {
            MainView.OnDisappearing();
            
            // Matches the subscribe in OnAppearing, so each visible period holds exactly one
            // subscription.
            MessagingCenter.Unsubscribe<string>(this, "OnDataRefresh");
            
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            MainView.OnAppearing();
            
            MessagingCenter.Subscribe<string>(this, "OnDataRefresh", OnDataRefresh);
        
            App.AppNavigation = Navigation;
            
            // Records this page and its Navigation as the app's current base page for code
            // elsewhere to use.
            App.BasePageReference = this;
            
            base.OnAppearing();
        }

        private static void OnDataRefresh(string message)
        {
            SetNotificationNumber();
        }

        /// <summary>
        /// Posts the badge update to the main thread, and does nothing while App.TabbedPage or its
        /// command is null.
        /// </summary>
        private static void SetNotificationNumber()
        {
            Device.BeginInvokeOnMainThread(() =>
                App.TabbedPage?.UpdateAlertsBadge?.Execute(null));
        }
    }
}
