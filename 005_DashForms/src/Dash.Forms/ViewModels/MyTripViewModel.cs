/*
 * The view model behind the trip tab: it loads the cached current trip, fills the banner,
 * greeting, alert and visibility properties, and puts the trip's segments into DisplaySegments.
 * Control enters through OnAppearing, which on the first appearance runs PerformInitialDataLoad
 * behind a loading page and then subscribes to the "OnDataRefresh" message. The refresh command, a
 * successful masquerade and that message all end in OnDataRefresh, which loads segments on the
 * main thread. All loads share _loadSegmentsCts: each new load replaces it through
 * ResetLoadingToken, cancelling the previous one, and OnDisappearing and Dispose cancel it.
 */
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace Dash.Forms.ViewModels
{
    /// <summary>
    /// IDisposable is implemented here only so the pending segment-load token can be cancelled.
    /// </summary>
    public sealed class MyTripViewModel : BaseViewModel, IDisposable
    {
        /// <summary> Helper string to be displayed  </summary>
        string _noUpcomingTripsText = LocalizedStrings.Loading +  Environment.NewLine + LocalizedStrings.PlanNextTrip;

        readonly INavigation _navigation;

        /// <summary>
        /// Shared by every segment load. ResetLoadingToken swaps in a fresh source and
        /// CancelLoadingToken leaves it null, so it is null between a cancel and the next reset,
        /// for example after OnDisappearing or a failed refresh.
        /// </summary>
        CancellationTokenSource _loadSegmentsCts;

        /// <summary>
        /// Re-entry guard for RefreshSegmentsList; a call made while it is set is dropped, not
        /// queued.
        /// </summary>
        bool _isUpdatingList;

        /// <summary>
        /// Holds the App.LoadData task of the initial load. ExecuteRefreshCommand ignores refreshes
        /// while it runs, and HideLoadScreens hides the loading page only when it is null or
        /// finished.
        /// </summary>
        Task<bool> _tInitialLoad;

        /// <summary> Trip is personal. </summary>
        bool _isPersonalTrip;

        bool _tripsVisibility;

        bool _tripPrepVisibility;

        string _bannerImage;

        string _bannerFirstTitle;

        string _bannerSecondTitle;

        string _bannerDescription;

        string _firstName;

        string _heroIcon;

        bool _tripAlertVisibility;

        string _alertIcon;

        string _alertSummary;

        bool _chatVisibility;

        string _alertText;

        /// <summary>
        /// List of segments to display
        /// </summary>
        public ObservableRangeCollection<ISegment> DisplaySegments { get; } = new ObservableRangeCollection<ISegment>();

        /// <summary>
        ///     Current trip
        /// </summary>
        public CurrentTrip CurrentTrip { get; private set; }

        /// <summary>
        ///     Is part of the initial appearance?
        /// </summary>
        public bool IsInitialAppearance { get; private set; }

        /// <summary>
        /// Trip is a personal Trip.
        /// </summary>
        public bool IsPersonalTrip
        {
            get => _isPersonalTrip;
            private set => SetProperty(ref _isPersonalTrip, value);
        }

        /// <summary>
        ///     sets if the trips are visible on the screen
        /// </summary>
        public bool TripsVisibility
        {
            get => _tripsVisibility;
            private set => SetProperty(ref _tripsVisibility, value);
        }

        /// <summary>
        ///     sets if the trip prep is visible on the screen
        /// </summary>
        public bool TripPrepVisibility
        {
            get => _tripPrepVisibility;
            private set => SetProperty(ref _tripPrepVisibility, value);
        }

        /// <summary>
        ///     Gets the hero image for the trip.
        /// </summary>
        public string BannerImage
        {
            get => _bannerImage;
            private set => SetProperty(ref _bannerImage, value);
        }


        /// <summary>
        ///     Gets the first title for the trip.
        /// </summary>
        public string BannerFirstTitle
        {
            get => _bannerFirstTitle;
            set => SetProperty(ref _bannerFirstTitle, value);
        }

        /// <summary>
        ///     Gets the second title for the trip.
        /// </summary>
        public string BannerSecondTitle
        {
            get => _bannerSecondTitle;
            private set => SetProperty(ref _bannerSecondTitle, value);
        }

        /// <summary>
        ///     Gets the description for the trip.
        /// </summary>
        public string BannerDescription
        {
            get => _bannerDescription;
            private set => SetProperty(ref _bannerDescription, value);
        }

        /// <summary>
        ///     The greeting
        /// </summary>
        public string Greeting
        {
            // The getter fills _firstName lazily from the cached user, so the name can appear
            // before UpdatePropertiesFromUser runs. With FirstName "Ana" it returns
            // HiTravelerFormat applied to "Ana"; with no name it returns the plain Hi text.
            get
            {
                if (string.IsNullOrEmpty(_firstName) && !string.IsNullOrEmpty(DataCache.Instance.User?.FirstName))
                    Greeting = DataCache.Instance.User.FirstName;

                return string.IsNullOrEmpty(_firstName) ? LocalizedStrings.Hi : string.Format(LocalizedStrings.HiTravelerFormat, _firstName);
            }
            // The setter stores the raw first name, not the formatted greeting, and raises the
            // change for Greeting.
            private set => SetProperty(ref _firstName, value);
        }

        /// <summary>
        ///     The Trip Explorer text
        /// </summary>
        public string NoUpcomingTripsText
        {
            get => _noUpcomingTripsText;
            private set => SetProperty(ref _noUpcomingTripsText, value);
        }

        /// <summary>
        ///     The trip icon.
        /// </summary>
        public string HeroIcon
        {
            get => _heroIcon;
            private set => SetProperty(ref _heroIcon, value);
        }

        /// <summary>
        ///     The trip alert should be visible.
        /// </summary>
        public bool TripAlertVisibility
        {
            get => _tripAlertVisibility;
            private set => SetProperty(ref _tripAlertVisibility, value);
        }

        /// <summary>
        ///     The icon for the currently displayed alert
        /// </summary>
        public string AlertIcon
        {
            get => _alertIcon;
            private set => SetProperty(ref _alertIcon, value);
        }

        /// <summary>
        ///     The summary of the currently displayed alert
        /// </summary>
        public string AlertSummary
        {
            get => _alertSummary;
            private set => SetProperty(ref _alertSummary, value);
        }

        /// <summary>
        ///     Advisor chat visibility
        /// </summary>
        public bool ChatVisibility
        {
            get => _chatVisibility;
            // Raises OnPropertyChanged on every assignment without comparing against the old
            // value.
            private set
            {
                _chatVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     The value of the currently displayed alert.
        /// </summary>
        public string AlertText
        {
            get => _alertText;
            private set => SetProperty(ref _alertText, value);
        }

        /// <summary>
        ///     Gets the command for booking a trip
        /// </summary>
        public ICommand BookATripCommand { get; }

        /// <summary>
        ///     Gets the command for refreshing the list
        /// </summary>
        public ICommand RefreshCommand { get; }

        /// <summary>
        ///     Gets the command to navigate to the trip prep web page.
        /// </summary>
        public ICommand NavigateToTripPrepCommand { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="navigation"></param>
        public MyTripViewModel(INavigation navigation)
        {
            _navigation = navigation;

            IsInitialAppearance = true;
            _loadSegmentsCts = new CancellationTokenSource();

            // Booking navigation is started without awaiting; trip-prep navigation is awaited
            // inside the async lambda.
            BookATripCommand = new Command(() => { Navigator.NavigateToBookingTools(_navigation); });

            NavigateToTripPrepCommand = new Command(async () =>
            {
                await Navigator.NavigateToTripPrep(_navigation);
            });

            RefreshCommand = new Command(ExecuteRefreshCommand);
        }

        /// <summary> Performs the command for refreshing the segments list </summary>
        /// <param name="parameter"> parameter for this command </param>
        public async void ExecuteRefreshCommand(object parameter)
        {
            // Returns without setting IsBusy while the initial load is still running, so a
            // pull-to-refresh cannot overlap it.
            if (_tInitialLoad != null && !_tInitialLoad.IsCompleted)
                return;

            IsBusy = true;
            try
            {
                // Cancels any in-flight segment load before the web fetches begin, so its late
                // weather results cannot redraw the list.
                ResetLoadingToken();
                var segmentsTask = DataSyncManager.GetTripsUpdatedAsync(_loadSegmentsCts.Token, DataSourceOptions.WebService);
                var userTask = DataSyncManager.GetUserAsync(_loadSegmentsCts.Token, DataSourceOptions.WebService);
                // Trips and user are fetched from the web service in parallel; if either fails,
                // WhenAll throws and control goes to the catch.
                await Task.WhenAll(segmentsTask, userTask);

                // OnDataRefresh replaces the token again and rebuilds the list from the cache;
                // IsBusy is cleared by LoadSegmentsAsync's finally block.
                OnDataRefresh();
            }
            catch (Exception e)
            {
                // On failure the token is cancelled and left null, busy state is cleared, and the
                // error is reported in the background.
                CancelLoadingToken();
                IsBusy = false;
                ExceptionHandler.Instance.SendInBackground(e);
            }
        }

        /// <summary>
        /// Load data upon appearing
        /// </summary>
        public async Task OnAppearing()
        {
            // IsInitialAppearance is true from the constructor until PerformInitialDataLoad clears
            // it, so the initial load and analytics registration run once per instance.
            if (IsInitialAppearance)
            {
                await PerformInitialDataLoad();

                RegisterAnalyticsValueFactories();
            }

            // Chat availability is re-read on every appearance.
            ChatVisibility = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();

            // Subscribed on every appearance; OnDisappearing removes this subscription only under
            // some conditions.
            MessagingCenter.Subscribe<string>(this, "OnDataRefresh", OnDataRefresh);

            // A non-null App.MasqueradeTask means a masquerade is pending; TryStartMasquerading
            // awaits it and clears it.
            if (App.MasqueradeTask != null)
            {
                await TryStartMasquerading();
            }

            // Reloads when nothing is displayed yet or the cache is newer than the shown trip,
            // e.g. CurrentTrip.LastUpdate 10:00 against trips.LastUpdate 10:05.
            var trips = DataCache.Instance?.Trips;
            if (trips != null && (CurrentTrip == null || CurrentTrip.LastUpdate < trips.LastUpdate))
                OnDataRefresh();
        }

        /// <summary>
        /// Registers three custom analytics user properties whose values come from the Statistics
        /// methods passed in.
        /// </summary>
        private static void RegisterAnalyticsValueFactories()
        {
            AnalyticsTracker.Instance.ConfigureCustomUserProperty("min_next_segment_start", Statistics.GetMinutesUntilNextSegmentStart);
            AnalyticsTracker.Instance.ConfigureCustomUserProperty("min_last_segment_end", Statistics.GetMinutesElapsedSinceLastSegmentEnd);
            AnalyticsTracker.Instance.ConfigureCustomUserProperty("min_last_segment_start", Statistics.GetMinutesElapsedSinceLastSegmentStart);
        }

        /// <summary>
        /// Awaits the pending masquerade. On failure it hides the HUD and shows the result message,
        /// or a default text when that message is empty; on success it reloads the data. The
        /// finally block clears App.MasqueradeTask so the next appearance does not repeat the
        /// attempt.
        /// </summary>
        private async Task TryStartMasquerading()
        {
            try
            {
                var masqueradeResult = await App.MasqueradeTask;
                if (!masqueradeResult.Successful)
                {
                    var message = string.IsNullOrEmpty(masqueradeResult.Message) ? "Unable to masquerade as user. Please try again." : masqueradeResult.Message;

                    HeadsUpDisplay.Instance.Hide();

                    await AlertAdapter.DisplayAlertAsync(message, LocalizedStrings.OK, "Masquerade Failed");
                }
                else
                {
                    OnDataRefresh();
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }
            finally
            {
                App.MasqueradeTask = null;
            }
        }

        private async Task PerformInitialDataLoad()
        {
            // Cleared first so HideLoadScreens treats the state as having no initial load until
            // the new task is assigned.
            _tInitialLoad = null;

            // Because OnAppearing calls this only while IsInitialAppearance is true, this is true
            // on that path; the settings flags matter only for other callers.
            var shouldLoadFromServer = IsInitialAppearance || Settings.IsInitialLaunchForUser || Settings.IsInitialLogin;

            IsInitialAppearance = false;

            // A server load passes 3 and 4 seconds to LoadingPage.Show; a database load passes 1
            // and 3.
            var timeoutSeconds = shouldLoadFromServer ? 3 : 1;

            var forceHideSeconds = shouldLoadFromServer ? 4 : 3;

            await LoadingPage.Show(_navigation, TimeSpan.FromSeconds(timeoutSeconds), TimeSpan.FromSeconds(forceHideSeconds));

            try
            {
                var dataSourceOptions = shouldLoadFromServer ? DataSourceOptions.WebService : DataSourceOptions.DataBase;
                var traceId = PerformanceMonitor.Instance.StartPerformanceTrace("Initial Load");
                // Started without awaiting so the first-login tour below can open while data
                // loads.
                _tInitialLoad = LoadDataAsync(dataSourceOptions);
                // On first login: the login event is tracked, the tour-close handler is
                // subscribed, the loading page is hidden, navigation waits 150 ms, and the tour
                // opens. The flag is then cleared so the tour shows once.
                if (shouldLoadFromServer && Settings.IsInitialLogin)
                {
                    AnalyticsTracker.Instance.TrackEvent("login");
                    MessagingCenter.Subscribe<string>(this, "DashTourClosed", OnDashTourClosed);

                    await LoadingPage.HideAsync(_navigation);

                    await Navigator.NavigationDelayAsync(150);
                    Navigator.NavigateToDashTour(_navigation);

                    Settings.IsInitialLogin = false;
                }
                // IsInitialLaunchForUser is cleared only after a server load completes; if the
                // await throws, the catch runs and the flag stays set.
                if (_tInitialLoad != null)
                {
                    await _tInitialLoad;
                    PerformanceMonitor.Instance.StopPerformanceTrace(traceId);
                    if (shouldLoadFromServer)
                    {
                        Settings.IsInitialLaunchForUser = false;
                    }

                }

                // Takes a fresh token and loads segments directly, without the main-thread
                // dispatch that OnDataRefresh uses.
                ResetLoadingToken();
                await LoadSegmentsAsync(_loadSegmentsCts.Token);
            }
            catch (Exception ex)
            {
                // Hides the loading page so a failed load does not leave it on screen, then
                // reports the error.
                await LoadingPage.HideAsync(_navigation);
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        /// <summary>
        /// Invoices are requested without being awaited, and their faults are flattened and
        /// reported in a continuation. The returned task is App.LoadData alone, so callers do not
        /// wait for invoices. With no token passed, nothing can cancel the invoice request.
        /// </summary>
        private static Task<bool> LoadDataAsync(DataSourceOptions dataSourceOptions, CancellationToken cancellationToken = default)
        {
            DataSyncManager.Instance.GetInvoicesAsync(cancellationToken, dataSourceOptions).ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    ExceptionHandler.Instance.Send(t.Exception.Flatten());
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
            return App.LoadData(dataSourceOptions, true);
        }

        /// <summary> called when parent tab is hidden </summary>
        public void OnDisappearing()
        {
            // Skips the unsubscribe and cancel only when the app is initialized, the loading page
            // is displayed and the tour page is not busy; in every other case the refresh
            // subscription is removed and the pending load is cancelled.
            if (!App.InitApp || !LoadingPage.IsDisplayed || TourPage.OnBoardingPageIsBusy)
            {
                MessagingCenter.Unsubscribe<string>(this, "OnDataRefresh");
                CancelLoadingToken();
            }

            // The tour-close subscription is removed on every disappearance.
            MessagingCenter.Unsubscribe<string>(this, "DashTourClosed");
        }

        /// <summary>
        /// Cancels and then disposes the current source; the field is null afterwards in every
        /// case, and a second call is harmless because of the null-conditional calls.
        /// </summary>
        private void CancelLoadingToken()
        {
            try
            {
                _loadSegmentsCts?.Cancel();
                _loadSegmentsCts?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                // Cancel on a source that was already disposed throws ObjectDisposedException,
                // which is handled here.
                _loadSegmentsCts = null;
            }
            finally
            {
                _loadSegmentsCts = null;
            }
        }

        /// <summary>
        /// Always leaves a new, uncancelled source in _loadSegmentsCts.
        /// </summary>
        private void ResetLoadingToken()
        {
            CancelLoadingToken();
            _loadSegmentsCts = new CancellationTokenSource();
        }

        /// <summary>
        /// Makes Dispose idempotent.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Navigates to the details page
        /// </summary>
        /// <param name="item">Tap event parameter.</param>
        public async Task NavigateToDetailPageAsync(object item)
        {
            // Only ISegment items navigate. Other item types and unmatched SegmentType strings
            // push nothing, and "limo" reuses CarRentalDetailPage with the limo title.
            switch (item)
            {
                case ISegment segment:
                    switch (segment.SegmentType)
                    {
                        case "rail":
                            await Navigator.PushPageAsync(_navigation, new TrainDetailPage(LocalizedStrings.TrainDetails, Navigator.TabIndex.MyTrip, segment));
                            break;

                        case "hotel":
                            await Navigator.PushPageAsync(_navigation, new HotelDetailPage(LocalizedStrings.HotelDetails, Navigator.TabIndex.MyTrip, segment));
                            break;

                        case "flight":
                            await Navigator.PushPageAsync(_navigation, new FlightDetailsPage(LocalizedStrings.FlightDetails, Navigator.TabIndex.MyTrip, segment));
                            break;

                        case "car_rental":
                            await Navigator.PushPageAsync(_navigation, new CarRentalDetailPage(LocalizedStrings.CarRentalDetails, Navigator.TabIndex.MyTrip, segment));
                            break;

                        case "limo":
                            await Navigator.PushPageAsync(_navigation, new CarRentalDetailPage(LocalizedStrings.LimoDetails, Navigator.TabIndex.MyTrip, segment));
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// With no cached user, Greeting is set to empty and resolves to the plain Hi text. Trip
        /// prep shows only when a user exists and has EnableTripPrep set.
        /// </summary>
        private void UpdatePropertiesFromUser()
        {
            var user = DataCache.Instance.User;

            Greeting = user?.FirstName ?? string.Empty;
            TripPrepVisibility = user != null && user.EnableTripPrep;
        }

        /// <summary> Dash Tour was closed </summary>
        /// <param name="message"> Message from tour screen </param>
        private void OnDashTourClosed(string message = null)
        {
            // One-shot handler that only removes its own subscription.
            MessagingCenter.Unsubscribe<string>(this, "DashTourClosed");
        }

        /// <summary> Handles model messages </summary>
        /// <param name="message"> Message from broadcaster </param>
        private void OnDataRefresh(string message = null)
        {
            // Each refresh cancels the previous load's token. The token is captured before the
            // main-thread dispatch because a later call can replace the field before the lambda
            // runs.
            ResetLoadingToken();
            var token = _loadSegmentsCts.Token;

            Device.BeginInvokeOnMainThread(async () =>
            {
                ChatVisibility = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();
                await LoadSegmentsAsync(token);
            });
        }

        /// <summary> Loads the list of segments </summary>
        /// <param name="cancellationToken"> Task Cancellation Token </param>
        /// <returns> A task to await </returns>
        private async Task LoadSegmentsAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Set first; the finally block clears it on every exit, including the early
                // returns.
                IsBusy = true;

                UpdatePropertiesFromUser();

                var trips = DataCache.Instance.Trips;
                // With no cached trips it returns and leaves the current list and the loading page
                // as they are.
                if (trips == null)
                    return;
                CurrentTrip = trips.CurrentTrip;

                // No current trip or no segment array: the list is hidden and the loading page is
                // hidden if the initial load has finished.
                if (CurrentTrip?.TripSegments == null)
                {
                    HideTrips();
                    await HideLoadScreens();
                    return;
                }

                BannerImage = CurrentTrip.BannerUrl;
                BannerFirstTitle = CurrentTrip.TripStart?.CityCode;
                BannerSecondTitle = CurrentTrip.TripEnd?.CityCode;
                BannerDescription = CurrentTrip.Description;
                IsPersonalTrip = CurrentTrip.IsPersonal;
                HeroIcon = CurrentTrip.HeroIcon;

                GetTripAlert();

                var segmentsToDisplay = new List<ISegment>();
                var tasks = new List<Task>();
                foreach (var segment in CurrentTrip.TripSegments)
                {
                    // Each segment gets a back-reference to its trip and the sibling count;
                    // GetAlert and GetWeatherAsync read these.
                    segment.Parent = CurrentTrip;
                    segment.BrothersCount = CurrentTrip.TripSegments.Length;

                    // Weather lookups start here but are not awaited, so the list appears first
                    // without weather and is redrawn later.
                    tasks.Add(GetWeatherAsync(segment, cancellationToken));
                    GetAlert(segment);
                    segmentsToDisplay.Add(segment);
                }

                await RefreshSegmentsList(segmentsToDisplay);


                // Fire-and-forget; UpdateInformationAsync reports its own errors.
                _ = UpdateInformationAsync(tasks, cancellationToken);
            }
            catch (Exception e)
            {
                Console.WriteLine($"{nameof(MyTripViewModel)} {e.Message}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task UpdateInformationAsync(IEnumerable<Task> tasks, CancellationToken cancellationToken)
        {
            try
            {
                // GetWeatherAsync catches its own exceptions, so this waits for every lookup to
                // settle. Then, unless the token was cancelled by a newer load, the current list
                // is re-applied so new WeatherData shows.
                await Task.WhenAll(tasks);

                if (cancellationToken.IsCancellationRequested)
                    return;

                await RefreshSegmentsList(DisplaySegments.ToArray());
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }
        }

        private async Task HideLoadScreens()
        {
            // Hides the loading page once there is no initial-load task or that task has finished.
            if (_tInitialLoad == null || _tInitialLoad.IsCompleted || _tInitialLoad.IsCanceled || _tInitialLoad.IsFaulted)
            {
                await LoadingPage.HideAsync(_navigation);
                IsInitialAppearance = false;
            }
        }

        private void ShowTrips()
        {
            TripsVisibility = true;
        }

        private void HideTrips()
        {
            // The text switches to the no-upcoming-trips message only when a trip exists with null
            // or empty segments; with no trip it keeps its current text.
            if(CurrentTrip != null && (CurrentTrip.TripSegments == null || CurrentTrip.TripSegments.Length == 0))
                NoUpcomingTripsText = $"{LocalizedStrings.NoUpcomingTrips}{Environment.NewLine}{LocalizedStrings.PlanNextTrip}";
            TripsVisibility = false;
            IsBusy = false;
        }

        /// <summary> Refresh the main list for the view </summary>
        /// <param name="segmentsToDisplay"> The segments to display in the list </param>
        private async Task RefreshSegmentsList(ICollection<ISegment> segmentsToDisplay)
        {
            // A call made while another refresh is running returns at once and its segments are
            // not applied.
            if (_isUpdatingList)
                return;

            _isUpdatingList = true;

            try
            {
                // An empty list hides the trips before Reset; a non-empty one makes them visible
                // only after Reset has run.
                var hasTrips = segmentsToDisplay.Any();
                if (!hasTrips)
                    HideTrips();

                DisplaySegments.Reset(segmentsToDisplay);

                if (hasTrips)
                    ShowTrips();

                await HideLoadScreens();
            }
            catch (Exception)
            {
            }

            // Reached after any exception too, because the catch above handles all of them.
            _isUpdatingList = false;
        }

        private void GetTripAlert()
        {
            Alert alert = null;
            // Picks the trip-level alert with the lowest SeverityOrder, ties broken by lowest
            // SqlId, among alerts of this trip that have no segment and whose AlertId contains
            // '_'. With matching severities 2 and 1, the severity-1 alert is chosen.
            if (DataCache.Instance.User?.Alerts != null && CurrentTrip != null)
            {
                 alert = DataCache.Instance.User.Alerts.OrderBy(a => a.SeverityOrder).ThenBy(a => a.SqlId).FirstOrDefault(a => a.TripId == CurrentTrip.TripId && !a.Segment.HasValue && !string.IsNullOrEmpty(a.AlertId) && a.AlertId.Contains('_'));
            }

            if (alert != null)
            {
                TripAlertVisibility = true;
                AlertIcon = alert.Icon;
                AlertSummary = alert.Summary;
                AlertText = alert.Value;
            }
            else
            {
                // With no matching alert, the banner alert is hidden and its text fields are
                // emptied.
                TripAlertVisibility = false;
                AlertIcon = string.Empty;
                AlertSummary = string.Empty;
                AlertText = string.Empty;
            }
        }

        /// <summary>
        /// Takes the first cached alert, in cache order without sorting, that has this trip id, a
        /// Segment equal to the segment's Position and an AlertId containing '_'. With no match,
        /// any existing segment.Alert is kept.
        /// </summary>
        private static void GetAlert(ISegment segment)
        {
            var tripId = segment?.Parent?.TripId;
            if (string.IsNullOrEmpty(tripId))
                return;

            var alert = DataCache.Instance.User?.Alerts?.FirstOrDefault(a =>
                string.Equals(a.TripId, segment.Parent.TripId) && a.Segment.HasValue &&
                a.Segment.Value == segment.Position && !string.IsNullOrEmpty(a.AlertId)
                && a.AlertId.Contains('_'));
            if (alert != null)
            {
                segment.Alert = alert;
            }
        }

        private static async Task GetWeatherAsync(CurrentTripSegment segment, CancellationToken token)
        {
            if (segment == null)
                return;
            try
            {
                // Weather is fetched when start and end cities differ, the trip has a single
                // segment, or this is position 1; a same-city segment at position 2 of 3 is
                // skipped. Rain is shown only for rail, and the lookup uses SegmentEnd.
                if (segment.Start?.CityCode != segment.End?.CityCode ||
                    segment.BrothersCount == 1 ||
                    segment.Position == 1)
                {
                    var showRain = segment.SegmentType == "rail";
                    segment.WeatherData = await DataLayer.Instance.GetWeatherAsync(segment.SegmentEnd, showRain, token);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">Disposing</param>
        private void Dispose(bool disposing)
        {
            // Runs once; the only cleanup is cancelling the load token.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    CancelLoadingToken();
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Disposes with disposing set, which cancels the load token.
            Dispose(true);
        }
    }
}
