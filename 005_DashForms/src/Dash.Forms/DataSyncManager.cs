using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Util.Interfaces;
using Xamarin.Forms;
using static System.String;

namespace Dash.Forms
{
	public sealed class DataSyncManager : IDisposable
	{                 
        private bool _syncingData = true;
        public static DataSyncManager Instance { get; } =
            new DataSyncManager();

        private CancellationTokenSource _syncDataCts;
        private bool _isCheckingConnection;
	    private bool _isCheckingConnectionBack;

        private System.Threading.Timer _timerData;
	    private System.Threading.Timer _timerCheckConnection;
        private System.Threading.Timer _timerValidateIfConnectionIsBack;

        public void StartSyncDataTask()
	    {
	        if (_timerData == null)
	        {
                _timerData = new System.Threading.Timer(SyncData, "Running", TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
                _timerCheckConnection = new System.Threading.Timer(CheckInternet, "Running", TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
            }
        }

	    public void StopSyncDataTask()
	    {
	        if (_syncDataCts != null)
	        {
                CancelSync();
            }

	        if (_timerData != null)
	        {
                _timerData.Dispose();
	            _timerData = null;
	        }

	        if (_timerCheckConnection != null)
	        {
                _timerCheckConnection.Dispose();
	            _timerCheckConnection = null;
	        }
        }

        public static async Task UpdateUser(CancellationToken token, DataSourceOptions options = default)
        {
            try
            {
                Instance.StopSyncDataTask();

	            await GetUserAsync(token, options);

                if (DataCache.Instance.User != null)
                {
                    var count = DataCache.Instance.User?.Alerts?.Count(x => x.Read == false && !IsNullOrEmpty(x.AlertId) && !x.AlertId.Contains('_')) ?? 0;

                    App.NotificationNumber = count;
                    DependencyService.Get<IDevice>()?.SetNotificationCount(count);
                }

                MessagingCenter.Send("Updated", "OnDataRefresh");
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                Instance.StartSyncDataTask();
            }
        }

        public static async Task UpdateTripSummaries(CancellationToken token, DataSourceOptions options)
        {
            try
            {
                Instance.StopSyncDataTask();

                var sharedSummaries = GetSharedUserSummariesAsync(token, options);
                var arrangedSummaries = GetArrangedUserSummariesAsync(token, options);
                await Task.WhenAll(sharedSummaries, arrangedSummaries);
                await GetSummariesTripsAsync(token, options);

                MessagingCenter.Send("Updated", "OnDataRefresh");
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                Instance.StartSyncDataTask();
            }
        }

        public static async Task UpdateTrips(CancellationToken token, DataSourceOptions options)
        {
            try
            {
                Instance.StopSyncDataTask();
                
                await GetTripsUpdatedAsync(token, options);

                MessagingCenter.Send("Updated", "OnDataRefresh");
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                Instance.StartSyncDataTask();
            }
        }

        private void CheckInternet(object state)
	    {
	        if (_isCheckingConnection == false)
	        {
	            lock (this)
	            {
	                _isCheckingConnection = true;
                    Task.Run(async () =>
                    {
                        var successfulIntents = 0;
                        for (int intent = 0; intent < 3; intent++)
                        {
                            if (WebApi.CheckActiveInternetConnection())
                            {
                                await Task.Delay(1);
                                successfulIntents++;
                            }
                        }

                        if (successfulIntents < 2)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.NoInternetAlert, $"{nameof(CheckInternet)}");

                                _timerValidateIfConnectionIsBack = new System.Threading.Timer(ConnectionBack, "Running", TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
                            });
                        }
                        else
                        {
                            _isCheckingConnection = false;
                        }
                    });
                }
            }
	    }

