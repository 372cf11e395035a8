using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.Models;
using Dash.Forms.Views;
using Dash.Util;
using Dash.Util.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Resources = Dash.Common.Localization.Resources.LocalizedStrings;
using Settings = Dash.Forms.Helpers.Settings;

namespace Dash.Forms.ViewModels
{
    /// <summary>
    /// Backs the More tab. Built-in links and server-supplied tools are merged into one list, then
    /// the visible ones are sorted by SortOrder and then Title into VisiblePages.
    /// </summary>
    public class MorePageViewModel : BaseViewModel
    {
        private readonly INavigation _navigation;
        private readonly PageLink _shareTripsPageLink;
        private readonly PageLink _chatPageLink;
        private bool _isMasquerading;
        private string _activeUserUserName;
        private string _activeUserFirstName;
        private string _activeUserLastName;
        private string _activeUserEmail;
        private bool _isRefreshing;
        private IEnumerable<PageLink> _allPages = Enumerable.Empty<PageLink>();

        public ObservableRangeCollection<PageLink> VisiblePages { get; } = new ObservableRangeCollection<PageLink>();

        public MorePageViewModel(INavigation navigation)
        {
            _navigation = navigation;

            // Kept in a field so that UpdateUserData can set its badge on the same instance each
            // time the list is rebuilt.
            _shareTripsPageLink = new PageLink
            {
                Title = Resources.ShareMyTrips,
                Image = "ic_settings__tripsharing.png",
                TextColor = Styles.BlackTextColor,
                Action = OpenShareTripsAsync,
                IsVisible = true,
                SortOrder = 1,
            };

            // Kept in a field because OnAppearing and PopulateListAsync toggle its visibility and
            // bind its badge. SortOrder 0 puts it ahead of the share trips link (1).
            _chatPageLink = new PageLink
            {
                Title = Resources.TravelAdvisorChat,
                Image = "ic_settings__agent_chat.png",
                TextColor = Styles.BlackTextColor,
                Action = OpenChatAsync,
                IsVisible = false,
                SortOrder = 0,
            };

            // Call async in the background to populate the initial list
            _ = PopulateListAsync();

            StopMasqueradingCommand = new Command(ExecuteStopMasquerading);
            RefreshDataCommand = new Command(ExecuteRefreshData);
            ToggleDeveloperPageCommand = new Command(ExecuteToggleDeveloperPage);
        }

        public bool IsMasquerading
        {
            get => _isMasquerading;
            set => SetProperty(ref _isMasquerading, value);
        }

        public string ActiveUserUsername
        {
            get => _activeUserUserName;
            set => SetProperty(ref _activeUserUserName, value);
        }

        public string ActiveUserFirstName
        {
            get => _activeUserFirstName;
            set => SetProperty(ref _activeUserFirstName, value);
        }

        public string ActiveUserLastName
        {
            get => _activeUserLastName;
            set => SetProperty(ref _activeUserLastName, value);
        }

