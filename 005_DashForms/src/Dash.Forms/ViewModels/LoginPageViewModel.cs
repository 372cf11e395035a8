/*
 * Runs the login screen: it binds the entered credentials and exposes login, reset-password and
 * register commands. Login first checks connectivity, then calls WebApi.LoginAsync with the screen
 * scale. On success it stores the user id and resource URLs in Settings, clears cached trips and
 * user, and re-registers push notifications on real devices. It then swaps the application's main
 * page for a platform-specific tabbed root. A rejected login shows the server's message. The
 * loading display is hidden before every alert or page change.
 */
using System;
using System.Windows.Input;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Forms.Views.Navigation;
using Dash.Util;
using Dash.Util.Interfaces;
using Xamarin.Forms;
using static Dash.Common.Localization.Resources.LocalizedStrings;
using Settings = Dash.Forms.Helpers.Settings;

namespace Dash.Forms.ViewModels
{
    public class LoginPageViewModel : BaseViewModel
    {
        private readonly INavigation _navigation;
        private string _username;
        private string _password;
        public LoginPageViewModel(INavigation navigation)
        {
            _navigation = navigation;
            LoginCommand = new Command(NavigateToMainPage);
            ResetPasswordCommand = new Command(NavigateToResetPasswordAsync);
            RegisterCommand = new Command(NavigateToRegisterViewAsync);
        }

        #region Properties
        public ICommand LoginCommand { get; }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        #endregion

        #region Methods
        /// <summary>
        /// The Command does not await this async void handler.
        /// </summary>
        private async void NavigateToMainPage()
        {
            HeadsUpDisplay.Instance.ShowLoadingMessage();

            if (!WebApi.CheckActiveInternetConnection())
            {
                HeadsUpDisplay.Instance.Hide();

                await AlertAdapter.DisplayAlertAsync(ConnectionError, OK, NoInternetAlert);
                return;
            }

            var scale = ScreenHelper.Instance.Scale;
            // The screen scale is sent along with the credentials.
            var response = await WebApi.Instance.LoginAsync(_username, _password, scale);

            if (response.Authenticated)
            {
                try
                {
                    // Both the user token and the audit token take the returned UserId.
                    Settings.UserToken = response.UserId;
                    Settings.AuditUserToken = response.UserId;

                    if (response.Resources?.Length > 0)
                    {
                        foreach (ContentModel content in response.Resources)
                        {
                            // Each resource URL is stored under ResourcePrefix followed by its
                            // key; a key "Terms" is stored under the prefix plus "Terms".
                            Settings.AddOrUpdateValue(Settings.ResourcePrefix + content.Key, content.Url);
                        }
                    }

                    // Clears trips and user so that data cached for an earlier session is not
                    // reused.
                    DataCache.Instance.Trips = null;
                    DataCache.Instance.User = null;

                    // Simulators skip push setup. On devices the old registration is removed
                    // before a new token is extracted and registered.
                    if (!DependencyService.Get<IDevice>().IsSimulator)
                    {
                        await PushNotificationRegistrar.UnregisterDevice();
                        await DependencyService.Get<DependencyServices.IPushNotifications>().ExtractTokenAndRegister();
                    }

                    Page mainPage;
                    // Android waits 150 ms, then wraps MainPage opened on the MyTrip tab. Other
                    // platforms build an IosTabbedPage and keep it in App.TabbedPage.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Navigator.NavigationDelayAsync(150);
                        mainPage = new NavigationPage(new MainPage(Navigator.TabIndex.MyTrip));
                    }
                    else
                    {
                        mainPage = new IosTabbedPage();
                        App.TabbedPage = mainPage as IosTabbedPage;
                    }

                    HeadsUpDisplay.Instance.Hide();
                    // Replacing MainPage swaps the whole page stack, so the login page is gone
                    // after success.
                    Application.Current.MainPage = mainPage;
                }
                catch (Exception e)
                {
                    // Failures after authentication are logged and reported; the user stays on the
                    // login page and sees no alert.
                    Console.WriteLine(e.Message);
                    ExceptionHandler.Instance.SendInBackground(e);
                    HeadsUpDisplay.Instance.Hide();
                }
            }
            else
            {
                HeadsUpDisplay.Instance.Hide();
                // The alert shows the server's message, with the UnableToLogin text formatted with
                // the entered username.
                await AlertAdapter.DisplayAlertAsync(response.Message, OK, string.Format(UnableToLogin, _username));
            }
        }

        #endregion

        #region Actions
        public ICommand ResetPasswordCommand { get; }
        private async void NavigateToResetPasswordAsync()
        {
            await Navigator.PushPageAsync(_navigation, new ResetPasswordPage());
        }

        public ICommand RegisterCommand { get; }
        private async void NavigateToRegisterViewAsync()
        {
            await Navigator.PushPageAsync(_navigation, new RegisterUserPage());
        }

        #endregion
    }
}
