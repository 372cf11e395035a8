/*
 * Gates an operation behind the user's consent to data collection and a server-side audit. A view
 * binds DataCollectionTermsAccepted and AuditedOperationCommand. When that command runs with
 * consent given and a connection available, it sends a DataAuditRequest for the fixed event id,
 * and OperationToAudit runs only if the server answers Accepted. ViewDetailsCommand fetches the
 * terms URL once, caches it in _dataTermsUri and opens it in a web view. Both commands route
 * failures to HandleExceptionAsync, which tags the exception with the event id, reports it and
 * shows a generic error alert.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Post;
using Dash.Forms.Helpers;
using Xamarin.Forms;
using EventId = Dash.Data.Models.DataAudit.EventId;
using Result = Dash.Data.Models.DataAudit.Result;

namespace Dash.Forms.ViewModels
{
    internal class DataAcceptanceViewModel : BaseViewModel
    {
        private readonly INavigation _navigation;
        /// <summary>
        /// Fixed for the life of the view model; any audit request carrying a different id is
        /// rejected.
        /// </summary>
        private readonly EventId _eventId;

        /// <summary>
        /// Cached after the first fetch that returns a non-empty value, so later taps skip the
        /// network call.
        /// </summary>
        private string _dataTermsUri;
        private bool _dataCollectionTermsAccepted;

        public Command AuditedOperationCommand { get; }
        public ICommand OperationToAudit { get; }

        public Command ViewDetailsCommand { get; }

        /// <summary>
        /// The Dash privacy terms and conditions were accepted or not
        /// </summary>
        public bool DataCollectionTermsAccepted
        {
            get => _dataCollectionTermsAccepted;
            set => SetProperty(ref _dataCollectionTermsAccepted, value);
        }

        /// <summary>
        /// VM that provides the data accept/decline actions in a per-use base.
        /// </summary>
        /// <param name="navigation">Page's navigation stack</param>
        /// <param name="eventId">Id of the usage, will be routed on app server</param>
        /// <param name="operationToAudit">ICommand that will be evaluated upon user dataAccept action</param>
        public DataAcceptanceViewModel(INavigation navigation, EventId eventId, ICommand operationToAudit)
        {
            _navigation = navigation;
            _eventId = eventId;
            OperationToAudit = operationToAudit;

            AuditedOperationCommand = new Command(AuditAndExecuteOperationAsync);
            ViewDetailsCommand = new Command(ExecuteViewDetailsAsync);
        }

        private async void ExecuteViewDetailsAsync()
        {
            try
            {
                if (string.IsNullOrEmpty(_dataTermsUri))
                {
                    HeadsUpDisplay.Instance.ShowLoadingMessage();
                    // Uses CancellationToken.None, so this request cannot be cancelled from here.
                    _dataTermsUri = await WebApi.Instance.RequestDataTermsUriAsync(_eventId, CancellationToken.None);
                    HeadsUpDisplay.Instance.Hide();
                }

                await Navigator.OpenNativeWebViewUrl(_navigation, _dataTermsUri, null, "GDPR", null, true);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }
            finally
            {
                // Hides the overlay again in finally, so it is also removed when the fetch or the
                // navigation throws.
                HeadsUpDisplay.Instance.Hide();
            }
        }

        private async Task HandleExceptionAsync(Exception ex)
        {
            // Cast to int so the report carries the numeric event id.
            ex.Data.Add("event id", (int)_eventId);
            Util.ExceptionHandler.Instance.SendInBackground(ex);
            await DisplayErrorAlertAsync();
        }

        /// <summary>
        /// A DataAuditRequest passed as the command parameter is used as is. Any other parameter,
        /// including null, causes a request to be built from the cached user and trip.
        /// </summary>
        private async void AuditAndExecuteOperationAsync(object parameter)
        {
            try
            {
                if (DataCollectionTermsAccepted)
                {
                    // A missing operation or no connection ends the command here, before the
                    // overlay is shown; only the no-connection case shows an alert.
                    if (OperationToAudit == null || !await CheckInternetConnectionAsync())
                    {
                        return;
                    }
                    HeadsUpDisplay.Instance.ShowLoadingMessage();
                    DataAuditRequest dataAuditRequest = parameter as DataAuditRequest ?? CreateDataAuditRequest();

                    // Guards caller-supplied requests; the exception is caught below, reported,
                    // and shown as the generic error.
                    if (dataAuditRequest.EventId != _eventId)
                    {
                        throw new InvalidOperationException("Data Audit Event ID must not be changed.");
                    }
                    Result result = await WebApi.Instance.RequestDataAuditAsync(dataAuditRequest, CancellationToken.None);
                    HeadsUpDisplay.Instance.Hide();

                    // Any result other than Accepted shows the generic error, and the operation
                    // does not run.
                    if (result == Result.Accepted)
                    {
                        // Always executed with null, whatever the command parameter was.
                        OperationToAudit.Execute(null);
                        return;
                    }
                    await DisplayErrorAlertAsync();
                }
                else
                {
                    await AlertAdapter.DisplayAlertAsync(LocalizedStrings.DataAcceptance_MustApproveAlert, LocalizedStrings.Dismiss);
                }
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }
            finally
            {
                HeadsUpDisplay.Instance.Hide();
            }
        }

        /// <summary>
        /// Shows the no-internet alert itself, so callers only need the returned flag.
        /// </summary>
        private static async Task<bool> CheckInternetConnectionAsync()
        {
            bool hasInternet = WebApi.CheckActiveInternetConnection();
            if (!hasInternet)
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.NoInternetAlert, LocalizedStrings.Dismiss);
            }
            return hasInternet;
        }

        private static async Task DisplayErrorAlertAsync()
        {
            await AlertAdapter.DisplayAlertAsync(LocalizedStrings.AnUnknownErrorOccurred, LocalizedStrings.Dismiss);
        }

        /// <summary>
        /// The trip id is taken from the first current trip, otherwise from the first trip of the
        /// first previous-trips group, otherwise null. Without a cached user, the request holds
        /// only the event id.
        /// </summary>
        private DataAuditRequest CreateDataAuditRequest()
        {
            User user = DataCache.Instance.User;
            string tripId = DataCache.Instance.Trips?.Trips?.FirstOrDefault()?.TripId ??
                            DataCache.Instance.PreviousTrips?.FirstOrDefault()?.Trips?.FirstOrDefault()?.TripId;

            return user != null
                       ? new DataAuditRequest(_eventId, user.FirstName, user.LastName, user.Email, tripId)
                       : new DataAuditRequest(_eventId);
        }
    }
}
