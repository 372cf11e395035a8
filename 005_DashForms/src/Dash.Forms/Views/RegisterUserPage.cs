/*
 * Builds the registration form in code. It holds email, password, name and record-locator entries,
 * a country-of-employment picker, a data-acceptance view and a register button, all stacked inside
 * one scroll view. The page creates a RegisterPageViewModel with its own Navigation and makes it
 * the BindingContext. Each entry binds two-way to a property of that view model, so the view model
 * holds the form state and supplies every command. After layout, the DashEntry children are
 * collected in on-screen order. The Completed handler uses that order to move focus to the next
 * entry or, on the last one, to hide the keyboard and scroll.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.DataAudit;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Dash.Util.Interfaces;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public class RegisterUserPage : BaseBackContentPage
    {
        /// <summary>
        /// Kept as a field because InfoIconClicked hides its keyboard and passes it to
        /// RecordLocatorPage.
        /// </summary>
        private readonly DashEntry _recordLocatorTxt;
        /// <summary>
        /// The entries in on-screen order, taken from the layout children, so the order of the
        /// Children.Add calls decides the focus chain.
        /// </summary>
        private readonly DashEntry[] _entries;
        /// <summary>
        /// Kept so ScrollToBottomAsync can scroll once the final entry is completed.
        /// </summary>
        private readonly ScrollView _scrollView;
        public RegisterUserPage() : base(LocalizedStrings.Register)
        {
            // Created before any control because the data-acceptance view, the register button and
            // the tap recognizers all take commands from it.
            var registerPageVm = new RegisterPageViewModel(Navigation);
            BindingContext = registerPageVm;
            BackgroundColor = Styles.PearlColor;
            ConfigureNavigationBarText();
            // Receives the view model's register command; its AuditedOperationCommand is then
            // handed back to the view model when the register button's command is built.
            var dataAcceptanceView = new DataAcceptanceView(EventId.PPRegister, registerPageVm.RegisterUserCommand);
            var contentStackLayout = new StackLayout
            {
                BackgroundColor = Styles.PearlColor
            };
            var titleLabel = new Label
            {
                Style = Styles.BlackTitleStyle,
                Text = LocalizedStrings.Register,
            };

            var emailRecommendation = new Label
            {
                Text = LocalizedStrings.EmailAddressRecommendation,
                Style = Styles.BlackSmallBoldLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            var passwordEntry = new DashEntry
            {
                Placeholder = LocalizedStrings.Password,
                Style = Styles.FloatingEntryStyle,
                TextColor = Styles.BlackTextColor,
                Image = ImageSource.FromFile("ic_login__info.png"),
                IsPassword = true,
                Margin = new Thickness(0, 8, 0, 0),
                ReturnType = ReturnType.Next
            };
            var confirmPasswordEntry = new DashEntry
            {
                Placeholder = LocalizedStrings.ConfirmPassword,
                IsPassword = true,
                Style = Styles.FloatingEntryStyle,
                TextColor = Styles.BlackTextColor,
                ReturnType = ReturnType.Next
            };
            var emailEntry = new DashEntry
            {
                Placeholder = LocalizedStrings.EmailAddress,
                Style = Styles.FloatingEntryStyle,
                TextColor = Styles.BlackTextColor,
                Keyboard = Keyboard.Email,
                Margin = new Thickness(0, 8, 0, 0),
                ReturnType = ReturnType.Next
            };
            var confirmEmailEntry = new DashEntry
            {
                Placeholder = LocalizedStrings.ConfirmEmail,

                Keyboard = Keyboard.Email,
                Style = Styles.FloatingEntryStyle,
                TextColor = Styles.BlackTextColor,
                ReturnType = ReturnType.Next
            };
            var firstNameEntry = new DashEntry
            {
                Placeholder = LocalizedStrings.FirstName,
                Style = Styles.FloatingEntryStyle,
                TextColor = Styles.BlackTextColor,
                Margin = new Thickness(0, 8, 0, 0),
                ReturnType = ReturnType.Next
            };
            var lastNameEntry = new DashEntry
            {
                Placeholder = LocalizedStrings.LastName,
                Style = Styles.FloatingEntryStyle,
                ReturnType = ReturnType.Next
            };
            var nameRequirementInfo = new Label
            {
                Text = LocalizedStrings.RegistrationNameRequirements,
                Style = Styles.BlackSmallBoldLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            // The only entry with ReturnType.Done, so completing it ends the focus chain in
            // OnEntryCompleted instead of moving on.
            _recordLocatorTxt = new DashEntry
            {
                Placeholder = LocalizedStrings.RecordLocator,
                Style = Styles.FloatingEntryStyle,
                Image = ImageSource.FromFile("ic_login__info.png"),
                ReturnType = ReturnType.Done
            };
            var selectedCountryOfEmployment = new Label
            {
                TextColor = Styles.LightBlackTextColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = Styles.DefaultFontFamily,
            };

            // Acts as the tap target for choosing a country, with a black separator under the
            // selected name; whether it shows is bound to RequireCountryOfEmployment.
            var selectCountryOfEmployment = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    selectedCountryOfEmployment,
                    new Separator {BackgroundColor = Color.Black}
                }
            };

            var registerNow = new Button
            {
                Text = LocalizedStrings.Register,
                Style = Styles.ActionButtonStyle,
                Command = registerPageVm.CreateRegistrationCommand(dataAcceptanceView.AuditedOperationCommand),
            };

            var useByInfo = new Label
            {
                Text = LocalizedStrings.UseByInfo,
                Style = Styles.BlackSmallBoldLabelStyle,
                FontSize = 11,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var privacyPolicyLabel = new Label
            {
                Style = Styles.LinkLabelStyle,
                Text = LocalizedStrings.PrivacyPolicy,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10, 0, 0),
            };
            // On iOS each entry, the picker and three other controls get a 21-unit top margin,
            // replacing the 8-unit margins set above. Entries and the picker also get a fixed
            // height of 40.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var iosElementThickness = new Thickness(0, 21, 0, 0);
                firstNameEntry.HeightRequest = 40;
                firstNameEntry.Margin = iosElementThickness;

                lastNameEntry.HeightRequest = 40;
                lastNameEntry.Margin = iosElementThickness;

                confirmEmailEntry.HeightRequest = 40;
                confirmEmailEntry.Margin = iosElementThickness;

                confirmPasswordEntry.HeightRequest = 40;
                confirmPasswordEntry.Margin = iosElementThickness;

                emailEntry.HeightRequest = 40;
                emailEntry.Margin = iosElementThickness;

                passwordEntry.HeightRequest = 40;
                passwordEntry.Margin = iosElementThickness;

                _recordLocatorTxt.HeightRequest = 40;
                _recordLocatorTxt.Margin = iosElementThickness;

                selectCountryOfEmployment.HeightRequest = 40;
                selectCountryOfEmployment.Margin = iosElementThickness;

                emailRecommendation.Margin = iosElementThickness;
                nameRequirementInfo.Margin = iosElementThickness;
                registerNow.Margin = iosElementThickness;

                // Called only on iOS, with all seven entries.
                dataAcceptanceView.DisableAcceptanceWhenFocused(emailEntry, confirmEmailEntry, passwordEntry, confirmPasswordEntry, firstNameEntry, lastNameEntry, _recordLocatorTxt);
            }
            // The order of these adds is both the visual order and the focus order used by
            // OnEntryCompleted.
            contentStackLayout.Children.Add(titleLabel);
            contentStackLayout.Children.Add(emailEntry);
            contentStackLayout.Children.Add(emailRecommendation);
            contentStackLayout.Children.Add(confirmEmailEntry);
            contentStackLayout.Children.Add(passwordEntry);
            contentStackLayout.Children.Add(confirmPasswordEntry);
            contentStackLayout.Children.Add(firstNameEntry);
            contentStackLayout.Children.Add(lastNameEntry);
            contentStackLayout.Children.Add(nameRequirementInfo);
            contentStackLayout.Children.Add(_recordLocatorTxt);
            contentStackLayout.Children.Add(selectCountryOfEmployment);
            contentStackLayout.Children.Add(dataAcceptanceView);
            contentStackLayout.Children.Add(registerNow);
            contentStackLayout.Children.Add(useByInfo);
            contentStackLayout.Children.Add(privacyPolicyLabel);
            // Keeps only the seven DashEntry children and skips labels, the picker, the acceptance
            // view and the button. For example, emailEntry is index 0 and confirmEmailEntry is
            // index 1 even though emailRecommendation sits between them; _recordLocatorTxt is
            // index 6.
            _entries = contentStackLayout.Children.Where(cv => cv is DashEntry).Cast<DashEntry>().ToArray();
            foreach (var entry in _entries)
            {
                entry.Completed += OnEntryCompleted;
            }
            _scrollView = new ScrollView
            {
                Content = contentStackLayout,
                BackgroundColor = Styles.PearlColor,
                Padding = new Thickness(10, 20),
            };
            MainView.Content = _scrollView;
            privacyPolicyLabel.GestureRecognizers.Add(new TapGestureRecognizer {Command = registerPageVm.PrivacyPolicyCommand});
            passwordEntry.SetBinding(Entry.TextProperty, nameof(RegisterPageViewModel.Password), BindingMode.TwoWay);
            confirmPasswordEntry.SetBinding(Entry.TextProperty, nameof(RegisterPageViewModel.ConfirmPassword), BindingMode.TwoWay);
            emailEntry.SetBinding(Entry.TextProperty, nameof(RegisterPageViewModel.Email), BindingMode.TwoWay);
            confirmEmailEntry.SetBinding(Entry.TextProperty, nameof(RegisterPageViewModel.ConfirmEmail), BindingMode.TwoWay);
            firstNameEntry.SetBinding(Entry.TextProperty, nameof(RegisterPageViewModel.FirstName), BindingMode.TwoWay);
            lastNameEntry.SetBinding(Entry.TextProperty, nameof(RegisterPageViewModel.LastName), BindingMode.TwoWay);
            _recordLocatorTxt.SetBinding(Entry.TextProperty, nameof(RegisterPageViewModel.RecordLocator), BindingMode.TwoWay);
            // Both bindings are one-way, so the view model alone controls the picker's visibility
            // and displayed name; choosing a country goes through
            // SelectCountryOfEmploymentCommand.
            selectCountryOfEmployment.SetBinding(VisualElement.IsVisibleProperty, nameof(RegisterPageViewModel.RequireCountryOfEmployment), BindingMode.OneWay);
            selectedCountryOfEmployment.SetBinding(Label.TextProperty, nameof(RegisterPageViewModel.CountryOfEmploymentName), BindingMode.OneWay);
            // Cleared first so the stack ends up with exactly one tap recognizer.
            selectCountryOfEmployment.GestureRecognizers.Clear();
            selectCountryOfEmployment.GestureRecognizers.Add(new TapGestureRecognizer { Command = registerPageVm.SelectCountryOfEmploymentCommand });
            // On Android the client summary is refreshed on every change to the email text; on
            // other platforms it is refreshed only when the email entry loses focus.
            if (Device.RuntimePlatform == Device.Android)
            {
                emailEntry.TextChanged += (sender, args) =>
                {
                    registerPageVm.UpdateClientSummaryCommand.Execute(null);
                };
            }
            else
            {
                emailEntry.Unfocused += (sender, args) =>
                {
                    registerPageVm.UpdateClientSummaryCommand.Execute(null);
                };
            }
            // The record-locator icon opens a help page; the password icon shows the password
            // requirements in an alert.
            _recordLocatorTxt.ImageClick = new Command(InfoIconClicked);
            passwordEntry.ImageClick = new Command(EyeIconClicked);
        }

        /// <summary>
        /// An async void event handler that finds the sender's index in _entries. For example,
        /// completing confirmPasswordEntry (index 3, Next) focuses firstNameEntry (index 4).
        /// Completing _recordLocatorTxt (Done) hides the keyboard and scrolls. The loop does not
        /// stop at the match, but later entries cannot equal the sender.
        /// </summary>
        private async void OnEntryCompleted(object sender, EventArgs e)
        {
            for (var i = 0; i < _entries.Length; i++)
            {
                var entry = _entries.ElementAtOrDefault(i);
                if (sender != entry || entry == null)
                {
                    continue;
                }
                entry.Unfocus();
                if (entry.ReturnType == ReturnType.Next)
                {
                    // ElementAtOrDefault yields null past the end of the array, so a Next entry in
                    // last place would focus nothing instead of throwing.
                    _entries.ElementAtOrDefault(i + 1)?.Focus();
                }
                else if (entry.ReturnType == ReturnType.Done)
                {
                    HideKeyboard(entry);
                    await ScrollToBottomAsync();
                }
            }
        }

        /// <summary>
        /// Only Android scrolls, jumping to the content's full height without animation and keeping
        /// the current horizontal offset.
        /// </summary>
        private async Task ScrollToBottomAsync()
        {
            if (Device.RuntimePlatform == Device.Android)
                await _scrollView.ScrollToAsync(_scrollView.ScrollX, _scrollView.Content.Height, false);
        }

        private async void EyeIconClicked()
        {
            await DisplayAlert(LocalizedStrings.Help, LocalizedStrings.PasswordRequirements, LocalizedStrings.OK);
        }

        /// <summary>
        /// On Android the keyboard is hidden before the push. The help page receives Navigation and
        /// the record-locator entry itself.
        /// </summary>
        private async void InfoIconClicked()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                HideKeyboard(_recordLocatorTxt);
            }
            await Navigator.PushPageAsync(Navigation, new RecordLocatorPage(Navigation, _recordLocatorTxt));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reports the "Register" screen view every time the page appears, not only on first
            // creation.
            AnalyticsTracker.Instance.TrackScreenView("Register");

        }

        /// <summary>
        /// Always asks the platform IDevice service to hide the keyboard. With a non-null entry, it
        /// also runs that entry's HideKeyboard command, passing the page, and removes its focus.
        /// </summary>
        private void HideKeyboard(DashEntry entry)
        {
            DependencyService.Get<IDevice>().HideKeyboard();
            if (entry != null)
            {
	            entry.HideKeyboard?.Execute(this);
                entry.Unfocus();
            }
        }
    }
}
