/*
 * Runs a form for adding one membership number. The user picks a vendor type, then a vendor from a
 * list filtered by that type, and enters a number. The constructor starts loading cached vendors
 * and the stored memberships without awaiting them. Changing the type rebuilds the vendor list on
 * the main thread. The command returned by CreateSubmitCommand validates the form before running
 * the command it wraps. The save command appends an entry to the loaded memberships and sends the
 * whole set to the data layer. On success it pops the page; on a failed response it restores the
 * lists it copied beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Util;
using Dash.Util.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
	public class MembershipNumberAddPageViewModel : BaseViewModel
	{
		#region Fields

		private readonly INavigation _navigation;
		/// <summary>
		/// May be null; the save path refreshes it only when present.
		/// </summary>
		private readonly MembershipNumbersViewModel _membershipNumbersViewModel;

		private Vendors _vendors;
		private Memberships _membershipNumbers;

		/// <summary>
		/// Assigned synchronously during construction, because FetchDataAsync creates it before its
		/// first await, so SetVendorsFromVendorType can always read its token.
		/// </summary>
		private CancellationTokenSource _loadMembershipsCancellationTokenSource;

		#endregion

		#region Bindable Properties

		public ObservableRangeCollection<IVendor> Vendors { get; }

		private IVendor _selectedVendor;
		public IVendor SelectedVendor
		{
			get { return _selectedVendor; }
			set { SetProperty(ref _selectedVendor, value); }
		}

		private string _membershipNumber;
		public string MembershipNumber
		{
			get { return _membershipNumber; }
			set { SetProperty(ref _membershipNumber, value); }
		}

		/// <summary>
		/// 0, 1 and 2 match the order of VendorTypes and the switch cases in
		/// SetVendorsFromVendorType.
		/// </summary>
		private int _selectedVendorTypeIndex;
		public int SelectedVendorTypeIndex
		{
			get
			{
				return _selectedVendorTypeIndex;
			}

			set
			{
				try
				{
					// The vendor refresh below is not awaited, so Vendors may change after this
					// setter returns.
					SetProperty(ref _selectedVendorTypeIndex, value);

					// Update the vendor dropdown options.
					SetVendorsFromVendorType().ConfigureAwait(false);

					// Clear the vendor selection.
					if (SelectedVendor != null)
					{
						SelectedVendor = null;
					}
				}
				catch (Exception)
				{
					// This event handler has a slightly odd equality check that can throw an exception.
				}
			}
		}

		public ObservableRangeCollection<string> VendorTypes { get; }

		#endregion

		#region Constructor

		public MembershipNumberAddPageViewModel(INavigation navigation, MembershipNumbersViewModel membershipNumbersViewModel)
		{
			Vendors = new ObservableRangeCollection<IVendor>();

			// The order here fixes the index meaning used by SetVendorsFromVendorType and the
			// string checks in ExecuteSaveMembershipNumber.
			VendorTypes = new ObservableRangeCollection<string>()
			{
				LocalizedStrings.Airline,
				LocalizedStrings.Hotel,
				LocalizedStrings.RentalCar
			};

			_navigation = navigation;
			_membershipNumbersViewModel = membershipNumbersViewModel;

			SaveMembershipNumberCommand = new Command(ExecuteSaveMembershipNumber);

			// Not awaited; FetchDataAsync catches its own exceptions. Memberships are
			// force-resynced, while vendors are always read from the cache.
			FetchDataAsync(DataSourceOptions.ForceResync);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Shows all validation messages in one alert and skips the save, or runs the wrapped
		/// command with a null parameter when the form is valid. A null wrapped command is simply
		/// not run.
		/// </summary>
		internal ICommand CreateSubmitCommand(Command auditedSaveCommand)
		{
			return new Command(
				async () =>
			{
				(bool isValid, string message) = ValidateForm();
				if (!isValid)
				{
					await AlertAdapter.DisplayAlertAsync(message, LocalizedStrings.Dismiss);
				}
				else
				{
					auditedSaveCommand?.Execute(null);
				}
			});
		}

		#endregion

		#region Commands

		public ICommand SaveMembershipNumberCommand { get; }
		private async void ExecuteSaveMembershipNumber()
		{
			try
			{
				// An index outside 0–2 gives null, which matches none of the branches below.
				string segmentType = VendorTypes.ElementAtOrDefault(SelectedVendorTypeIndex);
				if (_membershipNumbers == null)
					_membershipNumbers = new Memberships();
				if (_membershipNumbers.AirlineMemberships == null)
					_membershipNumbers.AirlineMemberships = new List<AirlineMembership>();
				if (_membershipNumbers.HotelMemberships == null)
					_membershipNumbers.HotelMemberships = new List<HotelMembership>();
				if (_membershipNumbers.CarMemberships == null)
					_membershipNumbers.CarMemberships = new List<CarMembership>();

				// Backup in case of cancel or a failure
				List<AirlineMembership> airlineMemberships = _membershipNumbers?.AirlineMemberships?.ToList();
				List<HotelMembership> hotelMemberships = _membershipNumbers?.HotelMemberships?.ToList();
				// The copies are taken after null lists were replaced with empty ones, so a
				// restore never puts null back.
				List<CarMembership> carMemberships = _membershipNumbers?.CarMemberships?.ToList();

				if (segmentType == LocalizedStrings.Airline)
				{
					// A null vendor throws while the entry is built, before Add, and ends in the
					// catch's generic alert.
					_membershipNumbers.AirlineMemberships.Add(new AirlineMembership { Vendor = _selectedVendor.Code, MemberNumber = MembershipNumber });
				}
				else if (segmentType == LocalizedStrings.Hotel)
				{
					_membershipNumbers.HotelMemberships.Add(new HotelMembership { Vendor = _selectedVendor.Code, MemberNumber = MembershipNumber });
				}
				else if (segmentType == LocalizedStrings.RentalCar)
				{
					_membershipNumbers.CarMemberships.Add(new CarMembership { Vendor = _selectedVendor.Code, MemberNumber = MembershipNumber });
				}

				// Sends the complete Memberships object, including every existing entry, not just
				// the new one.
				var updateVendorResponse = await DataLayer.Instance.UpdateMembershipsAsync(_membershipNumbers);

				if (updateVendorResponse.Successful)
				{
					await _navigation.PopAsync();

					// Preload the listing page so it loads faster when they pop back.
					if (_membershipNumbersViewModel != null)
					{
						// CacheOnly reuses the data just saved instead of fetching it again.
						await _membershipNumbersViewModel.RefreshDataAsync(DataSourceOptions.CacheOnly);
					}

					AnalyticsTracker.Instance.TrackEvent("membership_number_created", null, new Dictionary<string, object>
					{
						{"vendor_code", _selectedVendor.Code },
						{"segment_type", Localizer.Instance.Translate(segmentType, Localizer.DefaultCulture, Localizer.Instance.CachedCulture) }
					});
				}
				else
				{
					await AlertAdapter.DisplayAlertAsync(!string.IsNullOrEmpty(updateVendorResponse.Message)
						? updateVendorResponse.Message
						: LocalizedStrings.AnUnknownErrorOccurred, nameof(ExecuteSaveMembershipNumber));

					if (_membershipNumbers != null)
					{
						// Puts back the lists from before the append, dropping the entry that
						// failed to save.
						_membershipNumbers.AirlineMemberships = airlineMemberships;
						_membershipNumbers.HotelMemberships = hotelMemberships;
						_membershipNumbers.CarMemberships = carMemberships;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.Instance.SendInBackground(ex);
				await AlertAdapter.DisplayAlertAsync(LocalizedStrings.AnUnknownErrorOccurred, nameof(ExecuteSaveMembershipNumber));
			}
		}
		#endregion

		#region Private Methods

		#region Form Validation

		/// <summary>
		/// Collects every missing-field message, one per line, so both problems can be reported at
		/// once. The message is empty when the form is valid.
		/// </summary>
		private (bool, string) ValidateForm()
		{
			var isValid = true;
			var builder = new StringBuilder();

			if (SelectedVendor == null)
			{
				builder.AppendLine(string.Format(LocalizedStrings.FieldIsRequiredFormat, LocalizedStrings.Vendor));
				isValid = false;
			}

			// A number made only of whitespace passes this check.
			if (string.IsNullOrEmpty(MembershipNumber))
			{
				builder.AppendLine(string.Format(LocalizedStrings.FieldIsRequiredFormat, LocalizedStrings.MembershipNumber));
				isValid = false;
			}

			return (isValid, builder.ToString());
		}

		#endregion

		private async Task FetchDataAsync(DataSourceOptions options)
		{
			_loadMembershipsCancellationTokenSource = new CancellationTokenSource();

			try
			{
				// Vendors always come from the cache, whatever options is. Only the memberships
				// fetch uses the caller's option.
				await DataSyncManager.GetVendorsAsync(_loadMembershipsCancellationTokenSource.Token, DataSourceOptions.ForceCacheOnly).ConfigureAwait(false);
				_vendors = DataCache.Instance.Vendors;

				await DataSyncManager.GetMembershipsAsync(_loadMembershipsCancellationTokenSource.Token, options).ConfigureAwait(false);
				// Falls back to an empty set so the save path always has an object to append to.
				_membershipNumbers = DataCache.Instance.Memberships ?? new Memberships();

				// Fills the list for the current type, index 0 by default, once the vendors are
				// known.
				await SetVendorsFromVendorType();
			}
			catch (Exception ex)
			{
				ExceptionHandler.Instance.SendInBackground(ex);
			}
		}

		#region Binding Methods

		private async Task SetVendorsFromVendorType()
		{
			try
			{
				// Covers a type change that arrives before FetchDataAsync has cached the vendors.
				if (_vendors == null)
				{
					await DataSyncManager.GetVendorsAsync(_loadMembershipsCancellationTokenSource.Token, DataSourceOptions.ForceCacheOnly).ConfigureAwait(false);
					_vendors = DataCache.Instance.Vendors;
				}

				if (_vendors != null)
				{
					IVendor[] vendorCollection;

					switch (SelectedVendorTypeIndex)
					{
						// Air
						case 0:
							vendorCollection = _vendors.AirVendors.ToArray();
							break;
						// Hotel
						case 1:
							vendorCollection = _vendors.HotelVendors.ToArray();
							break;
						// Car
						case 2:
							vendorCollection = _vendors.CarVendors.ToArray();
							break;
						default:
							// Caught below, which leaves Vendors unchanged.
							throw new InvalidOperationException("Unable to determine selected vendor type.");
					}

					// An empty result leaves the previously shown vendors in place.
					if (vendorCollection.Any())
					{
						// The work above may continue on a pool thread after
						// ConfigureAwait(false), so the bound collection is reset on the main
						// thread.
						Device.BeginInvokeOnMainThread(() =>
						{
							Vendors.Reset(vendorCollection);
						});
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.Instance.SendInBackground(e);
			}
		}

		#endregion

		#endregion
	}
}
