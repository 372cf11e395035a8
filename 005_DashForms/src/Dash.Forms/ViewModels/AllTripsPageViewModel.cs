/*
 * Shows the signed-in user's recent trips, or the trips of another traveler chosen from a grouped
 * picker, and keeps that list in step with a shared data cache. The selected user drives
 * everything: setting it calls GetTripsAsync, which rebuilds the picker groups, records a
 * cancellation source and then, on the main thread, loads either the cached own trips or the
 * chosen traveler's trip summaries into TripsList. The page must call OnAppearing and
 * OnDisappearing, which subscribe and unsubscribe the "OnDataRefresh" message and cancel pending
 * loads. The _isLoading and _isUpdatingList flags block overlapping loads and make detail
 * navigation wait.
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
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    /// <summary>
    /// Implements IDisposable only to release the two cancellation sources; being sealed, it needs
    /// no finalizer.
    /// </summary>
    public sealed class AllTripsPageViewModel : BaseViewModel, IDisposable
    {
        public ObservableRangeCollection<ITrip> TripsList { get; } = new ObservableRangeCollection<ITrip>();

        public ObservableRangeCollection<ObservableGrouping<string, UserSummary>> GroupedViewableUsers { get; } = new ObservableRangeCollection<ObservableGrouping<string, UserSummary>>();

        readonly INavigation _navigation;

        /// <summary>
        /// The all-trips source covers server refreshes and own-trip loads, and the other-users
        /// source covers loads for a shared or arranged traveler; OnDisappearing cancels both.
        /// </summary>
        CancellationTokenSource _loadAllTripsTokenSource, _loadOtherUsersTripsTokenSource;
        /// <summary>
        /// True while a traveler's trips are being fetched, and also while
        /// RefreshGroupedViewableUsers resets the selection; detail navigation waits on it.
        /// </summary>
        bool _isLoading;
        bool _isUpdatingList;

        UserSummary _selectedUser;
        public UserSummary SelectedUser
        {
            get => _selectedUser;
            set
            {
                UserSummary selectedUser = value;

                // Flattens every group (self, arranged travelers, shared users) so the new value
                // can be checked against what the picker currently offers.
                UserSummary[] groupedViewableUsers = GroupedViewableUsers.SelectMany(g => g).ToArray();
                if (selectedUser == null || !groupedViewableUsers.Contains(selectedUser))
                {
                    User currentUser = Data.DataCache.Instance.User;
                    if (currentUser == null)
                        return;

                    // A value that is null or not offered falls back to the current user's entry
                    // in the groups; if that entry is missing, the original value is kept, which
                    // may still be null.
                    selectedUser = groupedViewableUsers.FirstOrDefault(us => us.UserId == currentUser.UserId) ?? value;
                }

                // Choosing a user with the same UserId does nothing, so rebuilding the groups with
                // fresh summary objects does not start another load.
                if (_selectedUser != null && _selectedUser.UserId == selectedUser.UserId)
                    return;

                SetProperty(ref _selectedUser, selectedUser);

                // Not awaited; the load runs in the background and GetTripsAsync reads this new
                // selection when it calls RefreshGroupedViewableUsers.
                GetTripsAsync();
            }
        }

        string _username;
        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        bool _multipleViewableUsers;
        public bool MultipleViewableUsers
        {
            get => _multipleViewableUsers;
            set => SetProperty(ref _multipleViewableUsers, value);
        }

        bool _hasPreviousTrips;
        public bool HasPreviousTrips
        {
            get => _hasPreviousTrips;
            set => SetProperty(ref _hasPreviousTrips, value);
        }

        bool _noTripsVisibility;
        public bool NoTripsVisibility
        {
            get => _noTripsVisibility;
            set => SetProperty(ref _noTripsVisibility, value);
        }

        bool _chatVisibility;
        public bool ChatVisibility
        {
            get => _chatVisibility;
            // Always raises a change notification, even when the value is unchanged.
            private set
            {
                _chatVisibility = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand RefreshDataCommand { get; }

        async void ExecuteRefreshData()
        {
            try
            {
                // While IsBusy is true, OnDataRefresh messages are ignored, so a pull-to-refresh
                // is not overlapped by a message-driven reload.
                IsBusy = true;

                ChatVisibility = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();

                // OnDisappearing cancels this source, which stops the final GetTripsAsync from
                // running after the page has gone.
                _loadAllTripsTokenSource = new CancellationTokenSource();
                CancellationToken token = _loadAllTripsTokenSource.Token;

                Task getSharedUserSummariesTask = DataSyncManager.GetSharedUserSummariesAsync(token, DataSourceOptions.UpdateFromServer);
                Task arrangedUserSummariesTask = DataSyncManager.GetArrangedUserSummariesAsync(token, DataSourceOptions.UpdateFromServer);
                // User summaries are awaited first, before the trip requests start.
                await Task.WhenAll(getSharedUserSummariesTask, arrangedUserSummariesTask);
                Task tripSummariesTask = DataSyncManager.GetSummariesTripsAsync(token, DataSourceOptions.UpdateFromServer);
                Task tripsUpdatedTask = DataSyncManager.GetTripsUpdatedAsync(token, DataSourceOptions.UpdateFromServer);

                // Also re-awaits the two finished summary tasks, so a fault in any of the four
                // requests reaches the catch block.
                await Task.WhenAll(getSharedUserSummariesTask, arrangedUserSummariesTask, tripSummariesTask, tripsUpdatedTask);
                if (!token.IsCancellationRequested)
                    await GetTripsAsync();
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

        public System.Windows.Input.ICommand NavigateToDetailCommand { get; }

        public System.Windows.Input.ICommand NavigateToPreviousTripsCommand { get; }

        public System.Windows.Input.ICommand OpenViewableUsersPickerPageCommand { get; }

        public System.Windows.Input.ICommand UserSelectedCommand { get; }

        public static bool AllTripsPageIsBusy { get; internal set; }

        /// <summary>
        /// Runs when a trip in the list is tapped; the sender is the ITrip passed to the detail
        /// page.
        /// </summary>
        async void ExecuteNavigateToDetailPageAsync(object sender)
        {
            // The static flag is set just before the push below, so while it stays true further
            // taps are ignored, even from another instance of this view model.
            if (AllTripsPageIsBusy)
                return;

            // We are waiting for info that is needed to display the details
            if (_isUpdatingList || _isLoading)
            {
                HeadsUpDisplay.Instance.ShowLoadingMessage();
                // Polls every 50 ms until neither a traveler load nor a list reset is running,
                // with the loading message shown meanwhile.
                while (_isUpdatingList || _isLoading)
                    await Task.Delay(50);
                HeadsUpDisplay.Instance.Hide();
            }

            AllTripsPageIsBusy = true;

            await Navigator.PushPageAsync(_navigation, new TripDetailPage(LocalizedStrings.TripDetails, Navigator.TabIndex.AllTrips, (ITrip) sender));
        }

        async void ExecuteNavigateToPreviousTripsPageAsync(object sender)
        {
            // Empty means the page shows the signed-in user's previous trips; another traveler's
            // id is passed only when that traveler is selected.
            string otherUserId = string.Empty;
            if (SelectedUser?.UserId != Data.DataCache.Instance.User?.UserId)
                otherUserId = SelectedUser?.UserId;

            await Navigator.PushPageAsync(
                _navigation,
                new PreviousTripsPage(LocalizedStrings.PreviousTrips, Navigator.TabIndex.AllTrips, otherUserId));
        }

        async void ExecuteOpenViewableUsersPickerPageAsync(object obj)
        {
            try
            {
                // The picker opens only when there is more than one group; otherwise an alert says
                // there are no active trip shares.
                if (!MultipleViewableUsers)
                {
                    await AlertAdapter.DisplayAlertAsync(LocalizedStrings.NoActiveTripShares);
                    return;
                }

                // Each entry is shown by filling "{0} {1}" with FirstName and LastName, and the
                // picked item is sent to UserSelectedCommand.
                PickerPage<ObservableGrouping<string, UserSummary>> pickerPage = new PickerPage<ObservableGrouping<string, UserSummary>>(
                    LocalizedStrings.ViewMyTravelers,
                    Navigator.TabIndex.AllTrips,
                    GroupedViewableUsers,
                    "{0} {1}",
                    new[] { nameof(User.FirstName),
                    nameof(User.LastName) },
                    UserSelectedCommand
                    );

                await Navigator.PushPageAsync(_navigation, pickerPage);
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }
        }

        /// <summary>
        /// Parameters that are not a UserSummary leave the selection as it is, but the picker page
        /// is still popped.
        /// </summary>
        void ExecuteUserSelected(object parameter)
        {
            if (parameter is UserSummary us)
                SelectedUser = us;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await _navigation.PopAsync();
            });

        }

        /// <summary>
        /// Called for the "OnDataRefresh" message and from UpdateTripsAsync; it rebuilds the list
        /// from the cache only when no refresh is marking the page busy.
        /// </summary>
        async void OnDataRefresh(string message = null)
        {
            try
            {
                if (!IsBusy)
                {
                    ChatVisibility = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();

                    await GetTripsAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }
        }

        async Task GetTripsAsync()
        {
            CancellationTokenSource loadTripsTokenSource = new CancellationTokenSource();
            CancellationToken token = loadTripsTokenSource.Token;

            // Missing cache entries become empty arrays, so the lookups below treat the traveler
            // as neither arranged nor shared instead of throwing.
            ArrangedUserSummary[] currentArrangedUserSummaries = Data.DataCache.Instance.ArrangedUserSummaries?.UserSummary ?? Array.Empty<ArrangedUserSummary>();
            SharedUserSummary[] currentSharedUserSummaries = Data.DataCache.Instance.SharedUserSummaries?.UserSummary ?? Array.Empty<SharedUserSummary>();

            // Sync selected user with whatever data we have that could came from updates without changing the selected user
            UserSummary selectedUser = RefreshGroupedViewableUsers();

            // Prepares token source to cancel incoming tasks
            bool isSelfSelected = selectedUser == null || string.IsNullOrWhiteSpace(selectedUser.UserId) || selectedUser.UserId == Data.DataCache.Instance.User?.UserId;
            bool selectedUserIsSharedUser = !isSelfSelected && currentSharedUserSummaries.Any(s => s.UserId == selectedUser.UserId);
            bool selectedUserIsArrangedUser = !isSelfSelected && currentArrangedUserSummaries.Any(s => s.UserId == selectedUser.UserId);

            // The new source goes into the field for its kind of load. A selected user who is
            // neither self nor in either cache list gets no stored source, and falls through to
            // the own-trip load below.
            if (selectedUser == null || isSelfSelected)
                _loadAllTripsTokenSource = loadTripsTokenSource;
            else if (selectedUserIsSharedUser || selectedUserIsArrangedUser)
                _loadOtherUsersTripsTokenSource = loadTripsTokenSource;

            // Task.Run only posts the work to the main thread, so this await finishes once the
            // post is made, not when the trips are loaded. The token stops the post only if it is
            // cancelled before the task starts, and it is also passed to GetUserTrips.
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    UpdateSelectedUsername(selectedUser);

                    if (selectedUser != null && (selectedUserIsSharedUser || selectedUserIsArrangedUser))
                        await GetUserTrips(selectedUser, token);
                    else
                        GetCurrentUserTrips();
                });
            }, token);
        }

        async Task GetUserTrips(UserSummary user, CancellationToken token)
        {
            // A second call made while a load runs returns at once; IsBusy is cleared after each
            // load that does run.
            if (_isLoading)
                return;

            _isLoading = true;

            await UpdateTripsAsync(user, token);

            IsBusy = false;

            _isLoading = false;
        }

        private void GetCurrentUserTrips()
        {
            try
            {
                IsBusy = true;

                // Keeps trips that started less than 31 days ago, including every future trip: a
                // start 40 days ago gives 40 and is dropped, while a start tomorrow gives about -1
                // and is kept.
                Trip[] currentTrips = Data.DataCache.Instance.Trips?.Trips?.Where(t => (DateTime.Now - t.StartDate).TotalDays < 31).ToArray() ?? Array.Empty<Trip>();
                RefreshAllTripsList(currentTrips);

                HasPreviousTrips = Data.DataCache.Instance.User?.HasPreviousTrips ?? false;
                NoTripsVisibility = TripsList.Count == 0;

                IsBusy = false;
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }

        }

        /// <summary>
        /// Rebuilds the picker groups from the cache in the order self, arranged travelers, then
        /// shared users, each sorted by first and then last name, and returns the selection
        /// afterwards.
        /// </summary>
        private UserSummary RefreshGroupedViewableUsers()
        {
            List<ObservableGrouping<string, UserSummary>> users = new List<ObservableGrouping<string, UserSummary>>();

            UserSummary user = GetCurrentUserSummary();
            if (user != null)
                users.Add(new ObservableGrouping<string, UserSummary>(
                    LocalizedStrings.Me,
                    new[] { user }));

            // Null when the cache has no arranged summaries; the "?.Length > 0" test treats that
            // the same as an empty array.
            ArrangedUserSummary[] arrangedUserSummaries = Data.DataCache.Instance.ArrangedUserSummaries?.UserSummary?
                .OrderBy(us => us.FirstName)
                .ThenBy(us => us.LastName)
                .ToArray();
            if (arrangedUserSummaries?.Length > 0)
                users.Add(new ObservableGrouping<string, UserSummary>(
                    LocalizedStrings.MyTravelers,
                    arrangedUserSummaries));

            SharedUserSummary[] sharedUserSummaries = Data.DataCache.Instance.SharedUserSummaries?.UserSummary?
                .OrderBy(us => us.FirstName)
                .ThenBy(us => us.LastName)
                .ToArray();
            if (sharedUserSummaries?.Length > 0)
                users.Add(new ObservableGrouping<string, UserSummary>(
                    LocalizedStrings.TripShareStatus_SharingTripsWithMe,
                    sharedUserSummaries));

            GroupedViewableUsers.Reset(users);

            // The current user is always viewable, so the picker is only useful with more than one group
            MultipleViewableUsers = GroupedViewableUsers.Count > 1;

            // True when no offered user has the selected UserId, that is, when the current
            // selection has dropped out of the groups.
            bool newUserIsValid = GroupedViewableUsers.SelectMany(g => g).ToArray().All(su => su.UserId != SelectedUser?.UserId);
            if (SelectedUser == null || newUserIsValid)
            {
                // The selection is reset to the user's own summary; _isLoading is held true during
                // the setter so detail navigation waits, and it is cleared right after.
                _isLoading = true;
                SelectedUser = user;
                _isLoading = false;
            }

            return SelectedUser;
        }

        void UpdateSelectedUsername(UserSummary userToLoad)
        {
            // The arrow marks the name as a picker trigger; for example, a traveler shows as
            // "FirstName LastName ▼" when several groups exist.
            string friendlyFormat = MultipleViewableUsers ? "{0} {1} ▼" : "{0} {1}";
            string newUsername = userToLoad != null ? string.Format(friendlyFormat, userToLoad.FirstName, userToLoad.LastName) : string.Format(friendlyFormat, LocalizedStrings.Unknown, string.Empty);
            // Analytics are sent only when the shown name changes, so reloading the same user
            // sends no duplicate event.
            if (Username != newUsername)
            {
                Username = newUsername;

                // Any summary that is not a SharedUserSummary, including the user's own, is
                // reported as "arranged_traveler".
                string accountType = userToLoad is SharedUserSummary ? "shared_user" : "arranged_traveler";
                AnalyticsTracker.Instance.TrackEvent("viewing_as", accountType);
            }
        }

        /// <summary>
        /// Builds a fresh summary from the cached User each time, or returns null when no user is
        /// cached.
        /// </summary>
        private static UserSummary GetCurrentUserSummary()
        {
            UserSummary user = null;

            User currentUser = Data.DataCache.Instance.User;
            if (currentUser != null)
            {
                user = new UserSummary
                {
                    FirstName = currentUser.FirstName,
                    LastName = currentUser.LastName,
                    UserId = currentUser.UserId,
                };
            }

            return user;
        }

        private void RefreshAllTripsList(IEnumerable<Trip> trips)
        {
            // Resets made while another reset is running are dropped, and a failed reset is
            // reported instead of thrown; the flag is cleared in both cases.
            if (_isUpdatingList)
                return;

            _isUpdatingList = true;

            try
            {
                TripsList.Reset(trips);
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }

            _isUpdatingList = false;
        }

        async Task UpdateTripsAsync(UserSummary userToLoad, CancellationToken token)
        {
            HasPreviousTrips = userToLoad.HasPreviousTrips;

            // Only show other user trips if selected a valid and different user
            if (string.IsNullOrEmpty(userToLoad.UserId) || userToLoad.UserId == Data.DataCache.Instance.User?.UserId)
            {
                OnDataRefresh();
                NoTripsVisibility = false;

                _isLoading = false;
                HeadsUpDisplay.Instance.Hide();

                return;
            }

            HeadsUpDisplay.Instance.ShowLoadingMessage();

            NoTripsVisibility = false;

            TripCollection tripCollection = Data.DataCache.Instance.TripSummaries?.FirstOrDefault(tc => tc.UserId == userToLoad.UserId);
            // Trip summaries are fetched from the server only when the cache has none, or has none
            // for this traveler; the lookup is then repeated on the new cache.
            if (!(Data.DataCache.Instance.TripSummaries?.Any() ?? false) || tripCollection == null)
            {
                await DataSyncManager.GetSummariesTripsAsync(token, DataSourceOptions.UpdateFromServer);

                tripCollection = Data.DataCache.Instance.TripSummaries?.FirstOrDefault(tc => tc.UserId == userToLoad.UserId);
            }

            // A missing or empty collection shows the no-trips state and clears the list, without
            // going through RefreshAllTripsList.
            if (tripCollection?.Trips == null || tripCollection.Trips.Length == 0)
            {
                _isLoading = false;

                NoTripsVisibility = true;
                TripsList.Clear();

                HeadsUpDisplay.Instance.Hide();

                return;
            }

            Trip[] currentTrips = tripCollection.Trips.ToArray();
            NoTripsVisibility = !tripCollection.Trips.Any();
            // Cleared before the list reset, so a detail tap waiting on the flags continues as
            // soon as the reset ends.
            _isLoading = false;

            RefreshAllTripsList(currentTrips);

            HeadsUpDisplay.Instance.Hide();
        }

        public void OnAppearing()
        {
            ChatVisibility = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();

            // Paired with the Unsubscribe in OnDisappearing, so messages reach this view model
            // only while its page is shown.
            MessagingCenter.Subscribe<string>(this, "OnDataRefresh", OnDataRefresh);


            // Update view with changes made in other views
            RefreshGroupedViewableUsers();

            // Update view every time it comes back to check that there are no old data, if there is, request data refresh
            if (Data.DataCache.Instance.Trips != null)
            {
                DateTime lastUpdate = Data.DataCache.Instance.Trips.LastUpdate;
                // The first listed trip's LastUpdate stands for the whole list; an empty list, or
                // a first item that is not a BaseTrip, gives null and forces a refresh.
                DateTime? lastTripUpdate = (TripsList.FirstOrDefault() as BaseTrip)?.LastUpdate;

                // A cache updated after the listed trips were loaded also triggers a refresh from
                // the cache.
                if (!lastTripUpdate.HasValue || lastTripUpdate.Value < lastUpdate)
                    OnDataRefresh();
            }
        }

        public void OnDisappearing()
        {
            // Cancelling stops pending refreshes and posts, and the fields are set to null so that
            // Dispose does not dispose the same sources again.
            MessagingCenter.Unsubscribe<string>(this, "OnDataRefresh");

            if (_loadAllTripsTokenSource != null)
            {
                _loadAllTripsTokenSource.Cancel();
                _loadAllTripsTokenSource.Dispose();
                _loadAllTripsTokenSource = null;
            }

            if (_loadOtherUsersTripsTokenSource != null)
            {
                _loadOtherUsersTripsTokenSource.Cancel();
                _loadOtherUsersTripsTokenSource.Dispose();
                _loadOtherUsersTripsTokenSource = null;
            }

            IsBusy = false;
        }

        public AllTripsPageViewModel(INavigation navigation)
        {
            _navigation = navigation;
            // Gives the field a value before any refresh or load replaces it.
            _loadAllTripsTokenSource = new CancellationTokenSource();

            RefreshDataCommand = new Command(ExecuteRefreshData);
            NavigateToDetailCommand = new Command(ExecuteNavigateToDetailPageAsync);
            NavigateToPreviousTripsCommand = new Command(ExecuteNavigateToPreviousTripsPageAsync);
            OpenViewableUsersPickerPageCommand = new Command(ExecuteOpenViewableUsersPickerPageAsync);
            UserSelectedCommand = new Command(ExecuteUserSelected);
        }

        #region IDisposable Support
        bool _disposedValue;

        void Dispose(bool disposing)
        {
            // Repeated calls dispose nothing more once the flag is set.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _loadAllTripsTokenSource?.Dispose();
                    _loadOtherUsersTripsTokenSource?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
