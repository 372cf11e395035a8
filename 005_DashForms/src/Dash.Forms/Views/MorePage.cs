/*
 * Builds a settings-style view that lists the links from MorePageViewModel.VisiblePages. A footer
 * holds the app version and a panel that is shown while the user is masquerading as another
 * account. Because this is a StackLayout rather than a Page, it gets no page lifecycle calls, so
 * its host must call OnAppearing and OnDisappearing, which set IsPageVisible and forward to the
 * view model. Tapping a row clears the selection and hands a PageLink to
 * MorePageViewModel.HandlePageLink, and repeated taps on the version label run
 * ToggleDeveloperPageCommand. On Android the constructor also rebuilds MainPage.Instance.Content
 * so this view sits between the shared top and bottom navigation bars.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Dash.Util;
using Dash.Util.Interfaces;
using Dash.Data.Models.Interfaces;
using Dash.Forms.ViewModels;
using Dash.Forms.Models;
using Dash.Forms.Views.Cells;
using Dash.Forms.ValueConverters;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Templates;
using Dash.Common.Localization.Resources;
using Dash.Forms.Views.Navigation;

namespace Dash.Forms.Views
{
    public class MorePage : StackLayout, IFragmentPage
    {
        /// <summary>
        /// Turns the Badge value into the badge text shown in each cell.
        /// </summary>
        private readonly IValueConverter _stringConverter = new ToStringConverter();
        /// <summary>
        /// Shows a badge only for a positive count: a Badge of 3 gives true, while 0 or any
        /// negative value gives false.
        /// </summary>
        private readonly IValueConverter _visibilityConverter =
            new FuncConverter<int, bool>(value => value > 0);

        private readonly MorePageViewModel _morePageViewModel;

        /// <summary>
        /// True between OnAppearing and OnDisappearing; only those two methods set it.
        /// </summary>
        public bool IsPageVisible { get; private set; }

        public MorePage()
        {
            _morePageViewModel = new MorePageViewModel(Navigation);

            BindingContext = _morePageViewModel;

            // The version comes from the platform IDevice service, and the label shows the
            // localized app name, then " v", then that version.
            var appVersion = DependencyService.Get<IDevice>().AppVersionName;
            var versionLabel = new Label
            {
                Style = Styles.NormalBoldGrayLabelStyle,
                Text = LocalizedStrings.DashMobile + " v" + appVersion,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(30, 40, 30, 20)
            };

            var versionStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { versionLabel }
            };

            // Android needs two taps on the version area to toggle the developer page; every other
            // platform needs ten.
            versionStackLayout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = Device.Android == Device.RuntimePlatform ? 2 : 10,
                Command = _morePageViewModel.ToggleDeveloperPageCommand
            });

            var footer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { versionStackLayout },
                Spacing = 5,
            };

            // Each row is built by CreateSettingCell, and RecycleElement lets rows be reused as
            // the list scrolls.
            var pageLinksList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(CreateSettingCell),
                BackgroundColor = Styles.PearlColor,
                BindingContext = _morePageViewModel,
                RefreshCommand = _morePageViewModel.RefreshDataCommand,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = Device.RuntimePlatform == Device.iOS ? SeparatorVisibility.None : SeparatorVisibility.Default,
                Footer = footer
            };

            // iOS rows are 45 units tall; Android and every other platform use 40.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    pageLinksList.RowHeight = 45;
                    break;
                case Device.Android:
                    pageLinksList.RowHeight = 40;
                    break;
                default:
                    pageLinksList.RowHeight = 40;
                    break;
            }

            var activeUserLabel = new Label
            {
                Text = "Masquerading as: ",
                Style = Styles.WhiteTitleStyle,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            var userEmailName = new Label
            {
                TextColor = Color.White
            };

            var userFirstName = new Label
            {
                TextColor = Color.White,
            };

            var userLastName = new Label
            {
                TextColor = Color.White,
            };

            var userNames = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    userFirstName, userLastName,
                },
            };

            var userEmailAddress = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            var stopMasqueradingButton = new Button
            {
                Text = "Stop Masquerading",
                Command = _morePageViewModel?.StopMasqueradingCommand,
                Style = Styles.DangerButtonStyle,
            };

            // Appended to the footer below the version label and shown only while IsMasquerading
            // is true. Its labels show the active user's first name, last name and email.
            var maqueradingLayout = new StackLayout
            {
                Children =
                {
                    activeUserLabel, userNames, userEmailAddress, stopMasqueradingButton,
                },
                BackgroundColor = Styles.DangerColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            Children.Add(pageLinksList);
            footer.Children.Add(maqueradingLayout);
            VerticalOptions = LayoutOptions.FillAndExpand;

            // On Android this view replaces the main page's content, stacked between the shared
            // navigation bar and the bottom navigation bar so it fills the space between them.
            if (Device.RuntimePlatform == Device.Android)
            {
                var mainPage = MainPage.Instance;
                mainPage.Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Children =
                    {
                        MainPage.Instance.NavigationBar,
                        this,
                        MainPage.Instance.BottomNavigationBar,
                    }
                };
            }

            maqueradingLayout.SetBinding(IsVisibleProperty, "IsMasquerading");
            userEmailName.SetBinding(Label.TextProperty, "ActiveUserUsername");
            userFirstName.SetBinding(Label.TextProperty, "ActiveUserFirstName");
            userLastName.SetBinding(Label.TextProperty, "ActiveUserLastName");
            userEmailAddress.SetBinding(Label.TextProperty, "ActiveUserEmail");
            pageLinksList.SetBinding(ListView.ItemsSourceProperty, "VisiblePages");
            // TwoWay lets a pull-to-refresh gesture write IsRefreshing back to the view model, and
            // a change there starts or stops the spinner.
            pageLinksList.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing", BindingMode.TwoWay);
            pageLinksList.ItemTapped += (sender, e) =>
            {
                // Clearing the selection removes the row highlight. Only PageLink items are acted
                // on, through the static HandlePageLink, and other items are ignored.
                pageLinksList.SelectedItem = null;

                if (e.Item is PageLink page)
                {                    
                    MorePageViewModel.HandlePageLink(page);
                }
            };
        }

        public void OnAppearing()
        {
            IsPageVisible = true;

            // Forwards to the view model after marking the page visible, then records the More
            // screen view.
            _morePageViewModel?.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("More");
        }

        public void OnDisappearing()
        {
            IsPageVisible = false;

            _morePageViewModel?.OnDisappearing();
        }

        private Cell CreateSettingCell()
        {
            // The DataTemplate calls this once per row. The ListView gives each cell its row item
            // as binding context, so Title, Image, TextColor and Badge are read from that item.
            SettingCell cell = new SettingCell { BindingContext = _morePageViewModel.VisiblePages };
            cell.TitleLbl.SetBinding(Label.TextProperty, "Title");
            cell.Icon.SetBinding(CachedImage.SourceProperty, "Image");
            cell.TitleLbl.SetBinding(Label.TextColorProperty, "TextColor");
            // Badge feeds two bindings: its text goes through _stringConverter and its visibility
            // through _visibilityConverter, so a Badge of 0 hides the badge.
            cell.SetBinding(SettingCell.BadgeTextProperty, "Badge", BindingMode.TwoWay, _stringConverter);
            cell.SetBinding(SettingCell.BadgeVisibilityProperty, "Badge", BindingMode.TwoWay, _visibilityConverter);

            return cell;
        }
    }
}
