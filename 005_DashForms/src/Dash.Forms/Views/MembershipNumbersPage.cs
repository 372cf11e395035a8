/*
 * Builds a page that lists membership numbers in groups, with a header that explains the list and
 * offers an add button, and copies a tapped number to the clipboard. The constructor creates a
 * MembershipNumbersViewModel and makes it the binding context. It binds the list to
 * GroupedMembershipNumbers, IsBusy and RefreshDataCommand, and binds the button to
 * AddMembershipNumberCommand. OnAppearing and OnDisappearing forward the page lifecycle to the
 * same view model instance held in _viewModel.
 */
using System;
using Xamarin.Forms;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Dash.Common.Localization.Resources;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Templates;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Data.Models.Interfaces;

namespace Dash.Forms.Views
{
    public class MembershipNumbersPage : BaseBackNavBarContentPage
    {
        private readonly MembershipNumbersViewModel _viewModel;

        private IValueConverter _textConverter;
        /// <summary>
        /// On Android this creates a TextUppercaseConverter the first time and reuses it after
        /// that. On every other platform it returns null, so the group header binding has no
        /// converter and shows Key unchanged.
        /// </summary>
        private IValueConverter TextConverter
        {
            get
            {
                if (Device.RuntimePlatform == Device.Android && _textConverter == null)
                {
                    _textConverter = new TextUppercaseConverter();
                }

                return _textConverter;
            }
        }

        public MembershipNumbersPage(string title, int selectedIndex) : base(title, selectedIndex)
        {
            // The same instance is kept in _viewModel so the lifecycle overrides below talk to the
            // view model that the bindings use.
            BindingContext = _viewModel = new MembershipNumbersViewModel(Navigation);

            NavigationBar.IconTitle.IsVisible = false;
            NavigationBar.Icon.IsVisible = false;

            var profileInformationLabel = new Label
            {
                Margin = new Thickness(10, 10, 10, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = LocalizedStrings.MembershipProfileInformation,
                Style = Styles.NormalGrayLabelStyle
            };

            var addMembershipButton = new Button
            {
                Margin = new Thickness(10, 10, 10, 5),
                Style = Styles.ActionButtonStyle,
                Text = LocalizedStrings.AddMembershipNumber,
            };

            var headerSeparator = new Separator();

            var headerView = new StackLayout
            {
                Padding = 0,
                BackgroundColor = Styles.PearlColor,
                Spacing = 15,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { profileInformationLabel, addMembershipButton, headerSeparator },
            };

            var cellTemplate = new MembershipCellTemplateSelector(_viewModel);
            var separatorVisibility = SeparatorVisibility.Default;
            var cachingStrategy = RuntimePlatform.GetGroupedListViewCachingStrategy();

            // iOS hides the list's built-in separators; other platforms keep the default.
            if (Device.RuntimePlatform == Device.iOS)
            {
                separatorVisibility = SeparatorVisibility.None;
            }

            // The header view scrolls with the rows because it is the list's Header rather than a
            // sibling in the outer layout.
            var membershipNumbersListView = new ListView(cachingStrategy)
            {
                ItemTemplate = cellTemplate,
                IsGroupingEnabled = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = true,
                RefreshCommand = _viewModel.RefreshDataCommand,
                HasUnevenRows = true,
                Header = headerView,
                SeparatorVisibility = separatorVisibility
            };

            var layout = new StackLayout
            {
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    {
                        membershipNumbersListView
                    }
                },
                BackgroundColor = Styles.PearlColor
            };

            MainView.Content = layout;

            membershipNumbersListView.SetBinding(ListView.ItemsSourceProperty, "GroupedMembershipNumbers");
            // TwoWay lets a pull-to-refresh gesture set IsBusy through IsRefreshing, and setting
            // IsBusy to false in the view model stops the spinner.
            membershipNumbersListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            membershipNumbersListView.GroupDisplayBinding = new Binding("Key", BindingMode.TwoWay, TextConverter);

            addMembershipButton.SetBinding(Button.CommandProperty, "AddMembershipNumberCommand");

            membershipNumbersListView.ItemTapped += async (sender, events) =>
            {
                try
                {
                    // The selection is read before it is cleared so the tapped item is not lost.
                    // Clearing it removes the row highlight. An item that is not an
                    // IMembershipNumber yields null, and null or empty numbers skip the copy.
                    var selectedMember = (membershipNumbersListView.SelectedItem as IMembershipNumber);
                    membershipNumbersListView.SelectedItem = null;

                    var memberNumber = selectedMember?.MemberNumber;

                    if (!string.IsNullOrEmpty(memberNumber))
                    {
                        await ShareHelper.CopyToClipboardAsync(selectedMember.MemberNumber);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including one from the clipboard copy, is reported in the
                    // background so nothing escapes the async event handler.
                    ExceptionHandler.Instance.SendInBackground(e);
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The view model's async work is started but not awaited, so the screen view is
            // tracked while that work may still be running.
            _viewModel.OnAppearingAsync().ConfigureAwait(false);
            AnalyticsTracker.Instance.TrackScreenView("Membership Numbers");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Forwarded to the same view model that OnAppearing started.
            _viewModel.OnDisappearing();
        }
    }
}
