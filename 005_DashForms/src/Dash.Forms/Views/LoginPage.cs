/*
 * Builds the sign-in screen in code. It stacks a logo, username and password fields, a reset link,
 * login and register buttons and a version line inside a scroll view. A LoginPageViewModel becomes
 * the binding context, so the fields and buttons reach it through bindings by property name. The
 * page itself handles only focus moves, the password-visibility toggle and a help alert. Pressing
 * Done in the password field runs the same command the login button is bound to. The static
 * ImInLoginView flag says whether this page is on screen: OnAppearing sets it and OnDisappearing
 * clears it.
 */
using System;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dash.Util.Interfaces;
using Dash.Util;
using Dash.Common.Localization.Resources;

namespace Dash.Forms.Views
{

    public class LoginPage : FullscreenContentPage
    {
        /// <summary>
        /// These are kept as fields because the Completed handlers and the eye-icon toggle use them
        /// after the constructor has returned.
        /// </summary>
        DashEntry _passwordTxt;
        Button _loginBtn;
        /// <summary>
        /// True only from OnAppearing until the next OnDisappearing. It is static so other code can
        /// read it without holding the page instance.
        /// </summary>
        public static bool ImInLoginView { get; private set; }



        public LoginPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // The view model receives this page's Navigation. It must be the BindingContext before
            // the string-named bindings further down can resolve against it.
            LoginPageViewModel vm = new LoginPageViewModel(Navigation);
            this.BindingContext = vm;
            // Stores this page in a static slot on App, replacing whatever page was there before.
            App.BasePageReference = this;
            StackLayout loginForm = new StackLayout();
            var image = new FFImageLoading.Forms.CachedImage()
            {
                Source = "img_logo_priledor.png"
            };

            var imageFrame = new Frame()
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                Padding = new Thickness(40, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = image
            };

            var usernameEntry = new DashEntry()
            {
                Placeholder = LocalizedStrings.Username,
                Image = "ic_login__info.png",
                Style = Styles.FloatingEntryStyle,
                TextColor = Styles.BlackTextColor,
                Keyboard = Keyboard.Email,
                ReturnType = ReturnType.Next
            };

            _passwordTxt = new DashEntry()
            {
                Placeholder = LocalizedStrings.Password,
                Image = FileImageSource.FromFile("ic_login__show.png"),
                Style = Styles.FloatingEntryStyle,
                TextColor = Styles.BlackTextColor,
                PlaceholderColor = Styles.LightBlackColor,
                IsPassword = true,
                ReturnType = ReturnType.Done,
                ReturnText = LocalizedStrings.Login
            };

            // On iOS the entries get a fixed 40-unit height, and their text color is set again on
            // top of the style.
            if (Device.RuntimePlatform == Device.iOS)
            {
                usernameEntry.HeightRequest = 40;
                _passwordTxt.HeightRequest = 40;
                usernameEntry.TextColor = Styles.BlackTextColor;
                _passwordTxt.TextColor = Styles.BlackTextColor;
            }

            var forgotMyUsernamePassword = new Label()
            {
                Style = Styles.LinkLabelStyle,
                Text = LocalizedStrings.ForgotUsernamePassword,
                Margin = new Thickness(0, 0, 3, 20),
                HorizontalOptions = LayoutOptions.End
            };

            _loginBtn = new Button()
            {
                Text = LocalizedStrings.Login
            };
            _loginBtn.Style = Styles.ActionButtonStyle;

            var registerButton = new Button()
            {
                Text = LocalizedStrings.Register,
                Style = Styles.ActionButtonStyle,
                BackgroundColor = Styles.PriledorGreen
            };

            // Reads the version name from the platform service registered with DependencyService.
            // The label then shows the localized app name, a space, "v" and that version name.
            string version = DependencyService.Get<Util.Interfaces.IDevice>().AppVersionName;
            var versionLabel = new Label()
            {
                Text = LocalizedStrings.DashMobile + " v" + version,
                FontSize = 11,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.End,
                FontFamily = Styles.DefaultFontFamily,
                TextColor = Styles.BlackTextColor,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // On iOS the spacing between the controls comes from these margins. The reset link's
            // earlier right and bottom margin is replaced here.
            if (Device.RuntimePlatform == Device.iOS)
            {
                registerButton.Margin = new Thickness(0, 10, 0, 0);
                usernameEntry.Margin = new Thickness(0, 10, 0, 0);
                _passwordTxt.Margin = new Thickness(0, 20, 0, 0);
                forgotMyUsernamePassword.Margin = new Thickness(0, 20, 0, 10);
            }

            // The order of these Add calls sets the top-to-bottom order on screen.
            loginForm.Children.Add(imageFrame);
            loginForm.Children.Add(usernameEntry);
            loginForm.Children.Add(_passwordTxt);
            loginForm.Children.Add(forgotMyUsernamePassword);
            loginForm.Children.Add(_loginBtn);
            loginForm.Children.Add(registerButton);
            loginForm.Children.Add(versionLabel);

            // The ScrollView lets the form scroll when it is taller than the visible area, and its
            // scrollbar stays hidden.
            Content = new ScrollView()
            {
                Content = loginForm,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = 10
            };

            forgotMyUsernamePassword.GestureRecognizers.Add(new TapGestureRecognizer { Command = vm.ResetPasswordCommand });
            // These property and command names must match LoginPageViewModel. A misspelled name
            // does not stop the build; the binding just stays empty at run time.
            usernameEntry.SetBinding(Entry.TextProperty, "Username", BindingMode.TwoWay);
            _passwordTxt.SetBinding(Entry.TextProperty, "Password", BindingMode.TwoWay);
            registerButton.SetBinding(Button.CommandProperty, "RegisterCommand");
            _loginBtn.SetBinding(Button.CommandProperty, "LoginCommand");
            // Taps on the entry icons are handled by this page, not by the view model.
            usernameEntry.ImageClick = new Command(InfoIconClicked);
            _passwordTxt.ImageClick = new Command(EyeIconClicked);

            usernameEntry.Completed += UserNameEntry_Completed;
            _passwordTxt.Completed += PasswordEntry_Completed;
        }

        void PasswordEntry_Completed(object sender, EventArgs e)
        {
            // Runs whatever command the login button currently holds, with a null parameter. The
            // ?. skips the call when no command is bound.
            _loginBtn.Command?.Execute(null);
        }

        /// <summary>
        /// Pressing Next in the username field moves focus to the password field.
        /// </summary>
        void UserNameEntry_Completed(object sender, EventArgs e)
        {
            (sender as Entry)?.Unfocus();
            _passwordTxt.Focus();
        }

        async void InfoIconClicked()
        {
            await DisplayAlert(LocalizedStrings.Help, LocalizedStrings.UsernameInformationHelp, LocalizedStrings.OK);
        }

        void EyeIconClicked()
        {
            // Each tap switches the password between masked and plain text.
            _passwordTxt.IsPassword = !_passwordTxt.IsPassword;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ImInLoginView = true;
            AnalyticsTracker.Instance.TrackScreenView("Login");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ImInLoginView = false;
        }
    }
}
