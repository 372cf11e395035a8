/*
 * Loads the user's airline, hotel and rental-car membership numbers and the vendor list through
 * DataSyncManager, reads the results from DataCache, and rebuilds a grouped observable collection
 * for display. RefreshDataAsync fetches memberships first, fetches vendors only if that succeeded,
 * then regroups. OnAppearingAsync starts a local-and-live refresh and, on the first appearance
 * only, follows it with a live refresh. Deleting edits the cached membership lists, sends the
 * whole set to DataLayer, and puts the old lists back if the update is rejected. The cancellation
 * sources from the latest fetches are cancelled when the page disappears or the view model is
 * disposed.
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
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Util;
using Dash.Util.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public sealed class MembershipNumbersViewModel : BaseViewModel, IDisposable
    {
        private readonly INavigation _navigation;

        /// <summary>
        /// Taken from DataCache.Instance.Memberships after each successful fetch and null before
        /// the first one; deletion edits the lists of this object directly.
        /// </summary>
        private Memberships _memberships;
        /// <summary>
        /// Replaced on every fetch, so Dispose can only cancel the most recently created source.
        /// </summary>
        private CancellationTokenSource _loadMembershipsCts;
        private CancellationTokenSource _loadVendorsCts;

        private Vendors _vendors;

        public Vendors Vendors
        {
            get => _vendors;
            set => SetProperty(ref _vendors, value);
        }

        /// <summary>
        /// Cleared by the first OnAppearingAsync call, so the extra live refresh happens once per
        /// instance.
        /// </summary>
        bool _isInitialAppearance = true;
        /// <summary>
        /// Makes Dispose(bool) do its cancellation work only once; later calls do nothing.
        /// </summary>
        bool _disposedValue;

        #region Properties

        /// <summary>
        /// One group per vendor type, always replaced as a whole through Reset on the main thread.
        /// </summary>
        public ObservableRangeCollection<ObservableGrouping<string, IMembershipNumber>> GroupedMembershipNumbers { get; } 
            = new ObservableRangeCollection<ObservableGrouping<string, IMembershipNumber>>();

        #endregion
        #region Constructors

        public MembershipNumbersViewModel(INavigation navigation)
        {
            _navigation = navigation;
            AddMembershipNumberCommand = new Command(ExecuteAddMembershipNumber);
            RefreshDataCommand = new Command(ExecuteRefreshData, CanExecuteRefreshData);
        }

        #endregion
        #region Commands

        public ICommand RefreshDataCommand { get; }

        /// <summary>
        /// Refreshes with LivePreferLocal and shows a toast only when the refresh reports failure;
        /// being async void, no result or exception reaches the command's caller.
        /// </summary>
        async void ExecuteRefreshData()
        {
            var fetched = await RefreshDataAsync(DataSourceOptions.LivePreferLocal);

            if (!fetched)
            {
                AlertAdapter.DisplayToast(LocalizedStrings.AnUnknownErrorOccurred);
            }
        }

        /// <summary>
        /// The command's CanExecute reads IsBusy, which RefreshDataAsync sets while data loads.
        /// </summary>
        bool CanExecuteRefreshData() => !IsBusy;

        public ICommand AddMembershipNumberCommand { get; }

        async void ExecuteAddMembershipNumber()
        {
            await Navigator.PushPageAsync(_navigation,new MembershipNumberAddPage(this, LocalizedStrings.MembershipNumber, Navigator.TabIndex.More));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when GetMembershipsAsync finishes without throwing; any exception,
        /// including cancellation, gives false and leaves _memberships as it was. The data is read
        /// from DataCache rather than from the call's return value.
        /// </summary>
        internal async Task<bool> FetchMembershipDataAsync(DataSourceOptions dataRequestType)
        {
            bool fetched =false;
            try
            {
                _loadMembershipsCts = new CancellationTokenSource();
                await DataSyncManager.GetMembershipsAsync(_loadMembershipsCts.Token, dataRequestType);
                _memberships = DataCache.Instance.Memberships;
                fetched=true;
            }
            catch (Exception)
            {
                fetched = false;
            }
            return fetched;
        }

        /// <summary>
        /// Same pattern for vendors; assigning through the Vendors property raises change
        /// notification via SetProperty. RefreshDataAsync ignores this method's result.
        /// </summary>
        internal async Task<bool> FetchVendorDataAsync(DataSourceOptions dataRequestType)
        {
            bool fetched = false;
            try
            {
                _loadVendorsCts = new CancellationTokenSource();
                await DataSyncManager.GetVendorsAsync(_loadVendorsCts.Token, dataRequestType);
                Vendors = DataCache.Instance.Vendors;
                fetched = true;
            }
            catch (Exception)
            {
                fetched = false;
            }
            return fetched;
        }

        /// <summary>
        /// Removes the item from the list matching its runtime type (any other type removes nothing
        /// but still sends the update), then pushes all memberships. On success it regroups and
        /// logs an analytics event; on failure it alerts and restores the lists. Exceptions,
        /// including a null _memberships before any fetch, are reported in the background instead
        /// of thrown.
        /// </summary>
        internal async Task DeleteMembershipNumberAsync(IMembershipNumber membershipNumber, CancellationToken cancellationToken = default)
        {
            try
            {
                // Save previous state in case an error occurrs thus rendering a partial change
                var oldAirlineMemberships = _memberships.AirlineMemberships.ToList();
                // ToList builds new lists, so these snapshots keep the items even after Remove
                // changes the originals.
                var oldHotelMemberships = _memberships.HotelMemberships.ToList();
                var oldCarMemberships = _memberships.CarMemberships.ToList();
                
                switch (membershipNumber)
                {
                    case AirlineMembership airlineMembership:
                        _memberships.AirlineMemberships.Remove(airlineMembership);
                        break;
                    case HotelMembership hotelMembership:
                        _memberships.HotelMemberships.Remove(hotelMembership);
                        break;
                    case CarMembership carMembership:
                        _memberships.CarMemberships.Remove(carMembership);
                        break;
                }
               
                var dataResponse = await DataLayer.Instance.UpdateMembershipsAsync(_memberships, cancellationToken);
                
                if (!dataResponse.Successful)
                {
                    await AlertAdapter.DisplayAlertAsync(dataResponse.Message ?? LocalizedStrings.AnUnknownErrorOccurred);
                    // The snapshot lists replace the edited list instances, undoing the local
                    // removal after the server refused it.
                    _memberships.AirlineMemberships = oldAirlineMemberships;
                    _memberships.HotelMemberships = oldHotelMemberships;
                    _memberships.CarMemberships = oldCarMemberships;
                    return;
                }

                // The displayed groups change only after the server accepted the update.
                UpdateMembershipNumbersCollection();

                AnalyticsTracker
                    .Instance
                    .TrackEvent("membership_number_deleted", details: new Dictionary<string, object>
                    {
                        { "vendor_code", membershipNumber.Vendor },
                        { "segment_type", Localizer.Instance.Translate(membershipNumber.VendorType, Localizer.DefaultCulture, Localizer.Instance.CachedCulture) },
                    });
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        /// <summary>
        /// Orders airline, hotel and car items, each sorted by Vendor, groups them by VendorType in
        /// first-seen order, then inserts a placeholder group for each missing heading. Example
        /// with only hotel items: [Hotel] becomes [Airline, Hotel] after inserting at index 0, then
        /// [Airline, Hotel, RentalCar] after inserting at index 2. Returns false only when building
        /// the groups throws.
        /// </summary>
        bool UpdateMembershipNumbersCollection()
        {
            
            bool success=true;
            try
            {
                IsBusy = true;
                string[] groupHeadingsOrder =
                {
                    LocalizedStrings.Airline,
                    LocalizedStrings.Hotel,
                    LocalizedStrings.RentalCar,
                };
                var membershipNumbers = new List<IMembershipNumber>();
                if (_memberships != null)
                {
                    membershipNumbers.AddRange(_memberships.AirlineMemberships.OrderBy(am => am.Vendor));
                    membershipNumbers.AddRange(_memberships.HotelMemberships.OrderBy(hm => hm.Vendor));
                    membershipNumbers.AddRange(_memberships.CarMemberships.OrderBy(cm => cm.Vendor));
                }

                var grouped = membershipNumbers.GroupBy(mn => mn.VendorType).Select(vendorTypeGroup => new ObservableGrouping<string, IMembershipNumber>(vendorTypeGroup.Key, vendorTypeGroup)).ToList();

                //For empty groups, to make sure the headings still show.
                foreach (string groupName in groupHeadingsOrder)
                {
                    // Group keys come from VendorType, so a group counts as present only when its
                    // key equals the localized heading text exactly.
                    if (grouped.All(g => g.Key != groupName))
                    {
                        // A blank AirlineMembership is used under every missing heading so that
                        // group is not empty and its header still renders.
                        IMembershipNumber[] placeholder = { new AirlineMembership() };
                        // The heading's position in the fixed order becomes the insert position,
                        // which holds because earlier headings are already present or were
                        // inserted in earlier iterations.
                        int insertIndex = Array.IndexOf(groupHeadingsOrder, groupName);
                        ObservableGrouping<string, IMembershipNumber> newGroup = new ObservableGrouping<string, IMembershipNumber>(groupName, placeholder);
                        if (insertIndex > -1)
                        {
                            grouped.Insert(insertIndex, newGroup);
                        }
                        else
                        {
                            grouped.Add(newGroup);
                        }
                    }
                }

                // Cleared before the reset below, which is only queued and may run after this
                // method returns.
                IsBusy = false;

                // The bound collection is changed on the main thread; a true return means the
                // groups were built, not that they are shown yet.
                Device.BeginInvokeOnMainThread(() =>
                {
                    GroupedMembershipNumbers.Reset(grouped);
                });
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
                IsBusy = false;
                success=false;
            }

            return success;
        }

        /// <summary>
        /// Starts a LocalAndLiveAsync refresh at once; on the first call it waits for it and then
        /// runs a LiveAsync refresh whose result is discarded. It returns the first refresh's
        /// result, and awaiting the finished task again gives the same value.
        /// </summary>
        public async Task<bool> OnAppearingAsync()
        {
            bool fetched;

            Task<bool> tInitialFetch = RefreshDataAsync(DataSourceOptions.LocalAndLiveAsync);

            if (_isInitialAppearance)
            {
                // Set the initial run state
                _isInitialAppearance = false;

                // Await the primary lookup
                await tInitialFetch;

                await RefreshDataAsync(DataSourceOptions.LiveAsync);
            }
            fetched = await tInitialFetch;
            return fetched;
        }

        /// <summary>
        /// Make all calls to get all data for user memberships here. This refreshes the screens data
        /// </summary>
        public async Task<bool> RefreshDataAsync(DataSourceOptions dataRequestType=DataSourceOptions.LiveAsync)
        {
            // Cleared by UpdateMembershipNumbersCollection when memberships load, or by the else
            // branch when they don't.
            IsBusy = true;
            bool fetched=true;
            // With fetched starting true, this gives just the membership fetch result.
            fetched &= await FetchMembershipDataAsync(dataRequestType);
            if (fetched)
            {
                // A vendor fetch failure doesn't change the returned result; grouping needs only
                // memberships.
                await FetchVendorDataAsync(dataRequestType);
                fetched = UpdateMembershipNumbersCollection();
            }
            else
            {
                IsBusy = false;
            }
            return fetched;
        }

        /// <summary>
        /// Cancels and disposes both current sources, then nulls them so the null checks skip them
        /// on any later call; _disposedValue is set even when disposing is false.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_loadMembershipsCts != null)
                    {
                        _loadMembershipsCts.Cancel();
                        _loadMembershipsCts.Dispose();
                        _loadMembershipsCts = null;
                    }

                    if (_loadVendorsCts != null)
                    {
                        _loadVendorsCts.Cancel();
                        _loadVendorsCts.Dispose();
                        _loadVendorsCts = null;
                    }
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Leaving the page runs the full dispose, cancelling pending fetches; after this, Dispose
        /// calls do nothing.
        /// </summary>
        public void OnDisappearing()
        {
            Dispose(true);
        }


        /// <summary>
        /// Same work as OnDisappearing; whichever runs first does the cancellation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
