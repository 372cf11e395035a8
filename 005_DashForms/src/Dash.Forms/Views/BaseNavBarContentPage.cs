/*
 * Base for tab root pages: a white page without the platform bar that holds a CustomNavigationBar
 * and a bottom TabControlView opened at selectedIndex. It leaves Content for subclasses to assign.
 * Tab switches from the bottom bar reach the virtual OnFragmentPageChange, and while visible the
 * page listens for "OnDataRefresh" to update the alerts badge. Badge and tab updates are queued
 * onto the main thread.
 */
using Dash.Forms.CustomRenderers;
using Dash.Forms.Views.Controls;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public abstract class BaseNavBarContentPage : ContentPage, ITabbedPage
    {
        public CustomNavigationBar NavigationBar { get; }

        public TabControlView BottomNavigationBar { get; }
        public int SelectedIndex { get; }

        protected BaseNavBarContentPage(int selectedIndex)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White;

            NavigationBar = new CustomNavigationBar
            {
            };
            SelectedIndex = selectedIndex;

            BottomNavigationBar = new TabControlView(selectedIndex, true);
            // Routes tab switches made on the bottom bar to OnFragmentPageChange, which subclasses
            // override to swap their content.
            BottomNavigationBar.OnFragmentPageChange += OnFragmentPageChange;

            SetAlertsBadgeNumber();
        }

        /// <summary>
        /// Does nothing by default.
        /// </summary>
        public virtual void OnFragmentPageChange(int indexView)
        {
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<string>(this, "OnDataRefresh");
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<string>(this, "OnDataRefresh", OnDataRefresh);

            if (Device.RuntimePlatform == Device.iOS)
            {
                App.AppNavigation = Navigation;
            }

            base.OnAppearing();
        }

        private void OnDataRefresh(string message)
        {
            SetAlertsBadgeNumber();
        }

        public void SetAlertsBadgeNumber()
        {
            // App.NotificationNumber is read when the queued action runs, not when this method is
            // called.
            Device.BeginInvokeOnMainThread(() => BottomNavigationBar.BottomNavigation.AlertsBadgeNumber = App.NotificationNumber);
        }

        public void SetMoreBadgeNumber(int value)
        {
            Device.BeginInvokeOnMainThread(() => BottomNavigationBar.BottomNavigation.MoreBadgeNumber = value);
        }

        /// <summary>
        /// Switches tabs from code. It notifies the subclass first, then refreshes the bar's items
        /// and selected index, so content and tab highlight change together on the main thread.
        /// </summary>
        public void ChangeTab(int index)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnFragmentPageChange(index);
                BottomNavigationBar.ItemsUpdated(index);
                BottomNavigationBar.BottomNavigation.SelectedIndex = index;
            });

        }
    }
}
