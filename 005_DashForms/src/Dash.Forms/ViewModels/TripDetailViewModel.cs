/*
 * View model for a trip detail screen that fills a segment list, a banner and a trip-level alert
 * from cached data, then fetches weather for some segments in the background. The constructor
 * starts LoadSegments on a thread-pool task. The refresh command cancels outstanding loads and
 * refreshes user or summary data and trip data from the network in parallel. It then swaps in the
 * refreshed copy of the trip from DataCache and reloads the segments. Whether the trip belongs to
 * the current user decides which cache collections and alert sources are read, and Dispose cancels
 * both token sources.
 */
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Views;
using Dash.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using Dash.Common.Localization.Resources;

namespace Dash.Forms.ViewModels
{
	public sealed class TripDetailViewModel : BaseViewModel, IDisposable
	{
		private readonly INavigation _navigation;

		private ITrip _trip;
		private CancellationTokenSource _loadTripsCts;

		private bool _isRefreshing;

		private bool _isPersonalTrip;
		private bool _bannerVisibility;
		private string _bannerImage;
		private string _bannerFirstTitle;
		private string _bannerSecondTitle;
		private string _bannerDescription;
		private string _userName;

		private bool _tripAlertVisibility;
		private string _alertIcon;
		private string _alertSummary;
		private string _alertText;

		private bool _disposedValue;

		public bool IsRefreshing {
			get => _isRefreshing;
			set => SetProperty(ref _isRefreshing, value);
		}

		public ObservableRangeCollection<ISegment> SegmentList { get; } = new ObservableRangeCollection<ISegment>();

		public TripDetailViewModel(INavigation navigation, ITrip trip)
		{
			_navigation = navigation;
			// Only a Trip instance is kept; any other ITrip leaves _trip null, and LoadSegments
			// then only toggles the banner and refresh flags.
			_trip = trip as Trip;

			IsPersonalTrip = _trip?.IsPersonal == true;

			LoadSegmentCts = new CancellationTokenSource();

			RefreshCommand = new Command(ExecuteRefreshCommand);

			// Runs the first load off the calling thread; LoadSegments marshals its SegmentList
			// reset and final flag changes to the main thread itself.
			_ = Task.Run(() =>
			{
				LoadSegments(LoadSegmentCts.Token);

			}, LoadSegmentCts.Token);
		}

		public ICommand RefreshCommand { get; }

		/// <summary>
		/// CancelLoads disposes both token sources, so the new _loadTripsCts must be created before
		/// the two fetches that read it. The cache is read only after both tasks finish.
		/// </summary>
		private async void ExecuteRefreshCommand(object parameter)
		{
			IsRefreshing = true;

			CancelLoads();

			_loadTripsCts = new CancellationTokenSource();

			var userSummaryTask = UpdateTripsAlertsAsync(DataSourceOptions.NetworkFirst);
			// Own trips are refreshed through the user's trip list, and another user's trips
			// through the trip summaries.
			var userTask = DoesTripBelongToCurrentUser
				? DataSyncManager.GetTripsUpdatedAsync(_loadTripsCts.Token, DataSourceOptions.NetworkFirst)
				: DataSyncManager.GetSummariesTripsAsync(_loadTripsCts.Token, DataSourceOptions.NetworkFirst);

			await Task.WhenAll(userTask, userSummaryTask);

			UpdateTripDetailsAsync();
		}

		/// <summary>
		/// Runs synchronously. It finds the cached trip with the same TripId in the owner's
		/// collection and reloads segments from it. If none is found, the current trip stays and
		/// only the refresh flag is cleared.
		/// </summary>
		private void UpdateTripDetailsAsync()
		{
			if (_trip == null)
			{
				return;
			}

			var tripCollection = DoesTripBelongToCurrentUser
				? DataCache.Instance.Trips
				: DataCache.Instance.TripSummaries?.FirstOrDefault(ts => string.Equals(ts.UserId, _trip.Parent.UserId));

			var updatedTrip = tripCollection?.Trips?.FirstOrDefault(t => t != null && string.Equals(t.TripId, _trip.TripId));
			if (updatedTrip != null)
			{
				_trip = updatedTrip;
				// A fresh source ties the weather updates started by this reload to their own
				// token.
				LoadSegmentCts = new CancellationTokenSource();
				LoadSegments(LoadSegmentCts.Token);
			}

			Device.BeginInvokeOnMainThread(() =>
			{
				IsRefreshing = false;
			});
		}

