/*
 * Shows alerts in a pull-to-refresh list backed by an AlertsPageViewModel, which the page creates,
 * binds to and disposes. The list header holds a Delete All button and a separator, and the header
 * is shown only while the view model's CanDeleteAll is true. The rows come from AlertsList, and
 * the refresh spinner follows IsBusy. On Android, building the page also replaces the shared main
 * page's content with its navigation bar, this page and its bottom bar stacked. OnAppearing and
 * OnDisappearing track visibility and pass it on to the view model.
 */
using System;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Navigation;
using Dash.Forms.Views.Templates;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public sealed class AlertsPage : StackLayout, IFragmentPage, IDisposable
    {
        public bool IsPageVisible { get; private set; }
        /// <summary>
        /// Owned by this page: created in the constructor and released by Dispose.
        /// </summary>
        private readonly AlertsPageViewModel _alertsViewModel;
        /// <summary>
        /// Set on the first Dispose, so the view model is disposed at most once and later calls do
        /// nothing.
        /// </summary>
        private bool _disposedValue;

        public AlertsPage()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            _alertsViewModel = new AlertsPageViewModel();
            // The name-based bindings at the end of the constructor resolve against this view
            // model.
            BindingContext = _alertsViewModel;
            Padding = new Thickness(0);
            BackgroundColor = Styles.PearlColor;

            var deleteAll = new Button()
            {
                Style = Styles.ActionButtonStyle,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Common.Localization.Resources.LocalizedStrings.DeleteAll,
                Command = _alertsViewModel.DeleteAlertsCommand,
                Margin = 10
            };

            var separator = new Controls.Separator()
            {
                Style = Styles.GrayHorizontalSeparator,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };

            var deleteContainer = new StackLayout()
            {
                BackgroundColor = Styles.PearlColor,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    deleteAll,
                    separator
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };

            // RecycleElement reuses row cells, so each row's content must come from bindings
            // rather than from values fixed when the cell is built.
            var alertsListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Header = deleteContainer,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                IsPullToRefreshEnabled = true,
                RefreshCommand = _alertsViewModel.RefreshDataCommand,
                ItemTemplate = new AlertTemplateSelector(_alertsViewModel),
                BackgroundColor = Styles.PearlColor,
                BindingContext = _alertsViewModel,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Children.Add(alertsListView);

            // On Android the main page's content is rebuilt with this page placed between the
            // navigation bar and the bottom bar.
            if (Device.RuntimePlatform == Device.Android)
            {
                var shellBasePage = MainPage.Instance;
                shellBasePage.Content = new StackLayout()
                {
                    Spacing = 0,
                    Children =
                    {
                        shellBasePage.NavigationBar,
                        this,
                        shellBasePage.BottomNavigationBar
                    }
                };
            }

            alertsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(AlertsPageViewModel.AlertsList));
            alertsListView.SetBinding(ListView.IsRefreshingProperty, nameof(AlertsPageViewModel.IsBusy), BindingMode.OneWay);
            // Hides the whole header, including Delete All, whenever the view model reports that
            // nothing can be deleted.
            deleteContainer.SetBinding(IsVisibleProperty, nameof(AlertsPageViewModel.CanDeleteAll), BindingMode.OneWay);
            // Clearing the selection after each tap keeps a tapped row from staying highlighted.
            alertsListView.ItemTapped += (sender, e) => alertsListView.SelectedItem = null;

        }

        public void OnAppearing()
        {
            IsPageVisible = true;
            _alertsViewModel?.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Alerts");
        }

        public void OnDisappearing()
        {
            IsPageVisible = false;
            _alertsViewModel?.OnDisappearing();
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true, which the public Dispose always
        /// passes.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _alertsViewModel?.Dispose();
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
