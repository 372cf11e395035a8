/*
 * Backs a registration form whose bound fields are trimmed, checked locally and sent to the web
 * API to create an account tied to a trip record locator. Once the entered email passes the format
 * check, the text after its last "@" is used to fetch a client summary. That summary decides
 * whether registration is allowed and whether a country of employment must be picked. The pending
 * fetch is kept in a field so validation can wait for it before checking the country rule, and
 * country selection pushes a picker page whose command stores the choice and pops back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Post;
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Util;
using Dash.Util.Helpers;

using LocalizedStrings = global::Dash.Common.Localization.Resources.LocalizedStrings;

namespace Dash.Forms.ViewModels
{
	public class RegisterPageViewModel : BaseViewModel
	{
		private readonly INavigation _navigation;

		private string _password;
		private string _confirmPassword;
		private string _email;
		private string _confirmEmail;
		private string _firstName;
		private string _lastName;
		private string _recordLocator;
		private Country _countryOfEmployment;
		private ClientSummary _clientSummary;
		/// <summary>
		/// Last lookup started by UpdateClientSummaryAsync; it stays null until an email passes the
		/// format check, and ValidateFormAsync awaits it before reading RequireCountryOfEmployment.
		/// </summary>
		private Task<ClientSummary> _getClientTask;

		public RegisterPageViewModel(INavigation navigation)
		{
			_navigation = navigation;

			PrivacyPolicyCommand = new Command(NavigateToPrivacyPolicy);
			RegisterUserCommand = new Command(RegisterUserAsync);
			SelectCountryOfEmploymentCommand = new Command(SelectCountryOfEmployment);
			UpdateClientSummaryCommand = new Command(UpdateClientSummaryAsync);
		}

		public ICommand UpdateClientSummaryCommand { get; }

		public string Password
		{
			get { return _password; }
			set { SetProperty(ref _password, value); }
		}

		public string ConfirmPassword
		{
			get { return _confirmPassword; }
			set { SetProperty(ref _confirmPassword, value); }
		}

		public string Email
		{
			get { return _email; }
			set { SetProperty(ref _email, value); }
		}

		public string ConfirmEmail
		{
			get { return _confirmEmail; }
			set { SetProperty(ref _confirmEmail, value); }
		}

		public string FirstName
		{
			get { return _firstName; }
			set { SetProperty(ref _firstName, value); }
		}

		public string LastName
		{
			get { return _lastName; }
			set { SetProperty(ref _lastName, value); }
		}

		public string RecordLocator
		{
			get { return _recordLocator; }
			set { SetProperty(ref _recordLocator, value); }
		}

		/// <summary>
		/// Private and set without SetProperty, so the setter raises change for
		/// CountryOfEmploymentName, the public value derived from it.
		/// </summary>
		private Country CountryOfEmployment
		{
			get => _countryOfEmployment;
			set
			{
				_countryOfEmployment = value;
				OnPropertyChanged(nameof(CountryOfEmploymentName));
			}
		}

		/// <summary>
		/// Raises change for RequireCountryOfEmployment, because that public flag is computed from
		/// this value.
		/// </summary>
		private ClientSummary Client
		{
			get => _clientSummary;
			set
			{
				_clientSummary = value;
				OnPropertyChanged(nameof(RequireCountryOfEmployment));
			}
		}

		/// <summary>
		/// True only when a client summary was found and it lists at least one country.
		/// </summary>
		public bool RequireCountryOfEmployment => Client != null && Client.Countries.Any();

		/// <summary>
		/// Shows the localized placeholder until a country is chosen, then the country's Name, or
		/// its Code when Name is null.
		/// </summary>
		public string CountryOfEmploymentName => CountryOfEmployment == null ? LocalizedStrings.CountryOfEmployment : CountryOfEmployment.Name ?? CountryOfEmployment.Code;

		public ICommand RegisterUserCommand { get; }

		private async void RegisterUserAsync()
		{
			// Writes the backing fields directly, so no property change is raised; a null email
			// becomes empty, and Email and Username in the request both get the trimmed value.
			_email = _email?.Trim() ?? string.Empty;
			_confirmEmail = _confirmEmail?.Trim();

			HeadsUpDisplay.Instance.ShowLoadingMessage();

			if (!WebApi.CheckActiveInternetConnection())
			{
				HeadsUpDisplay.Instance.Hide();
				await AlertAdapter.DisplayAlertAsync(LocalizedStrings.ConnectionError);
				return;
			}

			// A null Client (no lookup done or none found) lets registration go on; only a summary
			// with EnableRegistration false blocks it.
			if(Client != null && !Client.EnableRegistration)
			{
				HeadsUpDisplay.Instance.Hide();
				await AlertAdapter.DisplayAlertAsync(LocalizedStrings.RegistrationNotEnabledForCompany);
				return;
			}

			HeadsUpDisplay.Instance.ShowLoadingMessage();

			// Null form fields are sent as empty strings, the email doubles as the username, and
			// WorkCountry stays null when no country was picked.
			var model = new RegisterUserModel
			{
				Email = _email ?? string.Empty,
				FirstName = _firstName ?? string.Empty,
				LastName = _lastName ?? string.Empty,
				Password = _password ?? string.Empty,
				TripId = _recordLocator ?? string.Empty,
				Username = _email ?? string.Empty,
				WorkCountry = CountryOfEmployment?.Code
			};

			TextResponse registerUserResponse = await WebApi.Instance.RegisterUserAsync(model, CancellationToken.None);

			HeadsUpDisplay.Instance.Hide();

			// On success the fetched client is cached and the page is popped; the server's message
			// is shown for both success and failure.
			if (registerUserResponse.Success)
			{
				DataCache.Instance.Client = Client;
				AnalyticsTracker.Instance.TrackEvent("sign_up");
				await _navigation.PopAsync();
			}

			await AlertAdapter.DisplayAlertAsync(registerUserResponse.Message);
		}

		public ICommand SelectCountryOfEmploymentCommand { get; }

		/// <summary>
		/// The picker's countries come from a fresh lookup for the current email rather than from
		/// the cached Client.
		/// </summary>
		private async void SelectCountryOfEmployment()
		{
			var onSelectedCommand = new Command(async obj =>
			{
				// A selection that is not a Country is ignored and the picker stays open.
				var country = obj as Country;
				if (country == null)
				{
					return;
				}
				CountryOfEmployment = country;
				await _navigation.PopAsync();
			});
			var client = await GetClientSummaryAsync();
			await DisplayCountryOfEmploymentPickerPageAsync(client, onSelectedCommand);
		}

		/// <summary>
		/// Null or malformed emails skip the lookup, leaving Client at its previous value.
		/// </summary>
		private async void UpdateClientSummaryAsync()
		{
		    if (_email == null || !_email.IsValidEmailAddress())
		    {
		        return;
		    }

		    _getClientTask = GetClientSummaryAsync();
		    Client = await _getClientTask;
		}

		private async Task<ClientSummary> GetClientSummaryAsync()
		{
			int index = _email.LastIndexOf("@", StringComparison.Ordinal);
			string emailTail = _email.Substring(index + 1);
			return await WebApi.Instance.GetClientSummaryAsync(emailTail, ScreenHelper.Instance.Scale, CancellationToken.None);
		}

		private async Task DisplayCountryOfEmploymentPickerPageAsync(ClientSummary clientSummary, ICommand onSelectedCommand)
		{
			// Copied to a list so inserting the default entry does not change the summary's own
			// collection.
			var countries = clientSummary.Countries.ToList();
			// Prepends an entry labelled "Default: " plus the matching country's DisplayName, or
			// the raw code when none matches; picking it sets WorkCountry to the default code.
			if (!string.IsNullOrEmpty(clientSummary.DefaultCountryCode))
			{
				Country defaultCountry = countries.FirstOrDefault(c => c.Code == clientSummary.DefaultCountryCode);
				var defaultCountryValue = $"{LocalizedStrings.Default}: {(defaultCountry?.DisplayName ?? clientSummary.DefaultCountryCode)}";
				countries.Insert(0, new Country(clientSummary.DefaultCountryCode, defaultCountryValue));
			}
			var pickerPage = new PickerPage<Country>(LocalizedStrings.CountryOfEmployment, Navigator.TabIndex.More, countries, "{0}", new[] { nameof(Country.DisplayName) }, onSelectedCommand);
			HeadsUpDisplay.Instance.Hide();
			await Navigator.PushPageAsync(_navigation, pickerPage);
		}

		/// <summary>
		/// Validates the form, then passes a DataAuditRequest with the entered names, email and
		/// locator to the caller's command; a null command means nothing runs after validation.
		/// </summary>
		internal ICommand CreateRegistrationCommand(Command auditedOperationCommand)
		{
			RegistrationCommand = new Command(async () =>
			{
				var validForm = await ValidateFormAsync();
				if (!validForm)
				{
					return;
				}

				var eventData = new DataAuditRequest(Data.Models.DataAudit.EventId.PPRegister, FirstName, LastName, Email, RecordLocator);
				auditedOperationCommand?.Execute(eventData);
			});
			return RegistrationCommand;
		}

		/// <summary>
		/// Gathers every failure instead of stopping at the first, then shows them as one bulleted
		/// alert; a missing first name plus mismatched passwords gives two bullets.
		/// </summary>
		private async Task<bool> ValidateFormAsync()
		{
			var formIsValid = true;
			var validationMessages = new List<string>();
			ValidateRequiredField(Email, LocalizedStrings.EmailAddress, validationMessages);
			ValidateRequiredField(ConfirmEmail, LocalizedStrings.ConfirmEmail, validationMessages);
			ValidateRequiredField(Password, LocalizedStrings.Password, validationMessages);
			ValidateRequiredField(ConfirmPassword, LocalizedStrings.ConfirmPassword, validationMessages);
			ValidateRequiredField(FirstName, LocalizedStrings.FirstName, validationMessages);
			ValidateRequiredField(LastName, LocalizedStrings.LastName, validationMessages);
			ValidateRequiredField(RecordLocator, LocalizedStrings.RecordLocator, validationMessages);
			ValidateConfirmationFields(Email, ConfirmEmail, LocalizedStrings.EmailAddress, LocalizedStrings.ConfirmEmail, validationMessages);
			ValidateConfirmationFields(Password, ConfirmPassword, LocalizedStrings.Password, LocalizedStrings.ConfirmPassword, validationMessages);
            // The format is checked only for non-blank emails, since a blank one is already
            // reported as required.
            if (!string.IsNullOrWhiteSpace(Email) && !Email.IsValidEmailAddress())
		    {
				validationMessages.Add(string.Format(LocalizedStrings.InvalidEmailAddressFormat, Email));
			}
			// Waits for the client lookup started from the email so the country requirement below
			// reflects it.
			if(_getClientTask != null)
			{
				await _getClientTask;
			}
			if (RequireCountryOfEmployment && CountryOfEmployment == null)
			{
				validationMessages.Add(string.Format(LocalizedStrings.FieldIsRequiredFormat, LocalizedStrings.CountryOfEmployment));
			}
			if (validationMessages.Any())
			{
				formIsValid = false;
				string displayText = $"• {string.Join($"{Environment.NewLine}• ", validationMessages.ToArray())}";
				await AlertAdapter.DisplayAlertAsync(displayText, LocalizedStrings.Dismiss);
			}

			return formIsValid;
		}

		private static void ValidateRequiredField(string value, string name, ICollection<string> validationMessages)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				validationMessages.Add(string.Format(LocalizedStrings.FieldIsRequiredFormat, name));
			}
		}

		private static void ValidateConfirmationFields(
			string value1,
			string value2,
			string name1,
			string name2,
			ICollection<string> validationMessages)
		{
			if (!string.Equals(value1, value2, StringComparison.Ordinal))
			{
				validationMessages.Add(string.Format(LocalizedStrings.FieldsMustMatchFormat, name1, name2));
			}
		}

		public ICommand PrivacyPolicyCommand { get; }

		private async void NavigateToPrivacyPolicy() => await Navigator.NavigateToPrivacyPolicyAsync(_navigation);

		/// <summary>
		/// Assigned only by CreateRegistrationCommand.
		/// </summary>
		private ICommand RegistrationCommand { get; set; }
	}
}