		/// <summary>
		/// For someone else's trip, arranged summaries are refreshed when the owner already appears
		/// among the cached arranged summaries; otherwise shared summaries are refreshed.
		/// </summary>
		private async Task UpdateTripsAlertsAsync(DataSourceOptions options)
		{
			if (DoesTripBelongToCurrentUser)
			{
				await DataSyncManager.GetUserAsync(_loadTripsCts.Token, options);
			}
			else
			{
				if (DataCache.Instance.ArrangedUserSummaries?.UserSummary?.Any(us => us.UserId == _trip.Parent.UserId) == true)
				{
					await DataSyncManager.GetArrangedUserSummariesAsync(_loadTripsCts.Token, options);
				}
				else
				{
					await DataSyncManager.GetSharedUserSummariesAsync(_loadTripsCts.Token, options);
				}
			}
		}

		/// <summary>
		/// A parent with a null or empty UserId counts as the current user's trip. For example,
		/// owner "u2" with current user "u1" gives false.
		/// </summary>
		private bool DoesTripBelongToCurrentUser => !string.IsNullOrEmpty(_trip.Parent?.UserId) ? string.Equals(_trip.Parent.UserId, DataCache.Instance.User?.UserId) : true;

		public CancellationTokenSource LoadSegmentCts { get; private set; }

		public bool IsPersonalTrip {
			get => _isPersonalTrip;
			private set => SetProperty(ref _isPersonalTrip, value);
		}

		public bool BannerVisibility {
			get => _bannerVisibility;
			private set => SetProperty(ref _bannerVisibility, value);
		}

		public string BannerImage {
			get => _bannerImage;
			private set => SetProperty(ref _bannerImage, value);
		}

		public string BannerFirstTitle {
			get => _bannerFirstTitle;
			private set => SetProperty(ref _bannerFirstTitle, value);
		}

		public string BannerSecondTitle {
			get => _bannerSecondTitle;
			private set => SetProperty(ref _bannerSecondTitle, value);
		}
		public string BannerDescription {
			get => _bannerDescription;
			private set => SetProperty(ref _bannerDescription, value);
		}

		public string HeroIcon => _trip?.HeroIcon ?? "";

		public string Username {
			get => _userName;
			private set => SetProperty(ref _userName, value);
		}

		public bool TripAlertVisibility {
			get => _tripAlertVisibility;
			private set => SetProperty(ref _tripAlertVisibility, value);
		}

		public string AlertIcon {
			get => _alertIcon;
			private set => SetProperty(ref _alertIcon, value);
		}

		public string AlertSummary {
			get => _alertSummary;
			private set => SetProperty(ref _alertSummary, value);
		}

		public string AlertText {
			get => _alertText;
			private set => SetProperty(ref _alertText, value);
		}

		/// <summary>
		/// Static, so it is shared by every instance. This class only ever sets it to true, and
		/// while it is true NavigateToDetailPageAsync returns without navigating.
		/// </summary>
		public static bool NavigatedToSegmentDetailPage { get; set; }

