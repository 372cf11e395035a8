/*
 * Builds in code the page for adding a membership number. It holds a vendor-type segmented
 * control, a vendor picker, a number entry and a data acceptance view, all bound to a
 * MembershipNumberAddPageViewModel that is built from the passed-in list view model. The toolbar
 * save icon is the only submit control. Its command comes from the view model's
 * CreateSubmitCommand, which receives the acceptance view's audited command, so saving goes
 * through that view with the SaveMembershipNumber event id.
 */
using Dash.Common.Localization.Resources;
using Dash.Data.Models.DataAudit;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public class MembershipNumberAddPage : BaseBackNavBarContentPage
    {
        public MembershipNumberAddPage(MembershipNumbersViewModel membershipNumbersViewModel, string title, int selectedIndex)
            : base(title, selectedIndex)
        {
            // Created before the controls, so it can serve as the BindingContext and supply the
            // save commands used below.
            var memberViewModel = new MembershipNumberAddPageViewModel(Navigation, membershipNumbersViewModel);
            BindingContext = memberViewModel;

            // The acceptance view receives the view model's save command and the audit event id.
            // Its AuditedOperationCommand is then handed to the toolbar icon's submit command.
            var dataAcceptanceView = new DataAcceptanceView(EventId.SaveMembershipNumber, memberViewModel.SaveMembershipNumberCommand);
            ConfigureActionBarIcon("ic_topbar_add.png", LocalizedStrings.Save, memberViewModel.CreateSubmitCommand(dataAcceptanceView.AuditedOperationCommand));

            double containerMargin = 10;
            // On Android the segmented control has no margin; other platforms keep 10 units on
            // every side.
            if (Device.RuntimePlatform == Device.Android)
            {
                containerMargin = 0;
            }

            var segmentedButton = new SegmentedButton()
            {
                Margin = new Thickness(containerMargin),
            };

            var vendorLabel = new Label()
            {
                Style = Styles.InputLabelStyle,
                Text = $"{LocalizedStrings.Vendor}:"
            };

            var vendorPicker = new Picker()
            {
                Title = LocalizedStrings.Vendor,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Styles.DefaultFontFamily
            };

            var membershipNumberLabel = new Label()
            {
                Style = Styles.InputLabelStyle,
                Text = $"{LocalizedStrings.MembershipNumber}:"
            };

            var membershipNumberEntry = new Entry()
            {
                Placeholder = LocalizedStrings.MembershipNumber,
                FontFamily = Styles.DefaultFontFamily
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only on iOS are the picker and the entry passed to the acceptance view's
                // DisableAcceptanceWhenFocused; other platforms skip this call.
                dataAcceptanceView.DisableAcceptanceWhenFocused(vendorPicker, membershipNumberEntry);
            }

            var memberStack = new StackLayout()
            {
                Children =
                {
                    vendorLabel,
                    vendorPicker,
                    membershipNumberLabel,
                    membershipNumberEntry,
                    dataAcceptanceView
                },
                Spacing = 5,
                Padding = 10
            };

            var container = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children = { segmentedButton, memberStack },
                BackgroundColor = Styles.PearlColor,
                Spacing = 1
            };

            MainView.Content = container;

            // The selected index and selected vendor bind two-way, so the user's choices flow back
            // to the view model. The entry's text binding uses the property's default mode.
            segmentedButton.SetBinding(SegmentedButton.ItemsSourceProperty, "VendorTypes");
            segmentedButton.SetBinding(SegmentedButton.SelectedIndexProperty, "SelectedVendorTypeIndex", BindingMode.TwoWay);

            membershipNumberEntry.SetBinding(Entry.TextProperty, "MembershipNumber");

            vendorPicker.SetBinding(Picker.ItemsSourceProperty, "Vendors");
            vendorPicker.SetBinding(Picker.SelectedItemProperty, "SelectedVendor", BindingMode.TwoWay);
            // The picker shows each vendor item by its Description property.
            vendorPicker.ItemDisplayBinding = new Binding("Description");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Add Membership Number");
        }
    }
}
