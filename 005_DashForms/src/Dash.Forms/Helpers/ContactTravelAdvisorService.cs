/*
 * Works out which travel-advisor phone numbers are active right now, lets the user pick one from
 * an action sheet and dials it, and also formats and validates phone numbers.
 * GetActiveTravelAdvisorNumbers reads the cached user's numbers and checks each against the
 * current time in that number's own time zone. CallAdvisorAsync and IsTravelAdvisorChatAvailable
 * both build on that list. CallAdvisorAsync maps the chosen sheet entry back to a number and
 * passes it to CallAsync, which opens a tel: URI. The phone helpers all go through one
 * libphonenumber PhoneNumberUtil and fall back to the US region when none is given.
 */
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Util;
using Dash.Util.Interfaces;
using Dash.Util.Helpers;
using PhoneNumbers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Dash.Forms.Views;
using PhoneNumber = Dash.Data.Models.Dto.PhoneNumber;

namespace Dash.Forms.Helpers
{
    public class ContactTravelAdvisorService
    {
        /// <summary>
        /// Fallback zone for any number whose own time zone is missing or can't be found; it is
        /// resolved once, in the static constructor.
        /// </summary>
        private static readonly TimeZoneInfo _centralTimeZone;

        private const string TELEPHONE_PROTOCOL = "tel:";
        private const string DEFAULT_PHONE_REGION = "US";
        private const string INTERNATIONAL_PHONE_PLUS = "+";
        /// <summary>
        /// Lazily created by Instance without locking.
        /// </summary>
        private static ContactTravelAdvisorService _instance;

        private readonly IDevice _device;
        private readonly PhoneNumberUtil _phoneNumberUtil;
        /// <summary>
        /// Set while CallAdvisorAsync is running, so a second tap returns at once instead of
        /// opening a second action sheet.
        /// </summary>
        private bool _isBusy;

        static ContactTravelAdvisorService()
        {
            _centralTimeZone = TimeZoneInfo.FindSystemTimeZoneById("US/Central");
        }

        public static ContactTravelAdvisorService Instance
        {
            get
            {
                return _instance ?? (_instance = new ContactTravelAdvisorService(DependencyService.Get<IDevice>()));
            }
        }

        private ContactTravelAdvisorService(IDevice device)
        {
            _device = device;
            _phoneNumberUtil = PhoneNumberUtil.GetInstance();
        }

