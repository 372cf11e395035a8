/*
 * Shows an incoming share request: a header sentence, a message label, and Decline and Accept
 * buttons. FirstName, LastName and Email are bindable properties. A change to any of them rebuilds
 * the header from a localized template, using the bound ITripShare's trip name. The buttons get no
 * handlers here. They and the view model are exposed as properties.
 */
using System;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public class ShareRequestCell : ViewCell
    {
        /// <summary>
        /// All three properties use the same TextChanged callback, so the header is rebuilt in full
        /// whenever any one of them changes.
        /// </summary>
        public static readonly BindableProperty FirstNameProperty = BindableProperty.Create(nameof(FirstName), typeof(string), typeof(ShareRequestCell), propertyChanged: TextChanged);
        public string FirstName
        {
            get => (string)GetValue(FirstNameProperty);
            set => SetValue(FirstNameProperty, value);
        }
        public static readonly BindableProperty LastNameProperty = BindableProperty.Create(nameof(LastName), typeof(string), typeof(ShareRequestCell), propertyChanged: TextChanged);
        public string LastName
        {
            get => (string)GetValue(LastNameProperty);
            set => SetValue(LastNameProperty, value);
        }
        public static readonly BindableProperty EmailProperty = BindableProperty.Create(nameof(Email), typeof(string), typeof(ShareRequestCell), propertyChanged: TextChanged);
        public string Email
        {
            get => (string)GetValue(EmailProperty);
            set => SetValue(EmailProperty, value);
        }

        public TripSharingPageViewModel ViewModel { get; }

        public Label HeaderLabel { get; }

        public Label MessageLabel { get; }

        public Button AcceptButton { get; }

        public Button DeclineButton { get; }

        public ShareRequestCell(TripSharingPageViewModel viewModel)
        {
            ViewModel = viewModel;
            HeaderLabel = new Label { Style = Styles.BlackSmallLabelStyle };
            MessageLabel = new Label { Style = Styles.BlackSmallLabelStyle };
            AcceptButton = new Button { Text = LocalizedStrings.Accept, Style = Styles.AcceptButtonStyle, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            DeclineButton = new Button { Text = LocalizedStrings.Decline, Style = Styles.DeclineButtonStyle, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            
            View = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 10,
                Padding = new Thickness(10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    HeaderLabel,
                    MessageLabel,
                    new StackLayout
                    {
                        Spacing = 5,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            DeclineButton,
                            AcceptButton
                        }
                    }
                }
            };
        }

        private static void TextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A direct cast throws if the bindable is not a ShareRequestCell, so the following
            // null check only filters out a null bindable.
            var cell = (ShareRequestCell)bindable;

            if (cell != null)
            {
                // This hard cast throws if BindingContext is some other non-null type. A null
                // context leaves sharedTrip null, and the ?. accesses below handle that case.
                var sharedTrip = (ITripShare)cell.BindingContext;
                // A null or empty trip name, or one equal to the localized all-trips label,
                // selects the all-trips template. Any other name, such as "Beach", selects the
                // single-trip template.
                var tempHeader = (string.IsNullOrEmpty(sharedTrip?.TripNameShared) || sharedTrip.TripNameShared == LocalizedStrings.AllTrips) ? LocalizedStrings.SharedTripAllTripsHeaderText: LocalizedStrings.SharedTripSingleTripHeaderText;
                // Replace with a null value removes the placeholder. So, for example, a header
                // built before Email is set has the {emailAddress} token dropped until Email
                // changes and triggers a rebuild.
                var header = tempHeader.Replace("{firstName}", cell.FirstName).Replace("{lastName}", cell.LastName).Replace("{emailAddress}", cell.Email).Replace("{tripDescription}", sharedTrip?.TripNameShared);
                cell.HeaderLabel.Text = header;
            }
        }
    }
}