		/// <summary>
		/// Each segment gets its parent, sibling count and matching alert before the list is
		/// published. Weather tasks are started in the same loop, and their results are shown later
		/// by UpdateInformationAsync.
		/// </summary>
		private void LoadSegments(CancellationToken token)
		{
			BannerVisibility = false;
			IsRefreshing = true;

			if (_trip != null)
			{
				var alerts = DoesTripBelongToCurrentUser
					? DataCache.Instance.GetAlerts(_trip.TripId)?.ToArray()
					: GetUserSummaryForTrip()?.Alerts?.Cast<BaseAlert>().ToArray();

				GetTripAlert(alerts);

				var segments = new List<ISegment>();
				var loadImagesTasks = new List<Task>();
				if (_trip.Segments != null)
				{
					foreach (var s in _trip.Segments)
					{
						loadImagesTasks.Add(GetInformationAsync(s, token));
						s.Parent = _trip;
						s.BrothersCount = _trip.Segments.Length;

						GetAlert(s, alerts);

						segments.Add(s);
					}
				}

				if (SegmentList != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						SegmentList.Reset(segments);
					});
				}

				BannerImage = _trip.BannerUrl;
				BannerFirstTitle = _trip.Start?.CityCode ?? string.Empty;
				BannerSecondTitle = _trip.End?.CityCode ?? string.Empty;
				BannerDescription = _trip.Description;

				// For another user's trip, the owner's first name from the summaries is used, or
				// Unknown if absent. For the current user, an empty first name falls back to the
				// plain Hi string.
				Username = !DoesTripBelongToCurrentUser
					? string.Format(LocalizedStrings.ViewingUsersTripFormat, GetUserSummaryForTrip()?.FirstName ?? LocalizedStrings.Unknown)
					: (DataCache.Instance.User?.FirstName is var currentUser && !string.IsNullOrEmpty(currentUser)
						? string.Format(LocalizedStrings.HiTravelerFormat, currentUser)
						: LocalizedStrings.Hi);

				// Deliberately not awaited, so the banner and list appear before weather data
				// arrives.
				_ = UpdateInformationAsync(loadImagesTasks, token);
			}