        /// <summary>
        /// Dials only when the number becomes a valid tel: URI and the device is not a simulator.
        /// In every other case it shows a service-unavailable alert with the formatted number, so
        /// the user can still read it.
        /// </summary>
        internal async Task CallAsync(string phoneNumber)
        {
            var telephonyUri = TryCreateTelephonyUri(phoneNumber);
            var isSimulator = _device?.IsSimulator ?? false;
            if (telephonyUri != null && !isSimulator)
            {
                await Launcher.OpenAsync(telephonyUri);
            }
            else
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.ServiceUnavailable + ":" + Environment.NewLine + FormatPhoneNumber(phoneNumber), nameof(CallAsync));
            }
        }

        /// <summary>
        /// Adds the region's country prefix before dialing. The number must not be null, because
        /// InternationalizePhoneNumber calls StartsWith on it.
        /// </summary>
        internal async Task CallAsync(string phoneNumber, string regionCode)
        {
            phoneNumber = InternationalizePhoneNumber(phoneNumber, regionCode);
            await CallAsync(phoneNumber);
        }

        /// <summary>
        /// Builds the list in two passes. First it keeps each number that is not SameAs one already
        /// kept and is IsActive at the current time in its own zone. Then, if any active number has
        /// the title "After Hours", it removes every "Primary" entry. For example, active Primary
        /// and After Hours numbers give back only After Hours.
        /// </summary>
        public static IEnumerable<PhoneNumber> GetActiveTravelAdvisorNumbers()
        {
            var activePhoneNumbers = new List<PhoneNumber>();
            var phoneNumbers = DataCache.Instance.User?.PhoneNumbers?.ToList() ?? new List<PhoneNumber>();
            foreach (var phoneNumber in phoneNumbers)
            {
                // An empty or unknown zone id resolves to the central time zone, so every number
                // is still checked.
                var timeZoneInfo = GetTimezoneInfo(phoneNumber.Timezone);
                var utcNow = DateTime.UtcNow.Trim(TimeSpan.TicksPerMinute);
                var localizedNow = TimeZoneInfo.ConvertTimeFromUtc(utcNow, timeZoneInfo);
                if (!activePhoneNumbers.Any(p => p.SameAs(phoneNumber)) && phoneNumber.IsActive(localizedNow))
                {
                    activePhoneNumbers.Add(phoneNumber);
                }
            }

            if (activePhoneNumbers.Any(p => p.Title == "After Hours"))
            {
                activePhoneNumbers = activePhoneNumbers.Where(p => p.Title != "Primary").ToList();
            }
            return activePhoneNumbers;
        }

        /// <summary>
        /// Returns true straight away when a chat session is already active. Otherwise the user
        /// must have trips, the client must have agent chat enabled, and a "Primary" number must be
        /// active. Because an active After Hours number removes Primary entries, chat is reported
        /// as unavailable during those hours.
        /// </summary>
        public static bool IsTravelAdvisorChatAvailable()
        {
            var chatVisible = ChatPage.IsInitialized && ChatPage.Instance.ViewModel.IsActiveSession;
            if (chatVisible)
            {
                return true;
            }

            var hasTrips = DataCache.Instance?.User?.HasTrips;
            if (hasTrips != true)
            {
                return false;
            }

            var isEnabled = DataCache.Instance?.Client?.EnableAgentChat;
            if (isEnabled != true)
            {
                return false;
            }

            var activeNumbers = GetActiveTravelAdvisorNumbers();
            return activeNumbers.Any(number => string.Equals(number.Title, "Primary"));
        }

        /// <summary>
        /// Lookup failures are reported together with the bad id and are not rethrown, so the
        /// caller always gets a zone back.
        /// </summary>
        private static TimeZoneInfo GetTimezoneInfo(string timezone)
        {
            TimeZoneInfo timeZoneInfo = null;
            try
            {
                if (!string.IsNullOrEmpty(timezone))
                {
                    timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timezone);
                }
            }
            catch (Exception exception) when (exception is TimeZoneNotFoundException || exception is InvalidTimeZoneException)
            {
                exception.Data.Add(nameof(timezone), timezone);
                ExceptionHandler.Instance.SendInBackground(exception);
            }
            return timeZoneInfo ?? _centralTimeZone;
        }

        internal async Task CallAdvisorAsync()
        {
            if (_isBusy)
            {
                return;
            }
            _isBusy = true;

            try
            {
                // Materialised once, so the same array is used both to build the buttons and to
                // match the user's choice.
                var activePhoneNumbers = GetActiveTravelAdvisorNumbers()?.ToArray() ?? new PhoneNumber[] { };
                if (activePhoneNumbers.Any())
                {
                    // Each button reads "LocalizedTitle: formatted number". The selection is
                    // matched back against exactly this text.
                    var phoneButtons = activePhoneNumbers.Select(p => $"{p.LocalizedTitle}: {FormatPhoneNumber(p.Number)}").ToArray();
                    var selected = await AlertAdapter.DisplayActionSheetAsync(LocalizedStrings.TapToCall, LocalizedStrings.Cancel, phoneButtons);
                    // Put colon in title so that its easy to manipulate on API 24 where the SelectedItem Property is wrong.
                    var titleEndIndex = selected?.LastIndexOf(':');
                    // A null selection gives a null index, and null > -1 is false. Text with no
                    // colon gives -1. In both cases nothing is dialed.
                    if (titleEndIndex > -1)
                    {
                        // Splitting at the last colon means a colon inside a title still parses.
                        // "Primary: X" gives the title "Primary" and the number "X" once trimmed.
                        var selectedTitle = selected.Substring(0, titleEndIndex.Value);
                        var selectedNumber = selected.Substring(titleEndIndex.Value + 1).Trim();
                        var selectedPhoneNumber = activePhoneNumbers.FirstOrDefault(p => string.Equals(selectedTitle, p.LocalizedTitle) && string.Equals(selectedNumber, FormatPhoneNumber(p.Number)));
                        if (!string.IsNullOrWhiteSpace(selectedPhoneNumber?.Number))
                        {
                            await CallAsync(selectedPhoneNumber.Number);
                            // Logs the untranslated Title, not the localized one, and only after
                            // the call attempt has finished.
                            AnalyticsTracker.Instance.TrackEvent("called_advisor", selectedPhoneNumber.Title);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Instance.SendInBackground(exception);
            }
            finally
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Returns a tel: URI only for input that parses as a possible number with the US default
        /// region. Spaces, dashes and parentheses are stripped first, so "(555) 010-2000" becomes
        /// "tel:5550102000". Anything that fails gives null.
        /// </summary>
        public Uri TryCreateTelephonyUri(string value)
        {
            if (!string.IsNullOrEmpty(value) && IsPhoneNumber(value))
            {
                var telephonyNumber = value.Replace(" ", string.Empty)
                                           .Replace("-", string.Empty)
                                           .Replace("(", string.Empty)
                                           .Replace(")", string.Empty);
                var uri = TELEPHONE_PROTOCOL + telephonyNumber;
                if (Uri.TryCreate(uri, UriKind.Absolute, out var telephonyUri))
                {
                    return telephonyUri;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans free text with the US default region and returns each match's raw text as it
        /// appears in the input. Null or empty input, or any exception, gives an empty array.
        /// </summary>
        internal string[] FindPhoneNumbers(string value)
        {
            var phoneNumbers = new string[] { };
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    phoneNumbers = _phoneNumberUtil.FindNumbers(value, DEFAULT_PHONE_REGION)
                        .Select(p => p.RawString).ToArray();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Instance.SendInBackground(exception);
            }

            return phoneNumbers;
        }

        public string FormatPhoneNumber(string value)
        {
            return FormatPhoneNumber(value, DEFAULT_PHONE_REGION);
        }

        /// <summary>
        /// Returns the input unchanged when it is empty or can't be parsed. Otherwise it returns
        /// libphonenumber's INTERNATIONAL format, with country code and spaced groups. An empty
        /// region code means US.
        /// </summary>
        public string FormatPhoneNumber(string value, string regionCode)
        {
            if (string.IsNullOrEmpty(regionCode))
            {
                regionCode = DEFAULT_PHONE_REGION;
            }
            var formattedPhoneNumber = value;
            if (!string.IsNullOrEmpty(value))
            {
                var phoneNumber = ParsePhoneNumber(value, regionCode);
                if (phoneNumber != null)
                {
                    formattedPhoneNumber = _phoneNumberUtil.Format(phoneNumber, PhoneNumberFormat.INTERNATIONAL);
                }
            }
            return formattedPhoneNumber;
        }

        /// <summary>
        /// IsPossibleNumber is libphonenumber's length-based plausibility check, not a full
        /// validity check.
        /// </summary>
        internal bool IsPhoneNumber(string value)
        {
            var phoneNumber = ParsePhoneNumber(value, DEFAULT_PHONE_REGION);
            return phoneNumber != null && _phoneNumberUtil.IsPossibleNumber(phoneNumber);
        }

        /// <summary>
        /// Returns null for empty input or a NumberParseException, so callers test for null instead
        /// of catching.
        /// </summary>
        private PhoneNumbers.PhoneNumber ParsePhoneNumber(string value, string regionCode)
        {
            PhoneNumbers.PhoneNumber phoneNumber = null;
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    phoneNumber = _phoneNumberUtil.Parse(value, regionCode);
                }
                catch (NumberParseException)
                {
                    // Intentionally left blank. 
                }
            }
            return phoneNumber;
        }

        /// <summary>
        /// Input that already starts with "+" is returned as is. Otherwise the country code comes
        /// from the region, where GetCountryCodeForRegion gives 0 for an unknown region and so
        /// nothing is added. Without a region, it comes from the text before "(0)", so "44 (0)20…"
        /// gives "44". If the number already starts with that code, only "+" is prepended.
        /// Otherwise "+" and the code are prepended. With region "GB", "20 7946 0000" becomes
        /// "+4420 7946 0000" and then E.164 "+442079460000". If the parse fails, the prefixed
        /// string is returned unformatted.
        /// </summary>
        private string InternationalizePhoneNumber(string phoneNumber, string regionCode)
        {
            var countryCode = string.Empty;
            var result = phoneNumber;
            if (!phoneNumber.StartsWith(INTERNATIONAL_PHONE_PLUS))
            {
                if (!string.IsNullOrEmpty(regionCode))
                {
                    var regionCountryCode = _phoneNumberUtil.GetCountryCodeForRegion(regionCode);
                    if (regionCountryCode > 0)
                    {
                        countryCode = regionCountryCode.ToString();
                    }
                }
                else
                {
                    var startOfZeroIndex = phoneNumber.IndexOf("(0)", StringComparison.OrdinalIgnoreCase);
                    if (startOfZeroIndex > -1)
                    {
                        countryCode = phoneNumber.Substring(0, startOfZeroIndex).Trim();
                    }
                }

                if (!string.IsNullOrEmpty(countryCode))
                {
                    result = phoneNumber.StartsWith(countryCode) ? INTERNATIONAL_PHONE_PLUS + phoneNumber : INTERNATIONAL_PHONE_PLUS + countryCode + phoneNumber;
                    var parsedNumber = ParsePhoneNumber(result, DEFAULT_PHONE_REGION);
                    if (parsedNumber != null)
                    {
                        result = _phoneNumberUtil.Format(parsedNumber, PhoneNumberFormat.E164);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Parses a fixed number on a thread-pool task and throws the result away. The call returns
        /// at once, and any exception is only reported.
        /// </summary>
        public void Initialize()
        {
            Task.Run(() =>
            {
                try
                {
                    ParsePhoneNumber("+15555555555", DEFAULT_PHONE_REGION);
                }
                catch (Exception exception)
                {
                    ExceptionHandler.Instance.SendInBackground(exception);
                }
            });
        }
    }
}
