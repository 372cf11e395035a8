/*
 * Builds a form for sharing trips by email and binds it to a ShareMyTripsPageViewModel, whose
 * SaveTripShareAsync runs when the action bar icon is tapped. The first constructor starts a new
 * share, while the second loads an existing ITripShare and then locks the address entry, the trip
 * picker and the add icon. CreateUI must run before DisableNonEditableControls, because it creates
 * the controls that method changes. The add icon checks the contacts permission and opens the
 * contact manager's picker, and each chosen address is appended to the entry. While the entry or
 * the picker has focus, the share alerts switch is disabled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Dash.Forms.DependencyServices;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    /// <summary>
    /// Share my trips page class
    /// </summary>
    public class ShareMyTripsPage : BaseBackNavBarContentPage
    {
        #region Private properties

        /// <summary>
        /// The SharedTripsViewModel instance
        /// </summary>
        private readonly ShareMyTripsPageViewModel _shareMyTripsVm;

        /// <summary>
        /// The trips picker
        /// </summary>
        private Picker _tripsPicker;

        /// <summary>
        /// The email address TXT
        /// </summary>
        private Entry _emailAddressTxt;

        /// <summary>
        /// The add icon
        /// </summary>
        private CachedImage _addIcon;

        /// <summary>
        /// The share alerts switch
        /// </summary>
        private Switch _shareAlertsSwitch;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ShareMyTripsPage"/> class
        /// </summary>
        /// <param name="pageTitle">The page title</param>
        /// <param name="selectedIndex">The index of the selected</param>
        public ShareMyTripsPage(string pageTitle, int selectedIndex) : base(pageTitle, selectedIndex)
        {
            // Initialize view model
            _shareMyTripsVm = new ShareMyTripsPageViewModel(Navigation);

            // Bind view model
            BindingContext = _shareMyTripsVm;

            // Create UI
            CreateUI();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShareMyTripsPage"/> class.
        /// </summary>
        /// <param name="sharedTrip">The shared trip.</param>
        /// <param name="pageTitle">The page title.</param>
        /// <param name="selectedIndex">The index of the selected.</param>
        public ShareMyTripsPage(ITripShare sharedTrip, string pageTitle, int selectedIndex) : base(pageTitle, selectedIndex)
        {
            // Initialize view model
            _shareMyTripsVm = new ShareMyTripsPageViewModel(sharedTrip, Navigation);

            // Bind view model
            BindingContext = _shareMyTripsVm;

            // Create UI
            CreateUI();

            // Disable non-editable controls
            DisableNonEditableControls();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the user interface
        /// </summary>
        private void CreateUI()
        {
            // Configure icon
            ConfigureActionBarIcon("ic_topbar_save.png", LocalizedStrings.Send,
                new Command(async () => await _shareMyTripsVm.SaveTripShareAsync()));

            var desciptionLbl = new Label { HorizontalTextAlignment = TextAlignment.Center, Text = LocalizedStrings.TripSharingEnterEmailAddresses };
            desciptionLbl.Style = Styles.NormalGrayLabelStyle;
            
            var emailLbl = new Label { Text = LocalizedStrings.EmailAddresses };
            emailLbl.Style = Styles.InputLabelStyle;

            // Several addresses go in this one entry, separated by spaces; the contact selection
            // handler below splits and appends on that separator.
            _emailAddressTxt = new Entry
            {
                Placeholder = LocalizedStrings.EmailAddresses,
                PlaceholderColor = Styles.Gray3,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Email,
                FontFamily = Styles.DefaultFontFamily
            };

            // Acts as the button that opens the contact picker; its tap recognizer is attached
            // further down, after the contact manager is fetched.
            _addIcon = new CachedImage
            {
                Source = "ic_add.png",
                WidthRequest = 20,
                HeightRequest = 20,
                Margin = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.End
            };

            var emailAddressesRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {_emailAddressTxt, _addIcon}
            };
            
            var sharedTripsLbl = new Label { Text = LocalizedStrings.TripsToShare };
            sharedTripsLbl.Style = Styles.InputLabelStyle;

            _tripsPicker = new Picker
            {
                FontFamily = Styles.DefaultFontFamily
            };
            
            // Two auto-height rows over a star column and an auto column, so the label takes the
            // width left over after the switch.
            var shareAlertsGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {new RowDefinition {Height = GridLength.Auto}, new RowDefinition {Height = GridLength.Auto}},
                ColumnDefinitions = {new ColumnDefinition {Width = GridLength.Star}, new ColumnDefinition {Width = GridLength.Auto}}
            };
            
            _shareAlertsSwitch = new Switch();
            var shareAlertsLbl = new Label { Text = LocalizedStrings.SharedTripsAlertShareLabel };
            shareAlertsLbl.Style = Styles.InputLabelStyle;
            shareAlertsLbl.VerticalOptions = LayoutOptions.FillAndExpand;
            shareAlertsLbl.HorizontalOptions = LayoutOptions.FillAndExpand;
            shareAlertsLbl.HorizontalTextAlignment = TextAlignment.Start;

            var shareAlertNoticeLbl = new Label { Text = LocalizedStrings.SharedTripsAlertShareNotice, LineBreakMode = LineBreakMode.WordWrap };
            shareAlertNoticeLbl.VerticalOptions = LayoutOptions.FillAndExpand;
            shareAlertNoticeLbl.HorizontalOptions = LayoutOptions.FillAndExpand;
            shareAlertNoticeLbl.Style = Styles.NormalGrayLabelStyle;
            shareAlertNoticeLbl.HorizontalTextAlignment = TextAlignment.Start;

            shareAlertsGrid.Children.Add(shareAlertsLbl, 0, 0);
            shareAlertsGrid.Children.Add(_shareAlertsSwitch, 1, 0);
            // Spans columns 0 to 2 (both columns) in row 1, so the notice wraps under the label
            // and the switch.
            shareAlertsGrid.Children.Add(shareAlertNoticeLbl, 0, 2, 1, 2);
            
            var stackLayout = new StackLayout
            {
                Spacing = 5, Padding = 0, Children = {desciptionLbl, emailLbl, emailAddressesRow,
                    sharedTripsLbl, _tripsPicker, shareAlertsGrid}
            };
            
            var mainStackLayout = new StackLayout
            {
                Spacing = 5,
                Padding = 10,
                BackgroundColor = Styles.PearlColor,
                Children = {stackLayout}
            };
         
            // Set main view
            MainView.Content = new ScrollView()
            {
                Content = mainStackLayout
            };

            // Get the contact manager
            IContactManager contactManager = DependencyService.Get<IContactManager>(DependencyFetchTarget.GlobalInstance);

            // Hook into event to get the contact's address
            contactManager.OnEmailSelected += (email) =>
            {
                // An empty or whitespace-only entry is replaced by the chosen address rather than
                // appended to.
                if (string.IsNullOrWhiteSpace(_emailAddressTxt.Text))
                {
                    _emailAddressTxt.Text = email;
                }
                else if (!_emailAddressTxt.Text.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries).Contains(email, StringComparer.OrdinalIgnoreCase))
                {
                    _emailAddressTxt.Text = $"{_emailAddressTxt.Text} {email}";
                }

                // Writes the combined text straight to the view model's EmailAddresses, alongside
                // the two-way binding on the entry.
                _shareMyTripsVm.EmailAddresses = _emailAddressTxt.Text;
            };

            // Configure add icon
            _addIcon.GestureRecognizers.Clear();
            // Each tap checks the contacts permission first, and only then may open the picker
            // through the shared contact manager.
            _addIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async obj =>
                    await DisplayContactViewAsync(contactManager))
            });

            // Bind to view model properties
            _emailAddressTxt.SetBinding(Entry.TextProperty, "EmailAddresses", BindingMode.TwoWay);
            // ShareAlerts follows the switch in both directions, so a loaded share shows its
            // stored alert setting.
            _shareAlertsSwitch.SetBinding(Switch.IsToggledProperty, "ShareAlerts", BindingMode.TwoWay);

            // Binding ShareableTrips
            _tripsPicker.SetBinding(Picker.ItemsSourceProperty, "ShareableTrips", BindingMode.OneWay);
            // The picker's items come one-way from ShareableTrips, and the chosen trip flows back
            // to SelectedValue.
            _tripsPicker.SetBinding(Picker.SelectedItemProperty, "SelectedValue", BindingMode.TwoWay);

            // Only the entry and the picker switch the alerts switch off while they have focus.
            DisableShareAlertSwitchWhenFocused(_emailAddressTxt, _tripsPicker);
        }

        /// <summary>
        /// Subscribes the focus handlers on each element given. The null check only matters when
        /// null is passed as the whole array, not when single elements are null.
        /// </summary>
        private void DisableShareAlertSwitchWhenFocused(params VisualElement[] visualElements)
        {
            if (visualElements == null)
            {
                return;
            }

            foreach (var visualElement in visualElements)
            {
                visualElement.Focused += DisableShareAlertsSwitch;
                visualElement.Unfocused += EnableShareAlertsSwitch;
            }
        }

        /// <summary>
        /// Runs when either watched control loses focus, making the switch usable again.
        /// </summary>
        private void EnableShareAlertsSwitch(object sender, FocusEventArgs e)
        {
            _shareAlertsSwitch.IsEnabled = true;
        }

        private void DisableShareAlertsSwitch(object sender, FocusEventArgs e)
        {
            _shareAlertsSwitch.IsEnabled = false;
        }

        /// <summary>
        /// Disables the non-editable controls
        /// </summary>
        private void DisableNonEditableControls()
        {
            // In the read-only mode for an existing share, contacts can no longer be added, and
            // the addresses and trip can't be changed. The share alerts switch is left enabled
            // here, so that setting stays editable.
            _addIcon.IsVisible = false;
            _emailAddressTxt.IsEnabled = false;
            _tripsPicker.IsEnabled = false;

            // Only iOS gets the disabled entry and picker styles applied on top of IsEnabled.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _emailAddressTxt.Style = Styles.DisabledEntryStyle;
                _tripsPicker.Style = Styles.DisabledPickerStyle;
            }
        }

        /// <summary>
        /// Displays the contact view
        /// </summary>
        /// <returns>A task</returns>
        private static async Task DisplayContactViewAsync(IContactManager contactManager)
        {
            // Gets the contacts read permission status from PermissionsAdapter, and the switch
            // below decides what the user sees.
            var permissionRequest = await PermissionsAdapter.ObtainPermissionStatusAsync<Permissions.ContactsRead>();
            switch (permissionRequest)
            {
                case PermissionStatus.Granted:
                    // With permission granted, a missing contact manager produces an "unavailable"
                    // toast instead of the picker.
                    if (contactManager != null)
                        contactManager.DisplayController();
                    else
                        AlertAdapter.DisplayToast(string.Format(LocalizedStrings.UnavailableFormat, LocalizedStrings.Contacts));
                    break;
                // An unknown status shows neither the picker nor a toast.
                case PermissionStatus.Unknown:
                    break;
                // Denied, disabled and any other status all fall through to the same "access
                // denied" toast naming contacts.
                case PermissionStatus.Denied:
                case PermissionStatus.Disabled:
                default:
                    AlertAdapter.DisplayToast(string.Format(LocalizedStrings.AccessDeniedFormat, LocalizedStrings.Contacts));
                    break;
            }
        }

        #endregion
    }
}