			Device.BeginInvokeOnMainThread(() =>
			{
				BannerVisibility = true;
				IsRefreshing = false;
			});
		}

		/// <summary>
		/// After all weather tasks finish, SegmentList is reset with its own items so bound views
		/// re-read the segments' WeatherData. A cancelled token skips this, and any failure is
		/// reported rather than thrown.
		/// </summary>
		private async Task UpdateInformationAsync(IEnumerable<Task> tasks, CancellationToken cancellationToken)
		{
			try
			{
				await Task.WhenAll(tasks);

				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				Device.BeginInvokeOnMainThread(() => SegmentList.Reset(SegmentList.ToArray()));
			}
			catch (Exception e)
			{
				ExceptionHandler.Instance.SendInBackground(e);
			}
		}

		/// <summary>
		/// Picks the trip-wide alert, one with no Segment, with the lowest SeverityOrder and breaks
		/// ties by the lowest SqlId. For example, severity 1 with SqlId 9 wins over severity 2 with
		/// SqlId 3. With no match, all alert fields are cleared.
		/// </summary>
		private void GetTripAlert(BaseAlert[] alerts)
		{
			var tripAlert = alerts?.OrderBy(a => a.SeverityOrder).ThenBy(a => a.SqlId).FirstOrDefault(x => x.TripId == _trip.TripId && !x.Segment.HasValue);
			if (tripAlert != null)
			{
				TripAlertVisibility = true;
				AlertIcon = tripAlert.Icon;
				AlertSummary = tripAlert.Summary;
				AlertText = tripAlert.Value;

				return;
			}

			TripAlertVisibility = false;
			AlertIcon = string.Empty;
			AlertSummary = string.Empty;
			AlertText = string.Empty;
		}

		/// <summary>
		/// Weather is fetched only for the segment at Position 1, for a trip with one segment, or
		/// for any flight.
		/// </summary>
		private async static Task GetInformationAsync(ISegment segment, CancellationToken token)
		{
			if (segment != null)
			{
				bool shouldGetWeather = segment.Position == 1 || segment.BrothersCount == 1 || segment.SegmentType == "flight";
				if (shouldGetWeather)
				{
					await GetWeatherAsync(segment, token);
				}
			}
		}

		private void GetAlert(ISegment segment, BaseAlert[] alerts)
		{
			// Matches on the segment's Position and this trip's id. With no match, the segment's
			// existing Alert is left unchanged.
			var alert = alerts?.FirstOrDefault(x => x.Segment == segment.Position && x.TripId == _trip.TripId);
			if (alert != null)
			{
				segment.Alert = alert;
			}
		}

		/// <summary>
		/// On failure the error is reported and the segment's WeatherData keeps its previous value.
		/// </summary>
		private async static Task GetWeatherAsync(ISegment segment, CancellationToken token)
		{
			try
			{
				var isTrain = segment.SegmentType == "rail";
				segment.WeatherData = await DataLayer.Instance.GetWeatherAsync(segment.End, isTrain, token);
			}
			catch (Exception e)
			{
				ExceptionHandler.Instance.SendInBackground(e);
			}
		}

		/// <summary>
		/// Each known SegmentType maps to a detail page, and "limo" reuses the car rental page with
		/// a different title. An unknown type returns before the static flag is set.
		/// </summary>
		public async void NavigateToDetailPageAsync(object item)
		{
			if (NavigatedToSegmentDetailPage == true || !(item is ISegment segment))
			{
				return;
			}

			Page page = null;
			switch (segment.SegmentType)
			{
				case "rail":
					page = new TrainDetailPage(LocalizedStrings.TrainDetails, Navigator.TabIndex.AllTrips, segment);
					break;
				case "hotel":
					page = new HotelDetailPage(LocalizedStrings.HotelDetails, Navigator.TabIndex.AllTrips, segment);
					break;
				case "flight":
					page = new FlightDetailsPage(LocalizedStrings.FlightDetails, Navigator.TabIndex.AllTrips, segment);
					break;
				case "car_rental":
					page = new CarRentalDetailPage(LocalizedStrings.CarRentalDetails, Navigator.TabIndex.AllTrips, segment);
					break;
				case "limo":
					page = new CarRentalDetailPage(LocalizedStrings.LimoDetails, Navigator.TabIndex.AllTrips, segment);
					break;
			}
			if (page == null)
			{
				return;
			}

			NavigatedToSegmentDetailPage = true;
			await Navigator.PushPageAsync(_navigation, page);
		}

		/// <summary>
		/// Each source is cancelled, disposed and set to null, so a second call skips it.
		/// Exceptions are reported instead of thrown.
		/// </summary>
		private void CancelLoads()
		{
			try
			{
				if (LoadSegmentCts != null)
				{
					LoadSegmentCts.Cancel();
					LoadSegmentCts.Dispose();
					LoadSegmentCts = null;
				}

				if (_loadTripsCts != null)
				{
					_loadTripsCts.Cancel();
					_loadTripsCts.Dispose();
					_loadTripsCts = null;
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.Instance.SendInBackground(e);
			}
		}

		/// <summary>
		/// Shared summaries come first in the union, so a user present in both lists is matched
		/// from the shared ones. Returns null when no summary has the owner's UserId.
		/// </summary>
		private UserSummary GetUserSummaryForTrip()
		{
			var sharedUsers = DataCache.Instance.SharedUserSummaries?.UserSummary?.ToArray() ?? new UserSummary[] { };
			var requestUsers = DataCache.Instance.ArrangedUserSummaries?.UserSummary?.ToArray() ?? new UserSummary[] { };
			var allUsers = sharedUsers.Union(requestUsers).ToArray();
			var user = allUsers.FirstOrDefault(x => x.UserId == _trip.Parent.UserId);

			return user;
		}

		#region IDisposeable methods

		/// <summary>
		/// Only the first call cancels loads; later calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					CancelLoads();
				}

				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion

		/// <summary>
		/// Re-reads the trip from the cache without any network call, only when the cached trips
		/// are newer. A missing cache or trip list makes the comparison false.
		/// </summary>
		public void OnAppearing()
		{
			if (_trip is BaseTrip localTrip && DataCache.Instance?.Trips?.LastUpdate > localTrip.LastUpdate)
			{
				UpdateTripDetailsAsync();
			}
		}
	}
}
