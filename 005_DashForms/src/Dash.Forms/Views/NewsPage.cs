/*
 * Hosts the news list as a StackLayout that a containing page shows as a fragment, calling
 * OnAppearing and OnDisappearing through IFragmentPage. A grouped, pull-to-refresh ListView shows
 * NewsPageViewModel.NewsItems with a category header per group and a title label in its scrolling
 * header. Selecting an item clears the selection and asks the view model to navigate to it.
 * Dispose releases the view model.
 */
using System;
using System.Linq;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Cells;
using Dash.Forms.Views.Templates;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    /// <summary>
    /// The News content view.
    /// </summary>
    public sealed class NewsPage : StackLayout, IFragmentPage, IDisposable
    {
        private readonly ViewModels.NewsPageViewModel _viewModel;
        private bool _disposedValue;

        /// <summary>
        /// Gets a value indicating whether this page is visible.
        /// </summary>
        /// <value>A value indicating whether this page is visible.</value>
        public bool IsPageVisible { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewsPage" /> class.
        /// </summary>
        public NewsPage()
        {
            // The view model is given this layout's Navigation so it can push the item page.
            _viewModel = new ViewModels.NewsPageViewModel(Navigation);

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Styles.PearlColor;
            Padding = new Thickness(0, 10);

            var appTitleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Styles.PearlColor,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                FontFamily = Styles.TitleFontFamily,
                TextColor = Styles.BlackTextColor
            };

            // Header container
            var headerContainer = new StackLayout
            {
                Padding = new Thickness(15, 5),
                BackgroundColor = Styles.PearlColor,
                Children = { appTitleLabel }
            };

            // Picks the cell template for each news item.
            var dataTemplateSelector = new NewsDataTemplateSelector();

            // Grouping is enabled, so NewsItems is read as groups whose headers come from
            // CreateNewsCategoryCell. Uneven rows let each cell size to its content, and the title
            // header scrolls with the list.
            var newsListView = new ListView(RuntimePlatform.GetGroupedListViewCachingStrategy())
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Styles.PearlColor,
                ItemTemplate = dataTemplateSelector,
                GroupHeaderTemplate = new DataTemplate(CreateNewsCategoryCell),
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None,
                IsPullToRefreshEnabled = true,
                RefreshCommand = _viewModel.RefreshCommand,
                Header = headerContainer
            };
            newsListView.ItemSelected += NewsListView_ItemSelected;

            Children.Add(newsListView);

            // The chained assignment gives the title label, this layout and the list the same view
            // model.
            appTitleLabel.BindingContext = BindingContext = newsListView.BindingContext = _viewModel;

            newsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(_viewModel.NewsItems));
            // TwoWay lets the pull gesture set IsRefreshing to true and lets the view model set it
            // back to false to stop the spinner.
            newsListView.SetBinding(ListView.IsRefreshingProperty, nameof(_viewModel.IsRefreshing), BindingMode.TwoWay);
            appTitleLabel.SetBinding(Label.TextProperty, nameof(_viewModel.Title));
        }

        /// <summary>
        /// Method called when this page is appearing.
        /// </summary>
        public void OnAppearing()
        {
            IsPageVisible = true;
            // The task returned by OnAppearingAsync is not awaited, so OnAppearing returns before
            // the view model's work finishes.
            _viewModel.OnAppearingAsync();
            AnalyticsTracker.Instance.TrackScreenView("News");
        }

        /// <summary>
        /// Method called when this page is disappearing.
        /// </summary>
        public void OnDisappearing()
        {
            IsPageVisible = false;
            _viewModel?.OnDisappearing();
        }

        /// <summary>
        /// Clearing SelectedItem lets the same item be tapped again. Clearing it raises
        /// ItemSelected a second time with a null item, which the type check then skips.
        /// </summary>
        private void NewsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listView)
            {
                listView.SelectedItem = null;
            }

            if (e.SelectedItem is NewsItem newsItem)
            {
                _viewModel.NavigateToNewsItem(newsItem);
            }
        }

        private NewsCategoryCell CreateNewsCategoryCell()
        {
            var cell = new NewsCategoryCell();
            // nameof yields the path "Key", the group's string key, shown as the category title.
            cell.TitleLbl.SetBinding(Label.TextProperty, nameof(IGrouping<string, NewsItem>.Key));
            return cell;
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
                    _viewModel?.Dispose();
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
