/*
 * Drives the news list page. On first appearance it loads from the cache, and on pull-to-refresh
 * it loads from the API. Each category in the response becomes one titled group in NewsItems.
 * Loads share one CancellationTokenSource: each load cancels and replaces it, and OnDisappearing
 * and Dispose cancel it. IsRefreshing is both the spinner state and the guard that drops a load
 * while another is running. Tapping an item opens its URL in a web view, or pushes a detail page
 * that renders its content.
 */
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Util.Helpers;
using System;
using System.Threading;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Dash.Data.Models.Dto;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public sealed class NewsPageViewModel : BaseViewModel, IDisposable
    {
        public NewsPageViewModel(INavigation navigation)
        {
            _navigation = navigation;
            RefreshCommand = new Command(ExecuteRefresh);
            _cultureInfo = Localizer.Instance.CachedCulture;
        }

        private readonly INavigation _navigation;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set once the first LoadNewsAsync call returns. That method handles its own exceptions
        /// and returns early while a refresh is running, so the flag is set even when that first
        /// call loaded nothing.
        /// </summary>
        private bool _initialDataLoaded;

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }


        public ObservableRangeCollection<ObservableGrouping<string, NewsItem>> NewsItems { get; } = new ObservableRangeCollection<ObservableGrouping<string, NewsItem>>();

        public ICommand RefreshCommand { get; }
        /// <summary>
        /// The load runs on the thread pool, so the command returns at once. Failures are reported,
        /// not rethrown.
        /// </summary>
        private void ExecuteRefresh(object obj)
        {
            Task.Run(async () =>
            {
                try
                {
                    await LoadNewsAsync(DataSourceOptions.RefreshFromDashApi);
                }
                catch (Exception ex)
                {
                    Util.ExceptionHandler.Instance.SendInBackground(ex);
                }
            });
        }

        public async Task OnAppearingAsync()
        {
            // Boolean flag to only load new items the first time the page is shown.
            if (!_initialDataLoaded)
            {
                try
                {
                    await LoadNewsAsync();
                    _initialDataLoaded = true;
                }
                catch (Exception ex)
                {
                    Util.ExceptionHandler.Instance.SendInBackground(ex);
                }
            }
        }

        public void OnDisappearing()
        {
            CancelLoadingToken();
        }

        /// <summary>
        /// This field is static, but every constructor overwrites it with the localizer's cached
        /// culture. All instances therefore format with the culture cached at the latest
        /// construction. The invariant culture applies only before any instance exists.
        /// </summary>
        private static CultureInfo _cultureInfo = CultureInfo.InvariantCulture;
        public static string FormatDateTime(DateTime dt)
        {
            return dt.ToString(_cultureInfo.DateTimeFormat.FullDateTimePattern, _cultureInfo);
        }

        /// <summary>
        /// A null item is ignored. An absolute URL wins over content. Example: Url "news/1" fails
        /// the absolute-URI check, so the item's content page is pushed instead. When the item has
        /// neither a URL nor content, nothing happens.
        /// </summary>
        public async Task NavigateToNewsItem(NewsItem newsItem)
        {
            if (newsItem == null)
            {
                return;
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(newsItem.Url) && Uri.TryCreate(newsItem.Url, UriKind.Absolute, out _))
                {
                    await Navigator.NavigateToWebView(_navigation, newsItem.Url, "News Link").ConfigureAwait(false);
                }
                else if (!string.IsNullOrWhiteSpace(newsItem.Content))
                {
                    var newsDetailPage = new NewsItemPage(newsItem, Navigator.TabIndex.News);
                    await Navigator.PushPageAsync(_navigation, newsDetailPage);
                }
            }
            catch (Exception ex)
            {
                Util.ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        private async Task LoadNewsAsync(DataSourceOptions dataSourceOptions = DataSourceOptions.CacheOnly)
        {
            // Checked before the token is created, so an overlapping call neither cancels nor
            // replaces the running load's token.
            if (IsRefreshing)
            {
                return;
            }

            try
            {
                // Cancels any earlier load's token before creating a fresh one.
                ResetLoadingToken();
                var token = _cts.Token;
                IsRefreshing = true;
                var newsResponse = await DataLayer.Instance.GetNewsAsync(token, dataSourceOptions);
                if (newsResponse != null)
                {
                    // Uses the localized format with the client name when one is present.
                    // Otherwise it falls back to the plain News title.
                    Title = !string.IsNullOrWhiteSpace(newsResponse.ClientName) ? string.Format(LocalizedStrings.NewsTitleFormat, newsResponse.ClientName) : LocalizedStrings.News;
                    var categories = new List<ObservableGrouping<string, NewsItem>>();
                    // Groups keep the response's category order, with each category's title as the
                    // group key.
                    if (newsResponse.Categories != null && newsResponse.Categories.Any()) 
                    {
                        foreach (var category in newsResponse.Categories)
                        {
                            if (category.Items?.Any() == true)
                            {
                                categories.Add(new ObservableGrouping<string, NewsItem>(category.Title, category.Items));
                            }
                            else // API doesn't handle null values in categories, so plug dummy NewsItem object to still display "No News Items" message.
                            {
                                categories.Add(new ObservableGrouping<string, NewsItem>(category.Title, new[] {new NewsItem() }));
                            }
                        }
                    }
                    else //No news items, so plug dummy NewsItem object to still display "No News Items" message.
                    {
                        categories.Add(new ObservableGrouping<string, NewsItem>(LocalizedStrings.News, new[] {new NewsItem()}));
                    }
                    // Replaces all groups in one step, so the list never shows a mix of old and
                    // new categories.
                    NewsItems.Reset(categories);
                }
            }
            catch (Exception ex)
            {
                Util.ExceptionHandler.Instance.SendInBackground(ex);
                // Drops the token source after a failure, so the next load starts with a fresh
                // one.
                CancelLoadingToken();
            }
            finally
            {
                // Clears the guard on every path, including failure, so later refreshes are not
                // blocked.
                IsRefreshing = false;
            }
        }

        private void CancelLoadingToken()
        {
            try
            {
                // Clearing the flag here lets a load started after OnDisappearing pass the
                // IsRefreshing guard, even though the cancelled load has not finished yet.
                IsRefreshing = false;
                if (_cts != null)
                {
                    _cts.Cancel();
                    _cts.Dispose();
                }
            }
            catch (ObjectDisposedException)
            {
                // Already disposed, no need to dispose again
            }
            finally
            {
                // Nulled on every path, so repeated calls skip the cancel and dispose.
                _cts = null;
            }
        }

        private void ResetLoadingToken()
        {
            CancelLoadingToken();
            _cts = new CancellationTokenSource();
        }

        bool _disposedValue = false;

        /// <summary>
        /// Only the first call does any work. The disposing flag decides whether the token source
        /// is cancelled.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    CancelLoadingToken();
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
