/*
 * Lists notification settings as switch cells, each toggle bound two-way to a setting's Enabled
 * flag and enabled only when the setting is toggleable. An activity indicator above the list shows
 * while the view model is busy. A CancellationTokenSource is stored in the static
 * NotificationSetting.EditSettingsCts when the page is built, and OnDisappearing cancels, disposes
 * and clears it. Dispose releases the view model.
 */
using System.Threading;
using Dash.Data.Models.Dto;
using Dash.Forms.Views.Cells;
using Dash.Util;
using Xamarin.Forms;
using Dash.Forms.ViewModels;

namespace Dash.Forms.Views
{
    /// <summary>
    /// The Notifications page.
    /// </summary>
    public sealed class NotificationsPage : BaseBackNavBarContentPage, System.IDisposable
    {
        private readonly NotificationsPageViewModel _notificationsVm;
        private bool _disposedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationsPage" /> class.
        /// </summary>
        public NotificationsPage(string pageTitle, int selectedIndex) : base(pageTitle,selectedIndex)
        {
            _notificationsVm = new NotificationsPageViewModel();
            BindingContext = _notificationsVm;
            // Hides the navigation bar's icon area for this page.
            NavigationBar.IconContainer.IsVisible = false;

            var activityIndicator = new ActivityIndicator { Margin = new Thickness(0, 5, 0, 0) };

            // RecycleElement reuses cell instances, so every cell value is supplied through
            // bindings rather than set once.
            var notificationsListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = new DataTemplate(CreateNotificationCell),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };

            var mainContentLayout = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    activityIndicator,
                    notificationsListView
                }
            };

            MainView.Content = mainContentLayout;

            notificationsListView.ItemTapped += (sender, e) =>
            {
                notificationsListView.SelectedItem = null; //If we don't do this it will be forever selected
            };

            // Kept in a static property of NotificationSetting, so it is shared at class level
            // rather than held by this page.
            NotificationSetting.EditSettingsCts = new CancellationTokenSource();

            activityIndicator.BindingContext = notificationsListView.BindingContext = _notificationsVm;
            // Both properties follow IsBusy, so the indicator is shown and spinning only while the
            // view model is busy.
            activityIndicator.SetBinding(IsVisibleProperty, nameof(_notificationsVm.IsBusy));
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(_notificationsVm.IsBusy));
            notificationsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(_notificationsVm.NotificationSettingsList));
        }

        /// <summary>
        /// Enabled is bound two-way so flipping the switch writes back to the setting. IsEnabled
        /// follows IsToggleable, so settings that cannot be toggled show a disabled switch.
        /// </summary>
        private Cell CreateNotificationCell()
        {
            var cell = new SwitchCustomCell { BindingContext = _notificationsVm.NotificationSettingsList };
            cell.TitleLbl.SetBinding(Label.TextProperty, nameof(NotificationSetting.DisplayTitle));
            cell.Switch.SetBinding(Switch.IsToggledProperty, nameof(NotificationSetting.Enabled), BindingMode.TwoWay);
            cell.Switch.SetBinding(IsEnabledProperty, nameof(NotificationSetting.IsToggleable), BindingMode.TwoWay);
            return cell;
        }

        /// <summary>
        /// Called when appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Push Notifications");
        }

        /// <summary>
        /// Called when disappearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The null check lets this run again after the source has been cleared. Cancel comes
            // before Dispose, and setting the property to null afterwards stops a later pass from
            // touching the disposed source.
            if (NotificationSetting.EditSettingsCts != null)
            {
                NotificationSetting.EditSettingsCts.Cancel();
                NotificationSetting.EditSettingsCts.Dispose();
                NotificationSetting.EditSettingsCts = null;
            }
            _notificationsVm?.OnDisappearing();
        }

        /// <summary>
        /// _disposedValue makes repeated calls a no-op; the only caller is Dispose(), which passes
        /// true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _notificationsVm?.Dispose();
                }
                _disposedValue = true;
            }
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
