/*
 * Shows calendar subscriptions from CalendarSubscriptionViewModel, using the back-nav-bar base
 * with its action icon hidden. The list header holds a subscribe button, shown according to
 * SubscribeIsVisible, and an add-shared-subscriptions button above a shared-calendars title. Items
 * come from Settings through a template selector. Pull-to-refresh runs RefreshCommand and shares
 * IsRefreshing two-way with the view model. Appearing and disappearing are forwarded only to the
 * view model, without calling the base page, so the base's refresh subscription and navigation
 * recording do not run here.
 */
using Dash.Common.Localization.Resources;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Templates;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public class CalendarSubscriptionPage : BaseBackNavBarContentPage
    {
        private readonly CalendarSubscriptionViewModel _viewModel;

        public CalendarSubscriptionPage(string title, int selectedIndex) : base(title, selectedIndex)
        {
            // The view model receives this page's Navigation, so it can push or pop pages itself.
            _viewModel = new CalendarSubscriptionViewModel(Navigation);

            BindingContext = _viewModel;

            // Hides the container holding the base's call-advisor icon; the stored command stays
            // but can no longer be tapped.
            NavigationBar.IconContainer.IsVisible = false;

            var addTripsBtn = new Button
            {
                Style = Styles.ActionButtonStyle,
                Text = LocalizedStrings.SubscribeToMyCalendar,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = _viewModel.SubscribeCommand
            };

            var addSharedCalendarSubscriptionsBtn = new Button
            {
                Style = Styles.ActionButtonStyle,
                Text = LocalizedStrings.CalendarSubscription_Add_PageTitle,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = _viewModel.AddSharedCalendarSubscriptionsCommand
            };

            var headerBtns = new StackLayout
            {
                BackgroundColor = Styles.PearlColor,
                Padding = 10,
                Spacing = 5,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    addTripsBtn,
                    addSharedCalendarSubscriptionsBtn
                }
            };

            var sep1 = new Separator{Margin = 0};

            var titleLbl = new Label
            {
                Text = LocalizedStrings.SharedCalendars,
                Style = Styles.BlackSmallLabelStyle,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0,10,0,0),
                HorizontalTextAlignment = TextAlignment.Center,
            };

            var stackHeader = new StackLayout
            {
                Children =
                    {
                        headerBtns,
                        sep1,
                        titleLbl
                    },
                Spacing = 0
            };

            // The IsRefreshing initializer copies the value only once; the two-way binding set
            // below keeps it in sync afterwards.
            var subscriptionList = new ListView
            {
                Header = stackHeader,
                ItemTemplate = new CalendarSubscriptionTemplateSelector(_viewModel),
                RefreshCommand = _viewModel.RefreshCommand,
                IsPullToRefreshEnabled = true,
                IsRefreshing = _viewModel.IsRefreshing,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                BackgroundColor = Color.White
            };

            var mainStack = new StackLayout
            {

                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = 0,
                BackgroundColor = Styles.PearlColor
            };
            mainStack.Children.Add(subscriptionList);
            MainView.Content = mainStack;

            // Uses nameof so that renaming the view model property updates the binding path with
            // it.
            subscriptionList.SetBinding(ListView.ItemsSourceProperty, nameof(CalendarSubscriptionViewModel.Settings));
            subscriptionList.SetBinding(ListView.IsRefreshingProperty, nameof(CalendarSubscriptionViewModel.IsRefreshing), BindingMode.TwoWay);
            // OneWay: the view model controls the subscribe button's visibility, and the button
            // never writes back.
            addTripsBtn.SetBinding(IsVisibleProperty, nameof(CalendarSubscriptionViewModel.SubscribeIsVisible), BindingMode.OneWay);

            subscriptionList.ItemSelected += SubscriptionList_ItemSelected;
        }

        /// <summary>
        /// Clearing the selection makes rows act as taps with no lasting highlight. The null
        /// assignment raises ItemSelected once more, but setting null again is no change, so it
        /// stops there.
        /// </summary>
        private static void SubscriptionList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listView)
            {
                listView.SelectedItem = null;
            }
        }

        /// <summary>
        /// Skips base.OnAppearing, so the base's "OnDataRefresh" subscription and App.AppNavigation
        /// update do not happen for this page.
        /// </summary>
        protected override void OnAppearing()
        {
            _viewModel?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Also skips the base call, which matters little because the base's Unsubscribe would
            // find no subscription here.
            _viewModel?.OnDisappearing();
        }
    }
}
