using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Dash.Common.Localization;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Util;
using Xamarin.Forms;
using Resources = Dash.Common.Localization.Resources;

namespace Dash.Forms.ViewModels
{
    public sealed class InfoToolsPageViewModel : BaseViewModel, IDisposable
    {
        private readonly ILaunchable[] _tools;
        private readonly ISegment _segment;
        private readonly ITrip _trip;
        private readonly INavigation _navigation;
        private CancellationTokenSource _cts;

        private bool _disposedValue;

        public InfoToolsPageViewModel(INavigation navigation, ILaunchable[] tools,
                                      object objectParameter = null)
        {
            _segment = objectParameter as ISegment;
            _trip = objectParameter as ITrip;
            _navigation = navigation;
            _tools = tools;
            _cts = new CancellationTokenSource();
            FillList(_cts.Token);
        }

        public ObservableRangeCollection<ILaunchable> ToolsList { get; } =
            new ObservableRangeCollection<ILaunchable>();

        private async void FillList(CancellationToken cancellationToken)
        {
            try
            {
                IsBusy = true;
                var toolsToShow = new List<ILaunchable>();
                var isSegment = _segment != null;
                if (isSegment || _trip != null)
                {
                    var toolsResponse = await DataLayer.Instance.GetTools(cancellationToken);
                    // Filter all infotools to show only airport maps
                    var infoTools = toolsResponse?.InfoTools?.Where(i => i.Name == "Airport Maps").ToArray();
                    if (infoTools != null && infoTools.Length > 0)
                    {
                        var start = isSegment ? _segment.Start?.CityCode : _trip.Start?.CityCode;
                        var end = isSegment ? _segment.End?.CityCode : _trip.End?.CityCode;

                        foreach (var infoTool in infoTools)
                        {
                            foreach (var childTool in infoTool.Items)
                            {
                                foreach (var subChildTool in childTool.Items)
                                {
                                    if (start == subChildTool.Code)
                                        toolsToShow.Add(subChildTool);
                                    if (end == subChildTool.Code)
                                        toolsToShow.Add(subChildTool);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (_tools != null) 
                    { 
                        foreach (var tool in _tools)
                        {
                            toolsToShow.Add(tool);
                        }
                    }
                }

                if (toolsToShow.Any())
                {
                    ToolsList.Reset(toolsToShow);
                }
                else
                {
                    await _navigation.PopAsync();
                    await AlertAdapter.DisplayAlertAsync(Resources.LocalizedStrings.ServiceUnavailable,
                                                         Resources.LocalizedStrings.Dismiss);
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);

#if DEBUG
                throw;
#endif
            }
        }

        public static async void OpenInfoToolOrApp(INavigation navigation, ILaunchable launchable)
        {
            if (launchable == null)
            {
                return;
            }

            if (launchable is ITools tools && tools.Tools?.Any() == true)
            {
                await Navigator.PushPageAsync(navigation,
                                              new InfoToolsPage(launchable.LocalizedTitle, Navigator.TabIndex.More,
                                                                tools.Tools.ToArray()));
            }
            else if (launchable is OnlineBookingTool btool) await Navigator.NavigateToBookingTool(navigation, btool);
            else
            {
                await AppLauncher.LaunchAsync(navigation, launchable);
            }

            InfoToolsPage.ToolsPageIsBusy = false;
        }

        internal void OnDisappearing()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
        }

        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _cts?.Dispose();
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
