/*
 * Backs a diagnostic page that shows the cached user's name and email. It also exposes commands
 * that throw a test exception, show the loading page for five seconds, and open the chat when a
 * connection exists. OnAppearing rereads the user from DataCache each time the page appears, so
 * the fields follow the latest cached user.
 */
using System;
using System.Windows.Input;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Views;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public class DeveloperPageViewModel : BaseViewModel
    {
        private readonly INavigation _navigation;

        private string _activeUserFirstName;
        private string _activeUserLastName;
        private string _activeUserEmail;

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

        public DeveloperPageViewModel(INavigation navigation)
        {
            _navigation = navigation;
            OpenLoadingPageCommand = new Command(ExecuteOpenLoadingPage);
            TestTravelAdvisorChatCommand = new Command(ExecuteTestChat);
        }

        /// <summary>
        /// Static handler, so the command can be created in the field initializer without the
        /// navigation stack.
        /// </summary>
        public ICommand CrashAppCommand { get; } = new Command(ExecuteCrash);

        private static void ExecuteCrash(object obj)
        {
            // Thrown on the command's execute path; nothing in this class catches it.
            throw new Exception("Test exception!");
        }

        public ICommand OpenLoadingPageCommand { get; }

        private async void ExecuteOpenLoadingPage(object obj)
        {
            await LoadingPage.Show(_navigation, TimeSpan.FromSeconds(5));
            // Runs only after the task returned by Show completes.
            await LoadingPage.HideAsync(_navigation);
        }

        public ICommand TestTravelAdvisorChatCommand { get; }

        private async void ExecuteTestChat()
        {
            // Without a connection, shows the alert and does not navigate.
            if (!WebApi.CheckActiveInternetConnection())
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.NoInternetAlert, LocalizedStrings.Dismiss, LocalizedStrings.ServiceUnavailable);
                return;
            }
            await Navigator.NavigateToChat(_navigation, "Developer");
        }

        /// <summary>
        /// A null user, or null fields, become empty strings, so the bound labels clear instead of
        /// keeping earlier values.
        /// </summary>
        private void SetActiveUserInfo(User user)
        {
            ActiveUserFirstName = user?.FirstName ?? "";
            ActiveUserLastName = user?.LastName ?? "";
            ActiveUserEmail = user?.Email ?? "";
        }

        internal void OnAppearing()
        {
            SetActiveUserInfo(DataCache.Instance.User);
        }
    }
}
