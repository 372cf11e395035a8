/*
 * Chooses which cell template each item in an alerts list gets, and builds the standard alert cell
 * with its bindings. `OnSelectTemplate` returns the no-alerts template for the `Alert.NoAlerts`
 * instance and the decision template for type "STripInvite". Other alerts get the alert template,
 * and items that are not `Alert` get null. The alert cell converts `Alert.Data` into its `Url` and
 * `PhoneNumber` properties. Its two buttons then bind to the cell itself, so their visibility and
 * text follow those converted values rather than the raw alert.
 */
using Dash.Data.Models.Dto;
using Dash.Forms.ValueConverters;
using Dash.Common.Localization.Resources;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using System;
using System.Linq;
using Xamarin.Forms;
using Dash.Util.Values;

namespace Dash.Forms.Views.Templates
{
    public class AlertTemplateSelector : DataTemplateSelector
    {
        private readonly AlertsPageViewModel _viewModel;
        private readonly DataTemplate _alertDataTemplate;
        private readonly DataTemplate _alertDecisionDataTemplate;
        private readonly DataTemplate _noAlertsDataTemplate;
        
        /// <summary>
        /// Each converter wraps one of the static helpers below, or the type description lookup, so
        /// that bindings can call plain functions.
        /// </summary>
        private readonly IValueConverter _urlConverter = new FuncConverter<string, Uri>(TryCreateUri);
        private readonly IValueConverter _notNullConverter = new FuncConverter<Uri, bool>(UriIsNotNull);
        private readonly IValueConverter _stringIsNotNullOrEmptyConverter = new InverseConverter(new StringIsNullOrEmptyConverter());
        private readonly IValueConverter _phoneTextConverter = new FuncConverter<string, string>(GetPhoneButtonText);
        private readonly IValueConverter _phoneConverter = new FuncConverter<string, string>(GetPhoneNumber);
        private readonly IValueConverter _urlButtonTextConverter = new FuncConverter<string, string>(Strings.GetFeatureDescription);

        public AlertTemplateSelector(AlertsPageViewModel viewModel)
        {
            _viewModel = viewModel;
            _alertDataTemplate = new DataTemplate(CreateAlertCell);
            // This template is built from a type, so each decision cell comes from its
            // parameterless constructor; the other two templates use factory methods.
            _alertDecisionDataTemplate = new DataTemplate(typeof(AlertDecisionCell));
            _noAlertsDataTemplate = new DataTemplate(CreateNoAlertCell);
        }
        AlertCell CreateAlertCell()
        {
            var cell = new AlertCell
            {
                BindingContext = _viewModel.AlertsList,
            };

            cell.SetBinding(AlertCell.UrlProperty, nameof(Alert.Data), converter: _urlConverter);
            cell.SetBinding(AlertCell.PhoneNumberProperty, nameof(Alert.Data), converter: _phoneConverter);
            cell.SetBinding(AlertCell.AlertTypeProperty, nameof(Alert.Type));

            // The buttons take the cell as their context, so the bindings below read the cell's
            // converted `Url`, `PhoneNumber` and `AlertType` rather than alert fields.
            cell.UrlButton.BindingContext = cell;
            cell.PhoneNumberButton.BindingContext = cell;

            // The URL button shows only when `TryCreateUri` produced a URI, that is, when `Data`
            // held an absolute URL.
            cell.UrlButton.SetBinding(VisualElement.IsVisibleProperty, $"{nameof(cell.Url)}", converter: _notNullConverter);
            // `GetPhoneNumber` yields an empty string when it finds no number, which hides the
            // phone button.
            cell.PhoneNumberButton.SetBinding(VisualElement.IsVisibleProperty, $"{nameof(cell.PhoneNumber)}", converter: _stringIsNotNullOrEmptyConverter);
            cell.PhoneNumberButton.SetBinding(Button.TextProperty, $"{nameof(cell.PhoneNumber)}", converter: _phoneTextConverter);

            // The URL button's caption comes from the alert type, not from the URL.
            cell.UrlButton.SetBinding(Button.TextProperty, $"{nameof(cell.AlertType)}", converter: _urlButtonTextConverter);

            return cell;
        }
        private static Cell CreateNoAlertCell()
        {
            var layout = new CenteredTextCell
            {
                TextLabel =
                    {
                        Text = LocalizedStrings.NoAlerts
                    }
            };

            layout.View.BackgroundColor = Styles.PearlColor;
            layout.View.VerticalOptions = LayoutOptions.FillAndExpand;
            return layout;
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is Alert alert)
            {
                // This is an identity check, so only the shared `NoAlerts` instance gets the
                // empty-list cell; an equal-looking alert goes on to the type test.
                if (ReferenceEquals(alert, Alert.NoAlerts))
                {
                    return _noAlertsDataTemplate;
                }

                // The match ignores case, so "stripinvite" also gets the decision cell; a null
                // `Type` is not equal and falls to the plain alert template.
                return string.Equals(alert.Type, "STripInvite", StringComparison.OrdinalIgnoreCase)
                    ? _alertDecisionDataTemplate
                    : _alertDataTemplate;
            }
            // Items that are not alerts get no template.
            return null;
        }

        /// <summary>
        /// An empty number gives the generic "Call" caption; otherwise the formatted number is
        /// inserted into the localized call format.
        /// </summary>
        private static string GetPhoneButtonText(string value)
        {
            return string.IsNullOrEmpty(value)
                ? LocalizedStrings.Call
                : string.Format(LocalizedStrings.CallNumberFormat, ContactTravelAdvisorService.Instance.FormatPhoneNumber(value));
        }

        private static bool UriIsNotNull(Uri arg) => arg != null;
        /// <summary>
        /// Returns null when the extracted URL is empty or not absolute; a relative path like
        /// "/trips" fails `UriKind.Absolute` and hides the button.
        /// </summary>
        private static Uri TryCreateUri(string value)
        {
            var url = AlertCell.GetAlertUrl(value);
            return !string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out var uri)
                ? uri
                : null;
        }

        /// <summary>
        /// First accepts the extracted value if it is itself a phone number. Failing that, it takes
        /// the first number found inside the text. It returns an empty string when neither check
        /// passes.
        /// </summary>
        private static string GetPhoneNumber(string value)
        {
            var uri = string.Empty;
            var phone = AlertCell.GetAlertPhoneNumber(value);
            if (ContactTravelAdvisorService.Instance.IsPhoneNumber(phone))
            {
                uri = phone;
            }
            else
            {
                var number = ContactTravelAdvisorService.Instance.FindPhoneNumbers(phone).FirstOrDefault();
                if (ContactTravelAdvisorService.Instance.IsPhoneNumber(number))
                {
                    uri = number;
                }
            }

            return uri;
        }
    }
}
