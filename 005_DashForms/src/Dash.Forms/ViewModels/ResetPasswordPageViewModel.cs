/*
 * Sends a password-reset request for the entered email after checking that it is non-empty and
 * well formed and that the device is online. On success the server's message is shown and the page
 * is popped; on failure only a non-empty message is shown.
 */
using System.Windows.Input;

using Xamarin.Forms;

using LocalizedStrings = Dash.Common.Localization.Resources.LocalizedStrings;

using Dash.Data;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Util.Helpers;

namespace Dash.Forms.ViewModels
{
	public class ResetPasswordPageViewModel : BaseViewModel
	{
		private readonly INavigation _navigation;

		private string _email;

		public ResetPasswordPageViewModel(INavigation navigation)
		{
			_navigation = navigation;

			ForgotPasswordCommand = new Command(ForgotPasswordAsync);
			PrivacyPolicyCommand = new Command(NavigateToPrivacyPolicy);
		}

		public string Email
		{
			get { return _email; }
			set { SetProperty(ref _email, value); }
		}

		public ICommand ForgotPasswordCommand { get; }

		private async void ForgotPasswordAsync()
		{
			// Tracked before any check, so every tap is counted, including rejected ones.
			AnalyticsTracker.Instance.TrackEvent("reset_password");
			
			// Only null or empty is caught here; whitespace-only input falls through to the format
			// check.
			if (string.IsNullOrEmpty(_email))
			{
				await AlertAdapter.DisplayAlertAsync(string.Format(LocalizedStrings.FieldIsRequiredFormat, LocalizedStrings.EmailAddress));
				return;
			}

		    if (!_email.IsValidEmailAddress())
		    {
		        await AlertAdapter.DisplayAlertAsync(string.Format(LocalizedStrings.InvalidEmailAddressFormat, _email),
		            LocalizedStrings.OK, LocalizedStrings.Error);
		        return;
		    }

		    HeadsUpDisplay.Instance.ShowLoadingMessage();

			if (!WebApi.CheckActiveInternetConnection())
			{
				HeadsUpDisplay.Instance.Hide();
				await AlertAdapter.DisplayAlertAsync(LocalizedStrings.ConnectionError);
				return;
			}

			DataResponse resetPasswordResponse = await WebApi.Instance.ForgotPasswordAsync(_email);

			// Each outcome hides the loading display; a failure with an empty message closes it
			// without any alert.
			if (resetPasswordResponse.Successful)
			{
				HeadsUpDisplay.Instance.Hide();
				await AlertAdapter.DisplayAlertAsync(resetPasswordResponse.Message);
				await _navigation.PopAsync();
			}
			else if (!string.IsNullOrEmpty(resetPasswordResponse.Message))
			{
				HeadsUpDisplay.Instance.Hide();
				await AlertAdapter.DisplayAlertAsync(resetPasswordResponse.Message);
			}
			else
			{
				HeadsUpDisplay.Instance.Hide();
			}
		}

		public ICommand PrivacyPolicyCommand { get; }

		private async void NavigateToPrivacyPolicy() => await Navigator.NavigateToPrivacyPolicyAsync(_navigation);
	}
}
