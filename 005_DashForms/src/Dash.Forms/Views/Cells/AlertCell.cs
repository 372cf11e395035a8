/*
 * Lays out an alert row with a detail line and two hidden action buttons, one opening a link and
 * one placing a call. The detail label binds to the whole alert and shows its Value only when that
 * is non-blank and differs from the Summary. The static helpers split an alert's data into tokens,
 * take the first web or app link as the URL and join the other tokens as the phone number. The
 * buttons act on Url and PhoneNumber, which nothing in this class sets, and nothing here makes the
 * buttons visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    /// <summary>
    /// An alert of the Alerts tab. The alert's data may hold a link and/or a phone number:
    /// <see cref="UrlButton"/> opens the link, <see cref="PhoneNumberButton"/> calls the number.
    /// </summary>
    public class AlertCell : ViewCell
    {
        /// <summary>
        /// Tokens are split on whitespace, semicolons and pipes, e.g. "a;b|c d" gives a, b, c and
        /// d.
        /// </summary>
        private static readonly char[] DataSeparators = { ' ', '\t', '\r', '\n', ';', '|' };

        /// <summary>
        /// Both converters share GetAlertDetail, so the label is visible exactly when it has text.
        /// </summary>
        private static readonly IValueConverter DetailConverter = new FuncConverter<Alert, string>(GetAlertDetail);
        private static readonly IValueConverter HasDetailConverter = new FuncConverter<Alert, bool>(alert => GetAlertDetail(alert) != null);

        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(Uri), typeof(AlertCell));

        public static readonly BindableProperty PhoneNumberProperty =
            BindableProperty.Create(nameof(PhoneNumber), typeof(string), typeof(AlertCell));

        public static readonly BindableProperty AlertTypeProperty =
            BindableProperty.Create(nameof(AlertType), typeof(string), typeof(AlertCell));

        public Uri Url
        {
            get => (Uri)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public string PhoneNumber
        {
            get => (string)GetValue(PhoneNumberProperty);
            set => SetValue(PhoneNumberProperty, value);
        }

        public string AlertType
        {
            get => (string)GetValue(AlertTypeProperty);
            set => SetValue(AlertTypeProperty, value);
        }

        public Button UrlButton { get; }

        public Button PhoneNumberButton { get; }

        public AlertCell()
        {
            var detailLbl = new Label { Style = Styles.BlackSmallLabelStyle, TextColor = Styles.GrayTextColor };

            UrlButton = new Button
            {
                Style = Styles.ActionButtonStyle,
                IsVisible = false,
                Command = new Command(OpenUrlAsync)
            };

            PhoneNumberButton = new Button
            {
                Style = Styles.ActionButtonStyle,
                IsVisible = false,
                Command = new Command(CallPhoneNumberAsync)
            };

            View = AlertCellView.Create(detailLbl, PhoneNumberButton, UrlButton);

            // Binding.SelfPath passes the whole BindingContext alert to the converters, not one
            // property of it.
            detailLbl.SetBinding(Label.TextProperty, Binding.SelfPath, converter: DetailConverter);
            detailLbl.SetBinding(VisualElement.IsVisibleProperty, Binding.SelfPath, converter: HasDetailConverter);
        }

        /// <summary>
        /// The first link (web or app link) in an alert's data.
        /// </summary>
        public static string GetAlertUrl(string data)
        {
            // Returns null when no token parses as an absolute web or app-link URI.
            return SplitData(data).FirstOrDefault(IsLink);
        }

        /// <summary>
        /// What is left of an alert's data once its links are taken out (a "tel:" prefix is dropped).
        /// </summary>
        public static string GetAlertPhoneNumber(string data)
        {
            // E.g. "tel:555 0100;<link>" gives the tokens "tel:555", "0100" and the link. The link
            // is dropped and the prefix removed, which gives "555 0100". A bare "tel:" becomes
            // empty and is discarded.
            var parts = SplitData(data)
                .Where(part => !IsLink(part))
                .Select(part => part.StartsWith("tel:", StringComparison.OrdinalIgnoreCase) ? part.Substring(4) : part)
                .Where(part => part.Length > 0)
                .ToArray();

            // Gives null, not empty text, when nothing is left.
            return parts.Length > 0 ? string.Join(" ", parts) : null;
        }

        private static IEnumerable<string> SplitData(string data)
        {
            return (data ?? string.Empty).Split(DataSeparators, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool IsLink(string value)
        {
            if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
            {
                return false;
            }

            var schemaType = uri.DetermineSchemaType();
            return schemaType == UriHelper.SchemaType.Web || schemaType == UriHelper.SchemaType.DashMobile;
        }

        private static string GetAlertDetail(Alert alert)
        {
            // Null hides the label when there is no alert, the value is blank, or the value equals
            // the summary already shown above it.
            return alert == null || string.IsNullOrWhiteSpace(alert.Value) || string.Equals(alert.Value, alert.Summary)
                ? null
                : alert.Value;
        }

        /// <summary>
        /// Exceptions are caught here because an async void method has no task to carry them back
        /// to the command.
        /// </summary>
        private async void OpenUrlAsync()
        {
            var url = Url;
            if (url == null)
            {
                return;
            }

            try
            {
                // The alert's title goes to the navigator along with the link, or null when the
                // context is not an alert.
                await Navigator.NavigateToUrlAsync(App.AppNavigation, url.OriginalString, (BindingContext as Alert)?.Title);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        private async void CallPhoneNumberAsync()
        {
            var phoneNumber = PhoneNumber;
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return;
            }

            try
            {
                await ContactTravelAdvisorService.Instance.CallAsync(phoneNumber);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }
    }
}