        private void ConnectionBack(object state)
        {
            if (_isCheckingConnectionBack == false)
            {
                lock (this)
                {
                    _isCheckingConnectionBack = true;
                    Task.Run(() =>
                    {
                        if (WebApi.CheckActiveInternetConnection() && _isCheckingConnection)
                        {
                            _isCheckingConnection = false;

                            if (_timerValidateIfConnectionIsBack != null)
                            {
                                _timerValidateIfConnectionIsBack.Dispose();
                                _timerValidateIfConnectionIsBack = null;
                            }
                            _isCheckingConnectionBack = false;
                        }
                        else
                        {
                            _isCheckingConnectionBack = false;
                        }
                    });
                }
            }
        }

        private void SyncData(object state)
        {
            SyncData(DataSourceOptions.Default);
        }

        public void SyncData(DataSourceOptions options)
        {
                if (_syncingData == false)
                {
                    lock (this)
                    {
                        _syncingData = true;

                        if (_syncDataCts != null)
                        {
                            CancelSync();
                        }

                        _syncDataCts = new CancellationTokenSource();
                        var cancellationToken = _syncDataCts.Token;

                        Task.Run(async () =>
                        {
                            var connected = WebApi.CheckActiveInternetConnection();
                            if (!connected)
                            {
                                _syncingData = false;
                                return;
                            }

                            await SetDataCache(options, cancellationToken);

                        });

                    }
                }
            }
        
	    public async Task SetDataCache(DataSourceOptions options, CancellationToken cancellationToken = default, bool updateUiInStages = false)
        {
            try
            {
                var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("DataSyncManager_SetDataCache");

                var userTask = GetUserAsync(cancellationToken, options);
                var getTripsUpdatedAsync = DataSyncManager.GetTripsUpdatedAsync(cancellationToken, options);

                if (updateUiInStages)
                {
                    //wait for first round of tasks
                    await Task.WhenAll(userTask, getTripsUpdatedAsync);
                    SendUpdateMessageToSubscribers();
                }
                
                // do remaining tasks
                var getShareUserSummariesAsync = DataSyncManager.GetSharedUserSummariesAsync(cancellationToken, options);
                var getArrangedUserSummariesAsync = DataSyncManager.GetArrangedUserSummariesAsync(cancellationToken, options);
                await Task.WhenAll(getShareUserSummariesAsync, getArrangedUserSummariesAsync);
                var getSummariesTripsAsync = DataSyncManager.GetSummariesTripsAsync(cancellationToken, options);
                await Task.WhenAll(userTask, getTripsUpdatedAsync, getShareUserSummariesAsync, getArrangedUserSummariesAsync, getSummariesTripsAsync);

                if (cancellationToken.IsCancellationRequested)
                {
                    _syncingData = false;
                    return;
                }
                
                var count = DataCache.Instance.User?.Alerts?.Count(alert => alert.Read == false &&
                                                                            !string.IsNullOrEmpty(alert.AlertId) &&
                                                                            !alert.AlertId.Contains('_')) ?? 0;
                
                App.NotificationNumber = count;
                DependencyService.Get<IDevice>()?.SetNotificationCount(App.NotificationNumber);

                SendUpdateMessageToSubscribers();

                PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            
            _syncingData = false;
        }

        private static void SendUpdateMessageToSubscribers()
        {
            MessagingCenter.Send("Updated", "OnDataRefresh");
        }

        public static async Task GetTripsUpdatedAsync(CancellationToken cancellationToken, DataSourceOptions options = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("DataSyncManager_GetTripsUpdatedAsync");

            TripCollection tripCollection;
            try
            {
                tripCollection = await DataLayer.Instance.GetTripsAsync(cancellationToken, options);
            }
            finally
            {
                PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
            }
            
            if (cancellationToken.IsCancellationRequested || tripCollection == null)
            {
                return;
            }

            DataCache.Instance.Trips = tripCollection;
        }

        public static async Task GetUserAsync(CancellationToken cancellationToken, DataSourceOptions options)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("DataSyncManager_GetUserAsync");

            User user;
            try
            {
                user = await DataLayer.Instance.GetUserAsync(cancellationToken, options);
            }
            finally
            {
                PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
            }
           
            if (cancellationToken.IsCancellationRequested || user == null)
            {
                return;
            }

            if (!IsNullOrEmpty(user.Uid))
            {
                AnalyticsTracker.Instance.SetUserId(user.Uid);
            }
            AnalyticsTracker.Instance.SetUserProperty("rollup_code", user.Rollup);

            DataCache.Instance.User = user;
        }
        