        public string ActiveUserEmail
        {
            get => _activeUserEmail;
            set => SetProperty(ref _activeUserEmail, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        #region Commands

        public ICommand StopMasqueradingCommand { get; }

        private async void ExecuteStopMasquerading()
        {
            try
            {
                HeadsUpDisplay.Instance.ShowLoadingMessage();

                await SignInManager.StopMasqueradingAsync();

                IsMasquerading = false;
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // Runs on failure too. If StopMasqueradingAsync threw, IsMasquerading stays true
                // and the shown user info is left unchanged; the exception itself is swallowed.
                if (!IsMasquerading)
                {
                    var user = DataCache.Instance.User;
                    SetActiveUserInfo(user);
                }

                HeadsUpDisplay.Instance.Hide();
            }
        }

        public ICommand RefreshDataCommand { get; }

        public ICommand ToggleDeveloperPageCommand { get; }

        private async void ExecuteRefreshData(object message = null)
        {
            try
            {
                // Bypasses the local cache, unlike the initial load and the developer toggle.
                await PopulateListAsync(DataSourceOptions.RefreshData);
            }
            catch (Exception exc)
            {
                ExceptionHandler.Instance.SendInBackground(exc);
            }
        }

        private async void ExecuteToggleDeveloperPage()
        {
            // The Developer link reads this setting only when the list is built, so the list must
            // be repopulated for the toggle to show.
            Settings.DeveloperPageEnabled = !Settings.DeveloperPageEnabled;
            await PopulateListAsync();
        }
        #endregion

        /// <summary>
        /// A null option or a link without an action does nothing.
        /// </summary>
        internal static void HandlePageLink(PageLink selectedOption)
        {
            // Invoke the action handler if one has been defined
            selectedOption?.Action?.Invoke();
        }

        internal void OnAppearing()
        {
            var masqueradeToken = Settings.AuditUserToken;
            var currentUserToken = Settings.UserToken;

            // Masquerading means an audit token exists and differs from the active user token.
            IsMasquerading = !string.IsNullOrEmpty(masqueradeToken) && currentUserToken != masqueradeToken;

            var isTravelAdvisorChatAvailable = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();
            // Rebuild the visible list only when chat availability actually changed, to avoid
            // needless collection resets.
            if (isTravelAdvisorChatAvailable != _chatPageLink.IsVisible)
            {
                _chatPageLink.IsVisible = isTravelAdvisorChatAvailable;
                ResetPageLinks();
            }

            // Bind only once. The null BindingContext check stops a new binding on every
            // appearance, and the badge then follows the chat unread count.
            if (isTravelAdvisorChatAvailable && _chatPageLink.BindingContext == null)
            {
                _chatPageLink.BindingContext = ChatPage.Instance.ViewModel;
                _chatPageLink.SetBinding(PageLink.BadgeProperty, $"{nameof(ChatPageViewModel.UnreadMessages)}");
            }

            // Subscribed while visible and removed in OnDisappearing. UpdateUserData also runs at
            // once so the fields are current without waiting for a message.
            MessagingCenter.Subscribe<string>(this, "OnDataRefresh", UpdateUserData);
            UpdateUserData();
        }

        /// <summary>
        /// Before the first population finishes, _allPages is empty and VisiblePages is left as it
        /// is.
        /// </summary>
        private void ResetPageLinks()
        {
            IsRefreshing = true;

            if (VisiblePages != null && _allPages != null && _allPages.Any())
            {
                // Ordering: Developer (int.MinValue) first, the fixed links 0 to 8, server tools
                // (int.MaxValue / 2) sorted by title, then Privacy Policy and Sign Out last.
                VisiblePages.Reset(_allPages
                    .Where(p => p.IsVisible)
                    .OrderBy(p => p.SortOrder)
                    .ThenBy(p => p.Title)
                    .ToArray());
            }

            IsRefreshing = false;
        }

        internal void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<string>(this, "OnDataRefresh");
        }

        /// <summary>
        /// On any failure the error is reported and _allPages keeps its previous contents.
        /// IsRefreshing is always cleared.
        /// </summary>
        private async Task PopulateListAsync(DataSourceOptions dataSourceOptions = DataSourceOptions.LocalCachedData)
        {
            IsRefreshing = true;
            try
            {
                // refresh user cache
                await DataSyncManager.GetUserAsync(CancellationToken.None, dataSourceOptions);
                await DataSyncManager.GetClientAsync(CancellationToken.None, dataSourceOptions);

                // Started without awaiting so the request overlaps building the fixed links; it is
                // awaited below.
                var infoToolsTask = DataLayer.Instance.GetTools(CancellationToken.None, "More", dataSourceOptions);

                // Add links to our pages where we have no database entries
                var pageList = new List<PageLink>
                {
                    _chatPageLink,
					_shareTripsPageLink,
                    new PageLink
                    {
                        Title = Resources.Tools,
                        Image = "ic_settings__tools.png",
                        TextColor = Styles.BlackTextColor,
                        Action = OpenToolsAsync,
                        IsVisible = true,
                        SortOrder = 2,
                    },
                    new PageLink
                    {
                        Title = Resources.DashMobileTour,
                        Image = "ic_settings__apptour.png",
                        TextColor = Styles.BlackTextColor,
                        Action = OpenDashTourAsync,
                        IsVisible = true,
                        SortOrder = 4,
                    },
                    new PageLink
                    {
                        Title = Resources.ContactUs,
                        Image = "ic_settings__contact.png",
                        TextColor = Styles.BlackTextColor,
                        Action = OpenContactPageAsync,
                        IsVisible = true,
                        SortOrder = 5,
                    },
                    new PageLink
                    {
                        Title = Resources.MembershipNumbers,
                        Image = "ic_settings__membership.png",
                        TextColor = Styles.BlackTextColor,
                        Action = OpenMembershipNumbersPageAsync,
                        IsVisible = true,
                        SortOrder = 6,
                    },
                    new PageLink
                    {
                        Title = Resources.Invoices,
                        Image = "ic_settings__invoice.png",
                        TextColor = Styles.BlackTextColor,
                        Action = OpenInvoicesPageAsync,
                        IsVisible = true,
                        SortOrder = 7,
                    },
                    new PageLink
                    {
                        Title = Resources.Settings,
                        Image = "ic_tools_settings.png",
                        TextColor = Styles.BlackTextColor,
                        Action = OpenSettingsPageAsync,
                        IsVisible = true,
                        SortOrder = 8,
                    },
                    new PageLink
                    {
                        Title = Resources.PrivacyPolicy,
                        Image = "ic_settings__privacypolicy.png",
                        TextColor = Styles.BlackTextColor,
                        Action = ShowPrivacyPolicy,
                        IsVisible = true,
                        SortOrder = int.MaxValue - 1,
                    },
                    new PageLink
                    {
                        Title = Resources.SignOut,
                        Image = "ic_settings__logout.png",
                        TextColor = Styles.LinkColor,
                        Action = SignOutAsync,
                        IsVisible = true,
                        SortOrder = int.MaxValue,
                    },
                };

                var infoToolsResponse = await infoToolsTask;
                // A null response or null tool list leaves only the built-in links.
                if (infoToolsResponse?.InfoTools != null)
                {
                    // Add links for any data we got from the database
                    pageList.AddRange(infoToolsResponse
                        .InfoTools
                        .Select(GetPageLink)
                        .Where(pageLink => pageLink != null));
                }

                // Add developer page and set IsVisible based on a hidden setting
                pageList.Insert(0, new PageLink
                {
                    Title = "Developer",
                    Image = "ic_settings__tools.png",
                    TextColor = Styles.BlackTextColor,
                    Action = OpenDeveloperPageAsync,
                    IsVisible = Settings.DeveloperPageEnabled,
                    SortOrder = int.MinValue,
                });

                // The chat link instance is reused across rebuilds, so its visibility is
                // recomputed here rather than kept from construction.
                _chatPageLink.IsVisible = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();
                _allPages = pageList;
                ResetPageLinks();
            }
            catch (Exception exc)
            {
                ExceptionHandler.Instance.SendInBackground(exc);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private async void OpenChatAsync()
        {
            try
            {
                if (!WebApi.CheckActiveInternetConnection())
                {
                    await AlertAdapter.DisplayAlertAsync(Resources.NoInternetAlert, Resources.Dismiss, Resources.ServiceUnavailable);
                    return;
                }

                await Navigator.NavigateToChat(_navigation, Resources.More);
            }
            catch (Exception ex)
            {
                await AlertAdapter.DisplayAlertAsync(Resources.AnUnknownErrorOccurred, Resources.Dismiss, Resources.ServiceUnavailable);
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        private async void OpenDeveloperPageAsync()
        {
            await OpenPageAsync(new DeveloperPage("Developer", Navigator.TabIndex.More));
        }

        /// <summary>
        /// Returns null for a null tool; the caller filters those out.
        /// </summary>
        private PageLink GetPageLink(InfoTools tool)
        {
            if (tool == null)
            {
                return null;
            }

            var textColor = Styles.BlackTextColor;

            // Default action: launch the tool if any of Url, AppUrl or AppId is set, otherwise
            // show an unavailable alert.
            Action action = async () =>
            {
                if (!string.IsNullOrEmpty(tool.Url) || !string.IsNullOrEmpty(tool.AppUrl) ||
                    !string.IsNullOrEmpty(tool.AppId))
                {
                    await AppLauncher.LaunchAsync(_navigation, tool);
                }
                else
                {
                    await AlertAdapter.DisplayAlertAsync(string.Format(Resources.UnavailableFormat, tool.LocalizedTitle), Resources.OK, Resources.ServiceUnavailable);
                }
            };

            // This icon value replaces the launch action with the in-app locations page.
            if (tool.Icon == "Company_Locations")
            {
                action = async () =>
                {
                    await OpenPageAsync(new LocationsPage(Resources.CompanyLocations, Navigator.TabIndex.More));
                };
            }

            return new PageLink
            {
                Title = tool.LocalizedTitle,
                Image = tool.Asset,
                TextColor = textColor,
                Action = action,
                SortOrder = int.MaxValue / 2,
            };
        }

        /// <summary>
        /// The IsBusy guard stops a quick double tap from pushing the same kind of page twice.
        /// </summary>
        private async Task OpenPageAsync(Page page)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            await Navigator.PushPageAsync(_navigation, page);

            IsBusy = false;
        }

        private async void OpenDashTourAsync()
        {
            // A static flag shared with TourPage. While it is set, further taps do not open a
            // second tour.
            if (TourPage.OnBoardingPageIsBusy)
            {
                return;
            }

            TourPage.OnBoardingPageIsBusy = true;

            await Navigator.PushModalPageAsync(_navigation, new TourPage());
        }

        private async void OpenToolsAsync()
        {
            await OpenPageAsync(new ToolsPage(Resources.Tools, Navigator.TabIndex.More));
        }

        private async void OpenShareTripsAsync()
        {
            await OpenPageAsync(new TripSharingPage(Resources.ShareMyTrips, Navigator.TabIndex.More));
        }

        private async void OpenContactPageAsync()
        {
            await OpenPageAsync(new ContactPage(Resources.ContactUs, Navigator.TabIndex.More));
        }

        private async void OpenMembershipNumbersPageAsync()
        {
            await OpenPageAsync(new MembershipNumbersPage(Resources.MembershipNumbers, Navigator.TabIndex.More));
        }

        private async void OpenInvoicesPageAsync()
        {
            await OpenPageAsync(new InvoicesPage(Resources.Invoices, Navigator.TabIndex.More));
        }

        private async void OpenSettingsPageAsync()
        {
            await OpenPageAsync(new SettingsPage(Resources.Settings, Navigator.TabIndex.More));
        }

        private static async void SignOutAsync()
        {
            // Signs out only after the user confirms.
            if (await AlertAdapter.DisplayConfirmationAsync(Resources.SignOutMessage, Resources.Yes, Resources.No, Resources.SignOutTitle))
            {
                await SignInManager.SignOutAsync();
            }
        }

        private async void ShowPrivacyPolicy()
        {
            await Navigator.NavigateToPrivacyPolicyAsync(_navigation);
        }

        /// <summary>
        /// The string parameter lets this serve as the MessagingCenter callback, and the default
        /// allows a direct call. A null user leaves the shown values unchanged.
        /// </summary>
        private void UpdateUserData(string message = null)
        {
            IUserInfo user = DataCache.Instance.User;
            if (user == null)
            {
                return;
            }
            SetActiveUserInfo(user);

            if (_shareTripsPageLink != null && DataCache.Instance.User.SharedTrips != null)
            {
                // The badge counts shared trips whose status matches ignoring case. For example,
                // three trips with two requests gives a badge of 2.
                _shareTripsPageLink.Badge = DataCache.Instance.User.SharedTrips.Count(st => string.Equals(st.Status, "RequestingSharedTripsWithMe", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// A null user yields empty strings, not nulls, for the bound fields.
        /// </summary>
        private void SetActiveUserInfo(IUserInfo user)
        {
            ActiveUserFirstName = user?.FirstName ?? "";
            ActiveUserLastName = user?.LastName ?? "";
            ActiveUserEmail = user?.Email ?? "";
        }
    }
}
