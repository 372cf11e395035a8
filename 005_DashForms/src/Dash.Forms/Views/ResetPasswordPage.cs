/*
 * Builds a forgot-password form with an email entry, a send button, usage information and a
 * privacy-policy link. A ResetPasswordPageViewModel created with the page's Navigation is set as
 * BindingContext. The email text binds two-way to its Email property, and the button's command
 * binds by name to its ForgotPasswordCommand. Each appearance reports a "Reset Password" screen
 * view.
 */
using Dash.Common.Localization.Resources;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public class ResetPasswordPage : BaseBackContentPage
    {
        public ResetPasswordPage() : base(LocalizedStrings.ForgotUsernamePassword)
        {
            var resetPasswordPageVm = new ResetPasswordPageViewModel(Navigation);
            BindingContext = resetPasswordPageVm;
            BackgroundColor = Styles.PearlColor;
            ConfigureNavigationBarText();
            var contentView = new StackLayout
            {
                Padding = new Thickness(10, 20),
                BackgroundColor = Styles.PearlColor,
            };
            var emailEntry = new DashEntry
            {
                Placeholder = LocalizedStrings.EmailAddress,
                Style = Styles.FloatingEntryStyle,
                Keyboard = Keyboard.Email,
            };
            var sendEmail = new Button
            {
                Text = LocalizedStrings.SendEmail,
                Style = Styles.ActionButtonStyle,
            };
            var useByInfo = new Label
            {
                Text = LocalizedStrings.UseByInfo,
                TextColor = Styles.Gray1,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Styles.DefaultFontFamily,
            };

            var privacyPolicyLabel = new Label
            {
                Style = Styles.LinkLabelStyle,
                Text = LocalizedStrings.PrivacyPolicy,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            // On iOS the stack spacing and the top margins of the entry and button are widened to
            // 15.
            if (Device.RuntimePlatform == Device.iOS)
            {
                contentView.Spacing = 15;
                emailEntry.Margin = new Thickness(0, 15, 0, 0);
                sendEmail.Margin = new Thickness(0, 15, 0, 0);
            }
            contentView.Children.Add(emailEntry);
            contentView.Children.Add(sendEmail);
            contentView.Children.Add(useByInfo);
            contentView.Children.Add(privacyPolicyLabel);
            MainView.Content = contentView;
            emailEntry.SetBinding(Entry.TextProperty, nameof(ResetPasswordPageViewModel.Email), BindingMode.TwoWay);
            // Bound by property name, unlike the privacy-policy tap below, whose command is read
            // from the view model once when the recognizer is created.
            sendEmail.SetBinding(Button.CommandProperty, nameof(ResetPasswordPageViewModel.ForgotPasswordCommand), BindingMode.Default);
            privacyPolicyLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = resetPasswordPageVm.PrivacyPolicyCommand });

        }

        /// <summary>
        /// Tracks the screen each time the page appears, after the base class's own appearing logic
        /// runs.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Reset Password");
        }
    }
}