        public static async Task GetClientAsync(CancellationToken cancellationToken = default, DataSourceOptions options = default)
        {
            var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("DataSyncManager_GetClientAsync");

            ClientSummary client;
            try
            {
                client = await DataLayer.Instance.GetClientAsync(ScreenHelper.Instance.Scale, cancellationToken, options);
                if (!cancellationToken.IsCancellationRequested)
                {
                    // check for loading screen / override resources before replacing client
                    if (client != null)
                    {
                        if (client.Resources?.Length > 0)
                        {
                            foreach (var contentModel in client.Resources)
                            {
                                Settings.AddOrUpdateValue($"{Settings.ResourcePrefix}{contentModel.Key}", contentModel.Url);
                            }                           
                        }
                    }
                }
            }
            finally
            {
                PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
            }

            if (cancellationToken.IsCancellationRequested || client == null)
            {
                return;
            }

            DataCache.Instance.Client = client;
            MessagingCenter.Send("Updated", "UpdatedClient");
        }

        public static async Task<DataResponse> DeleteAlertAsync(Alert alert, CancellationToken cancellationToken)
        {
            return await DataLayer.Instance.DeleteAlertAsync(alert, cancellationToken);
        }

        internal async Task GetInvoicesAsync(CancellationToken cancellationToken, DataSourceOptions dataSourceOptions)
        {
            var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("DataSyncManager_GetClientAsync");

            IEnumerable<InvoiceSearchResult> invoicesResult;
            try
            {
                invoicesResult = await DataLayer.Instance.GetInvoicesAsync(cancellationToken, dataSourceOptions);
            }
            finally
            {
                PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
            }

            if (cancellationToken.IsCancellationRequested || invoicesResult == null)
            {
                return;
            }
            
            DataCache.Instance.Invoices = invoicesResult;
        }

        public static async Task GetOfficeLocationsAsync(CancellationToken token = default, DataSourceOptions options = default)
        {
            if (token.IsCancellationRequested)
                return;

            var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("DataSyncManager_GetOfficeLocationsAsync");

            LocationResponse response;
            try
            {
                response = await DataLayer.Instance.GetOfficeLocationsAsync(token, options);
            }
            finally
            {
                PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
            }

            if (token.IsCancellationRequested)
                return;

            DataCache.Instance.OfficeLocations = response;
            MessagingCenter.Send("Updated", "OnDataRefresh");
        }
        
