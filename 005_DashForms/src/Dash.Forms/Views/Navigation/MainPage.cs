/*
 * Hosts five section views in one vertical stack between a navigation bar and a bottom bar. Only
 * one is shown at a time, because each view's IsVisible is bound to a flag on a shared
 * MainPageViewModel, and OnFragmentPageChange forwards the tab index to that view model. The page
 * and the five views live in static fields, so each new MainPage replaces them, and the static
 * UnsubscribeMessages acts on whichever views they hold. Appearing and disappearing are passed on
 * to the visible section.
 */
using System.Linq;
using Dash.Data.Models.Interfaces;
using Dash.Forms.ViewModels;
using Xamarin.Forms;

namespace Dash.Forms.Views.Navigation
{
    public class MainPage : BaseNavBarContentPage
    {
        private readonly MainPageViewModel _mainPageViewModel;
        public static MainPage Instance;
        public static IFragmentPage MyTripView;
        public static IFragmentPage AllTripsView;
        public static IFragmentPage AlertsView;
        public static IFragmentPage NewsView;
        public static IFragmentPage MoreSettingsView;
        private bool _hasAppeared;


        public MainPage(int selectedIndex):base(selectedIndex)
        {
            Instance = this;
            BindingContext = _mainPageViewModel = new MainPageViewModel();
            // The view model receives the starting index before the views exist, so the bindings
            // set below read the correct visibility flags as soon as they are created.
            _mainPageViewModel.OnFragmentPageChange(selectedIndex);
            App.AppNavigation = Navigation;
            App.BasePageReference = this;
            MyTripView = new MyTripPage();
            AllTripsView = new AllTripsPage();
            AlertsView = new AlertsPage();
            NewsView = new NewsPage();
            MoreSettingsView = new MorePage();
            ((BindableObject)MyTripView).BindingContext = _mainPageViewModel;
            ((BindableObject)MyTripView).SetBinding(IsVisibleProperty, nameof(_mainPageViewModel.IsMyTripPageVisible));
            ((BindableObject)AllTripsView).BindingContext = _mainPageViewModel;
            ((BindableObject)AllTripsView).SetBinding(IsVisibleProperty, nameof(_mainPageViewModel.IsAllTripsPageVisible));
            ((BindableObject)AlertsView).BindingContext = _mainPageViewModel;
            ((BindableObject)AlertsView).SetBinding(IsVisibleProperty, nameof(_mainPageViewModel.IsAlertsPageVisible));
            ((BindableObject)NewsView).BindingContext = _mainPageViewModel;
            ((BindableObject)NewsView).SetBinding(IsVisibleProperty, nameof(_mainPageViewModel.IsNewsPageVisible));
            ((BindableObject)MoreSettingsView).BindingContext = _mainPageViewModel;
            ((BindableObject)MoreSettingsView).SetBinding(IsVisibleProperty, nameof(_mainPageViewModel.IsMoreSettingsPageVisible));
            // Child order matters here: position 0 is the navigation bar, so section index n sits
            // at position n + 1, which the line after Content depends on.
            var verticalStackLayout = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    NavigationBar,
                    (View)MyTripView,
                    (View)AllTripsView,
                    (View)AlertsView,
                    (View)NewsView,
                    (View)MoreSettingsView,
                    BottomNavigationBar
                }
            };
            // After the content is set, the starting section gets OnAppearing. For example,
            // selectedIndex 2 picks position 3, which is AlertsView. If the position is out of
            // range or holds no IFragmentPage, MyTripView is used instead.
            Content = verticalStackLayout;
           ((verticalStackLayout).Children.ElementAtOrDefault(selectedIndex + 1) as IFragmentPage ?? MyTripView).OnAppearing();
        }

        public override void OnFragmentPageChange(int indexView)
        {
            _mainPageViewModel?.OnFragmentPageChange(indexView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // the constructor shows the first tab; when the page shows again, the visible tab subscribes again
            if (_hasAppeared)
            {
                // Only the first visible section gets OnAppearing, and if none is visible nothing
                // is called.
                new[] { MyTripView, AllTripsView, AlertsView, NewsView, MoreSettingsView }.FirstOrDefault(view => ((View)view).IsVisible)?.OnAppearing();
            }

            _hasAppeared = true;
        }

        protected override void OnDisappearing()
        {
            UnsubscribeMessages();
            base.OnDisappearing();
        }

        /// <summary>
        /// The null checks cover static fields that are still unset before any MainPage is built.
        /// Each visible section gets OnDisappearing, and hidden sections are left alone.
        /// </summary>
        public static void UnsubscribeMessages()
        {
            if (MyTripView?.IsPageVisible == true)
            {
                MyTripView.OnDisappearing();
            }

            if (AllTripsView?.IsPageVisible == true)
            {
                AllTripsView.OnDisappearing();
            }

            if (AlertsView?.IsPageVisible == true)
            {
                AlertsView.OnDisappearing();
            }

            if (NewsView?.IsPageVisible == true)
            {
                NewsView.OnDisappearing();
            }

            if (MoreSettingsView?.IsPageVisible == true)
            {
                MoreSettingsView.OnDisappearing();
            }
        }

    }
}
