/*
 * Shows the tool list from ToolsPageViewModel with pull-to-refresh, and hands each tapped tool to
 * the view model's HandleToolOption. Taps pass through a public static ToolsPageIsBusy flag, which
 * this page sets and never clears. After one tap, further taps are ignored until the flag is set
 * back to false.
 */
using Dash.Data.Models.Dto;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using FFImageLoading.Forms;
using Xamarin.Forms;
using DashUtil = Dash.Util;

namespace Dash.Forms.Views
{
    public class ToolsPage : BaseBackNavBarContentPage
    {
        readonly ToolsPageViewModel _toolsVm;
        /// <summary>
        /// Static, so it is shared by every ToolsPage instance.
        /// </summary>
        public static bool ToolsPageIsBusy;

        public ToolsPage(string pageTitle, int selectedIndex) : base(pageTitle, selectedIndex)
        {
            // The view model gets this page's Navigation so it can act on the chosen tool.
            _toolsVm = new ToolsPageViewModel(Navigation);
            BindingContext = _toolsVm;
            
            if (Device.RuntimePlatform == Device.Android)
            {
                BackgroundColor = Color.White;
            }
            
            // RecycleElement reuses cells across rows, which is why CreateToolCell sets only
            // bindings and no per-item values.
            var toolsListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = new DataTemplate(CreateToolCell),
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 50,
                IsPullToRefreshEnabled = true,
                RefreshCommand = _toolsVm.RefreshCommand
            };

            var mainStack = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    toolsListView
                }
            };

            MainView.Content = mainStack;

            toolsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ToolsList");
            // One-way, so the spinner only follows the view model's IsBusy; a pull runs
            // RefreshCommand.
            toolsListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
            toolsListView.ItemTapped += (sender, e) =>
            {
                // If the tapped item is not an InfoTools, the cast gives null, and that null is
                // still passed on.
                var item = e.Item as InfoTools;
                toolsListView.SelectedItem = null;
                // While the flag is true, the tap only clears the selection.
                if (ToolsPageIsBusy)
                {
                    return;
                }
                ToolsPageIsBusy = true;
                _toolsVm.HandleToolOption(item);
            };
        }

        private Cell CreateToolCell()
        {
            var cell = new ToolCell
            {
                BindingContext = _toolsVm.ToolsList
            };
            cell.TitleLbl.SetBinding(Label.TextProperty, "LocalizedTitle");
            cell.Icon.SetBinding(CachedImage.SourceProperty, "Asset");
            return cell;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Passes the page's disappearance on to the view model.
            _toolsVm.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DashUtil.AnalyticsTracker.Instance.TrackScreenView("Tools");
        }
    }
}