        public static async Task GetMembershipsAsync(CancellationToken cancellationToken, DataSourceOptions options)
        {
            var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("DataSyncManager_GetMembershipsAsync");

            Memberships memberships;
            try
            {
                memberships = await DataLayer.Instance.GetMembershipsAsync(cancellationToken, options);
            }
            finally
            {
                PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            DataCache.Instance.Memberships = memberships;
            MessagingCenter.Send("Updated", "OnDataRefresh");
        }

        public static async Task GetVendorsAsync(CancellationToken cancellationToken, DataSourceOptions options)
        {
            var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("DataSyncManager_GetVendorsAsync");

            Vendors vendors;
            try
            {
                vendors = await DataLayer.Instance.GetVendorsAsync(cancellationToken, options);
            }
            finally
            {
                PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
            }

            if (cancellationToken.IsCancellationRequested || vendors == null)
            {
                return;
            }

            DataCache.Instance.Vendors = vendors;
            MessagingCenter.Send("Updated", "OnDataRefresh");
        }

        public static async Task GetSharedUserSummariesAsync(
            CancellationToken cancellationToken = default, DataSourceOptions options = default)
        {
            var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("DataSyncManager_GetSharedUserSummariesAsync");

            SharedUserSummariesResponse sharedUserSummaries;
            try
            {
                sharedUserSummaries = await DataLayer.Instance.GetSharedUserSummaries(cancellationToken, options);
            }
            finally
            {
                PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            DataCache.Instance.SharedUserSummaries = sharedUserSummaries;
        }
        
        public static async Task GetArrangedUserSummariesAsync(
            CancellationToken cancellationToken = default, DataSourceOptions options = default)
        {
            var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("DataSyncManager_GetArrangedUserSummariesAsync");

            ArrangedUserSummariesResponse arrangedUserSummaries;
            try
            {
                arrangedUserSummaries = await DataLayer.Instance.GetArrangedUserSummaries(cancellationToken, options);
            }
            finally
            {
                PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
            }

            if (cancellationToken.IsCancellationRequested || arrangedUserSummaries == null)
            {
                return;
            }

            if (arrangedUserSummaries.UserSummary != null)
            {
                AnalyticsTracker.Instance.SetUserProperty("travel_arranger", arrangedUserSummaries.UserSummary.Length.ToString());
            }
            DataCache.Instance.ArrangedUserSummaries = arrangedUserSummaries;
        }

        public static async Task GetSummariesTripsAsync(CancellationToken cancellationToken, DataSourceOptions options)
        {
            try
            {
                var travelerSummaries = DataCache.Instance.SharedUserSummaries?.UserSummary?.ToArray<UserSummary>() ?? new UserSummary[0];
                var arrangedSummaries = DataCache.Instance.ArrangedUserSummaries?.UserSummary?.ToArray<UserSummary>() ?? new UserSummary[0];

                var realUserSummaries = travelerSummaries.Union(arrangedSummaries).ToArray();
                if (realUserSummaries.Length == 0)
                {
                    return;
                }

                var tripGetTasks = new List<Task<TripCollection>>();
                
                foreach (var ts in realUserSummaries)
                {
                    if (ts.UserId == null)
                    {
                        continue;
                    }

                    var getTrips = DataLayer.Instance.GetTripSummariesAsync(cancellationToken, ts.UserId, options);
                    tripGetTasks.Add(getTrips);
                }

                var tripSummaryGroups = (await Task.WhenAll(tripGetTasks))
                    .Where(ts => ts != null)
                    .GroupBy(ts => ts.UserId);

                if (DataCache.Instance.TripSummaries == null)
                    DataCache.Instance.TripSummaries = new List<TripCollection>();

                foreach (var tripSummariesForUser in tripSummaryGroups)
                {
                    var userSummary = realUserSummaries.FirstOrDefault(us => string.Equals(tripSummariesForUser.Key, us.UserId));
                    if (userSummary == null)
                    {
                        continue;
                    }

                    // remove trip summaries for this user if we already have it
                    foreach (var tripSummary in tripSummariesForUser)
                    {
                        var existingCollection = DataCache.Instance.TripSummaries.FirstOrDefault(tripCollection => tripCollection.UserId == userSummary.UserId);
                        if (existingCollection != null)
                        {
                            DataCache.Instance.TripSummaries.Remove(existingCollection);
                        }

                        DataCache.Instance.TripSummaries.Add(tripSummary);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        private static void HandleException(Exception ex)
        {
#if !DEBUG
            var tags = new List<string>{ "HandledException", "DataSync" };
            ExceptionHandler.Instance?.SendInBackground(ex, tags);
#endif
        }

        private void CancelSync()
        {
            if (_syncDataCts == null)
            {
                return;
            }

            _syncDataCts.Cancel();
            _syncDataCts.Dispose();
            _syncDataCts = null;
        }

        private bool _disposedValue;
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _syncDataCts?.Dispose();
                    _timerCheckConnection?.Dispose();
                    _timerData?.Dispose();
                    _timerValidateIfConnectionIsBack?.Dispose();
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
