/*
 * Settings screen whose commands push notification, calendar and language pages. The language list
 * is built once in the constructor: a system-default entry followed by each culture the localizer
 * supports. Choosing an entry stores its LCID, applies the matching culture or the phone's
 * culture, and replaces the root page so the whole UI is rebuilt with the new strings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Dash.Common.Localization;
using Dash.Forms.Helpers;
using Dash.Util.Helpers;
using Xamarin.Forms;
using LocalizedStrings = Dash.Common.Localization.Resources.LocalizedStrings;
using Command = Xamarin.Forms.Command;

namespace Dash.Forms.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        private readonly INavigation _navigation;
        /// <summary>
        /// Kept to map a chosen LCID back to a CultureInfo in ExecuteSetLocalization.
        /// </summary>
        private readonly IEnumerable<CultureInfo> _supportedCultures;
        private readonly IList<SupportedLocalization> _supportedLocalizations;
        private readonly ICommand _setLocalizationCommand;

        public SupportedLocalization CurrentLocalization { get; }
            
        public ICommand OpenEmailNotificationsCommand { get; }

        public ICommand OpenPushNotificationsCommand { get; }

        public ICommand OpenCalendarSubscriptionsCommand { get; }
            
        public ICommand OpenLanguageSelectionPageCommand { get; }

        public SettingsViewModel(INavigation navigation)
        {
            _navigation = navigation;
            _setLocalizationCommand = new Command(ExecuteSetLocalization);
            OpenEmailNotificationsCommand = new Command(ExecuteOpenEmailNotifications);
            OpenPushNotificationsCommand = new Command(ExecuteOpenPushNotifications);
            OpenCalendarSubscriptionsCommand = new Command(ExecuteOpenCalendarSubscriptions);
            OpenLanguageSelectionPageCommand = new Command(ExecuteOpenLanguageSelectionPage);

            _supportedCultures = Localizer.Instance.GetSupportedCultures();
            _supportedLocalizations = _supportedCultures.Select(culture => new SupportedLocalization(culture)).ToList();
            // The system-default entry goes to index 0 so it is listed first in the picker.
            _supportedLocalizations.Insert(0, SupportedLocalization.SystemDefault);

            // A stored LCID of 0 means no preference; otherwise the entry is matched against the
            // localizer's cached culture rather than the stored value, with system default as the
            // fallback. It is computed once and never updated.
            CurrentLocalization = Settings.PreferredLocalizationLcid == 0
                ? SupportedLocalization.SystemDefault
                : _supportedLocalizations.FirstOrDefault(l => l.LCID == Localizer.Instance.CachedCulture.LCID)
                  ?? SupportedLocalization.SystemDefault;
        }

        private async void ExecuteOpenLanguageSelectionPage()
        {
            var languagesPage =
                new Views.PickerPage<SupportedLocalization>(LocalizedStrings.LanguageAndCulture, Navigator.TabIndex.More,
                    _supportedLocalizations,
                            "{0}",
                    new[] { nameof(SupportedLocalization.DisplayName) },
                            _setLocalizationCommand);

            await Navigator.PushPageAsync(_navigation, languagesPage);
        }

        private async void ExecuteOpenEmailNotifications() =>
            await Navigator.PushPageAsync(_navigation,
                new Views.EmailNotificationsPage(LocalizedStrings.EmailNotifications, Navigator.TabIndex.More));

        private async void ExecuteOpenPushNotifications() =>
            await Navigator.PushPageAsync(_navigation,
                new Views.NotificationsPage(LocalizedStrings.PushNotifications, Navigator.TabIndex.More));

        private async void ExecuteOpenCalendarSubscriptions() =>
            await Navigator.PushPageAsync(_navigation,
                new Views.CalendarSubscriptionPage(LocalizedStrings.SharedCalendars, Navigator.TabIndex.More));

        /// <summary>
        /// Handler for the picker's selection; any parameter that is not a SupportedLocalization is
        /// ignored.
        /// </summary>
        private void ExecuteSetLocalization(object parameter)
        {
            var localization = parameter as SupportedLocalization;
            if (localization == null)
            {
                return;
            }

            Settings.PreferredLocalizationLcid = localization.LCID;
            // When no supported culture has the chosen LCID, the phone's culture is applied, while
            // the setting keeps the chosen LCID.
            CultureInfo culture = _supportedCultures.FirstOrDefault(c => c.LCID == localization.LCID) ??
                                  Localizer.Instance.GetPhoneCulture();
            Localizer.Instance.SetCulture(culture);
            RefreshAppUI();
        }

        /// <summary>
        /// Replaces the main page instead of updating the open pages, so every page is recreated in
        /// the new culture and the navigation stack is dropped. Android gets a MainPage wrapped in
        /// a NavigationPage, and other platforms get a new IosTabbedPage; both open on the MyTrip
        /// tab.
        /// </summary>
        private static void RefreshAppUI()
        {
            if (Device.RuntimePlatform == "Android")
            {
                var page = new Views.Navigation.MainPage(Navigator.TabIndex.MyTrip);
                var navPage = new NavigationPage(page);
                Application.Current.MainPage = navPage;
                return;
            }

            App.TabbedPage = new Views.Navigation.IosTabbedPage();
            App.TabbedPage.CurrentPage = App.TabbedPage.Children[Navigator.TabIndex.MyTrip];
            Application.Current.MainPage = App.TabbedPage;
        }
    }
}
