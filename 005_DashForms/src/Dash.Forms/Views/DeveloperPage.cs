/*
 * Developer tools page with a scrollable column of three buttons. The buttons trigger view model
 * commands: a travel-advisor chat test, opening a loading page, and one labelled as crashing the
 * app. The navigation bar's icon and icon title are hidden. The view model is built with the
 * page's Navigation and is told when the page appears.
 */
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Xamarin.Forms;
using LocalizedStrings = Dash.Common.Localization.Resources.LocalizedStrings;

namespace Dash.Forms.Views
{
    public class DeveloperPage : BaseBackNavBarContentPage
    {
        private readonly DeveloperPageViewModel _viewModel;
        /// <summary>
        /// Public constant; the constructor takes its title as a parameter and does not read this
        /// value.
        /// </summary>
        public const string DefaultTitle = "Developer";

        public DeveloperPage(string title, int selectedIndex) : base(title, selectedIndex)
        {
            // The view model must be assigned before the button helpers run, since each one reads
            // a command from _viewModel. If it were still null, the ?. access would leave the
            // buttons without commands.
            BindingContext = _viewModel = new DeveloperPageViewModel(Navigation);
            NavigationBar.IconTitle.IsVisible = false;
            NavigationBar.Icon.IsVisible = false;
            BackgroundColor = Styles.PearlColor;

            var mainStackLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    GetTravelAdvisorChatButton(),
                    GetLoadingPageButton(),
                    GetTestCrashButton()

                }
            };

            // The ScrollView keeps every button reachable when the column is taller than the
            // screen.
            MainView.Content = new ScrollView
            {
                Content = mainStackLayout
            };
        }

        private View GetTravelAdvisorChatButton()
        {
            var btn = new Button
            {
                Text = LocalizedStrings.TravelAdvisorChat,
                Command = _viewModel?.TestTravelAdvisorChatCommand,
                Style = Styles.ActionButtonStyle
            };
            return btn;
        }

        private View GetLoadingPageButton()
        {
            var btn = new Button
            {
                Text = "Open Loading Page",
                Command = _viewModel?.OpenLoadingPageCommand,
                Style = Styles.ActionButtonStyle
            };
            return btn;
            
        }

        /// <summary>
        /// Uses the danger style rather than the action style, and its label carries a warning, to
        /// set it apart from the other two buttons.
        /// </summary>
        private View GetTestCrashButton()
        {
            var btn = new Button
            {
                Text = "Warning: Crash App",
                Command = _viewModel?.CrashAppCommand,
                Style = Styles.DangerButtonStyle
            };
            return btn;
        }

        #region Overrides
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Forwards the appearance to the view model. This page tracks no screen view itself.
            _viewModel?.OnAppearing();
        }
        #endregion
    }
}
