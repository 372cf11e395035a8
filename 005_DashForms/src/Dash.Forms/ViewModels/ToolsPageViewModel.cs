/*
 * Loads the list of tools shown on the tools page and opens the one the user taps. The list comes
 * from the data layer: from the cache at construction and from the network on pull-to-refresh. An
 * extra trip-prep entry is put first when the cached user has it enabled. A tap dispatches on the
 * tool's Icon string to a dedicated page, a nested tool list or the app launcher. Loading and
 * launching share guards: a load is skipped while either one is in progress, and only one tap is
 * handled at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Data.Models.Post;
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public class ToolsPageViewModel : BaseViewModel
    {
        private readonly INavigation _navigation;
        private bool _busyLaunchingTool;
        /// <summary>
        /// Token source of the load in progress; it is replaced on each load and cancelled,
        /// disposed and cleared by CancelLoading.
        /// </summary>
        private CancellationTokenSource _loadToolsCts;

        public ObservableRangeCollection<ITools> ToolsList { get; } = new ObservableRangeCollection<ITools>();

        public ToolsPageViewModel(INavigation navigation)
        {
            _navigation = navigation;
            RefreshCommand = new Command(ExecuteRefreshCommand);
            // Started without awaiting, so the constructor returns before the tools arrive.
            PopulateToolsList().ConfigureAwait(false);
        }

        public ICommand RefreshCommand { get; }

        //Pull-to-refresh ExecuteCommand
        private void ExecuteRefreshCommand()
        {
            PopulateToolsList(DataSourceOptions.NetworkThenCache).ConfigureAwait(false);
        }

        public async void HandleToolOption(ITools tool)
        {
            if (tool is null) { return; }
            if (_busyLaunchingTool) { return; } //don't allow two tool taps to execute at the same time
            _busyLaunchingTool = true;

            // Icon names double as tool kinds; the TripPrep case matches the entry that
            // PopulateToolsList inserts.
            switch (tool.Icon)
            {
                case "TripPrep":
                    await OpenTripPrep();
                    break;

                case "FuelLocation":
                    await OpenFindFuel();
                    break;

                case "Foreign_Country_Notes":
                    OpenCultureNotesPage(tool);
                    break;

                case "Language_Phrases":
                    OpenLanguagePhrasesPage(tool);
                    break;

                case "Twitter":
                    var url = App.AppSettings.Urls.ServerBaseUrl + App.AppSettings.Urls.TwitterFeed;
                    await Navigator.NavigateToWebView(_navigation, url, "Twitter Feed", true);
                    break;

                default:
                    // A tool with child tools opens a nested list titled with its name. A leaf
                    // tool goes to the app launcher, and its failures are ignored.
                    if (tool.Tools?.Any() == true)
                    {
                        OpenITools(tool.Tools, tool.LocalizedTitle);
                    }
                    else
                    {
                        try
                        {
                            await AppLauncher.LaunchAsync(_navigation, tool, true); //references the tool passed in from the View, not the one inside the InfoTools extension class
                            _busyLaunchingTool = false;
                            ToolsPage.ToolsPageIsBusy = false;
                        } catch (Exception)
                        {
                            _busyLaunchingTool = false;
                            ToolsPage.ToolsPageIsBusy = false;
                        }

                    }
                    break;
            }

            // Both flags are cleared after every branch. The page-opening helpers are async void,
            // so this runs once their push has started rather than after it completes.
            _busyLaunchingTool = false;
            ToolsPage.ToolsPageIsBusy = false;
        }

        /// <summary>
        /// Find nearby fuel locations based on user's location
        /// </summary>
        private async Task OpenFindFuel()
        {
            try
            {
                HeadsUpDisplay.Instance.ShowLoadingMessage();
                var pinsPage = await Mapping.MapNearbyPlaces(LocalizedStrings.FindFuel, "gas_station", CustomPin.Type.GasStation);
                if (pinsPage is object)
                {
                    await Navigator.PushPageAsync(_navigation, pinsPage);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }
            finally
            {
                HeadsUpDisplay.Instance.Hide();
            }
        }

        /// <summary>
        /// Stop async loading
        /// </summary>
        public void OnDisappearing()
        {
            CancelLoading();
        }

        /// <summary>
        /// Cancels, disposes and nulls the token source, so a second call finds nothing to do.
        /// </summary>
        private void CancelLoading()
        {
            if (!(_loadToolsCts is null))
            {
                _loadToolsCts.Cancel();
                _loadToolsCts.Dispose();
                _loadToolsCts = null;
            }
        }

        /// <summary>
        /// Skipped while a load or a tool launch is running. Any earlier load is cancelled first,
        /// then the tools and the cached user are fetched with the new token. The list is copied so
        /// the trip-prep entry can be inserted at index 0. ToolsList is replaced only if this load
        /// was not cancelled in the meantime, so a page that has disappeared keeps its old list. A
        /// null response or missing InfoTools leaves the list unchanged.
        /// </summary>
        private async Task PopulateToolsList(DataSourceOptions options = DataSourceOptions.Cache)
        {
            if (IsBusy || _busyLaunchingTool) { return; }
            IsBusy = true; //if connection is slow and user is able to tap a tool twice

            try
            {
                CancelLoading();
                _loadToolsCts = new CancellationTokenSource();
                var cancellationToken = _loadToolsCts.Token;

                var response = await DataLayer.Instance.GetTools(cancellationToken, "Tool", options).ConfigureAwait(false);
                if (response?.InfoTools != null)
                {
                    var tools = new List<ITools>(response.InfoTools);

        // The user is read from the cache only to check EnableTripPrep.
        await DataSyncManager.GetUserAsync(cancellationToken, DataSourceOptions.Cache);
                    if (DataCache.Instance.User?.EnableTripPrep ?? false)
                        tools.Insert(0, new InfoTools {
                            Icon = "TripPrep",
                            Name = "COVID-19 Journey Prep"
                        });

                    // Cancelled
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        ToolsList.Reset(tools);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);

            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void OpenITools(ITools[] tools, string name)
        {
            await Navigator.PushPageAsync(_navigation, new InfoToolsPage(name, Navigator.TabIndex.More, tools.ToArray()));
        }

        private async void OpenLanguagePhrasesPage(ITools tool)
        {
            await Navigator.PushPageAsync(_navigation, new LanguagePhrasesPage(tool.LocalizedTitle, Navigator.TabIndex.More));
        }

        private async void OpenCultureNotesPage(ITools tool)
        {
            await Navigator.PushPageAsync(_navigation, new CultureNotesPage(tool.LocalizedTitle, Navigator.TabIndex.More));
        }

        private async Task OpenTripPrep() { 
            await Navigator.NavigateToTripPrep(_navigation);
        }
    }
}
