/*
 * Shows the user's email notification settings as a list of switch rows bound to a view model,
 * with a spinner while the view model is busy and a message when there are no settings. The
 * constructor makes the view model the page's binding context and opens a shared cancellation
 * source on NotificationSetting. OnDisappearing notifies the view model, then cancels, disposes
 * and clears that source. Dispose releases the view model once.
 */
using System;
using System.Threading;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public sealed class EmailNotificationsPage : BaseBackNavBarContentPage, IDisposable
    {
        private readonly EmailNotificationsPageViewModel _emailNotificationsViewModel;
        private bool _disposedValue;

        public EmailNotificationsPage(string pageTitle, int selectedIndex) : base(pageTitle, selectedIndex)
        {
            _emailNotificationsViewModel = new EmailNotificationsPageViewModel();
            BindingContext = _emailNotificationsViewModel;

            NavigationBar.IconContainer.IsVisible = false;

            var activityIndicator = new ActivityIndicator
            {
                Margin = new Thickness(0, 5, 0, 0)
            };

            // RecycleElement reuses row cells while scrolling, and HasUnevenRows lets each row
            // size to its own content.
            var emailNotificationsListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = new DataTemplate(CreateNotificationCell),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };

            var noNotificationSettingsLabel = new Label
            {
                Style = Styles.BlackLabelStyle,
                Text = LocalizedStrings.NoNotificationSettings,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var noNotificationsLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 25),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = {noNotificationSettingsLabel}
            };

            var emailNotificationsListLayout = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    activityIndicator,
                    noNotificationsLayout,
                    emailNotificationsListView
                },
            };

            MainView.Content = emailNotificationsListLayout;

            emailNotificationsListView.ItemTapped += (sender, e) =>
            {
                // Clearing the selection right after a tap stops the row from staying highlighted
                // and lets the same row be tapped again.
                emailNotificationsListView.SelectedItem = null;
            };

            // This source is stored on NotificationSetting rather than on the page, so its
            // lifetime is bounded by this page's appearance: it is created here and torn down in
            // OnDisappearing.
            NotificationSetting.EditSettingsCts = new CancellationTokenSource();

            activityIndicator.BindingContext = _emailNotificationsViewModel;
            emailNotificationsListView.BindingContext = _emailNotificationsViewModel;

            // Both visibility and spinning follow IsBusy, so the indicator takes no space when the
            // view model is idle.
            activityIndicator.SetBinding(IsVisibleProperty, nameof(_emailNotificationsViewModel.IsBusy));
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(_emailNotificationsViewModel.IsBusy));
            emailNotificationsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(_emailNotificationsViewModel.EmailSettingsList));
            noNotificationsLayout.SetBinding(IsVisibleProperty, nameof(_emailNotificationsViewModel.NoDataVisibility));
        }

        private Cell CreateNotificationCell()
        {
            // The list cell's binding context starts as the whole list, but the ListView assigns
            // each row's item as its context, so the relative paths below resolve against one
            // setting.
            var cell = new SwitchCustomCell
            {
                BindingContext = _emailNotificationsViewModel.EmailSettingsList
            };

            cell.TitleLbl.SetBinding(Label.TextProperty, "DisplayTitle");
            // TwoWay writes a user's toggle back into the item's Enabled value.
            cell.Switch.SetBinding(Switch.IsToggledProperty, 
                "Enabled", 
                mode: BindingMode.TwoWay);
            // IsToggleable decides whether the switch accepts input at all, so a setting can be
            // shown but locked.
            cell.Switch.SetBinding(IsEnabledProperty, 
                "IsToggleable",
                mode: BindingMode.TwoWay);

            return cell;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AnalyticsTracker.Instance.TrackScreenView("Email Notifications");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _emailNotificationsViewModel?.OnDisappearing();

            // The null check lets OnDisappearing run again after the source has already been
            // cleared.
            if (NotificationSetting.EditSettingsCts != null)
            {
                // Cancel must come before Dispose, because cancelling a disposed
                // CancellationTokenSource throws ObjectDisposedException.
                NotificationSetting.EditSettingsCts.Cancel();
                NotificationSetting.EditSettingsCts.Dispose();
                NotificationSetting.EditSettingsCts = null;
            }
        }

        /// <summary>
        /// _disposedValue makes repeated calls harmless, so the view model is disposed at most
        /// once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _emailNotificationsViewModel?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
