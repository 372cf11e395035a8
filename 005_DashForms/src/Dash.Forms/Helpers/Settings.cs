/*
 * Exposes typed app settings over the CrossSettings key/value store, reading each value with a
 * fixed default. Writes go through AddOrUpdateValue overloads that also store a "<key>Refresh" UTC
 * timestamp whenever the store reports a change. When UserToken is empty, its getter makes one
 * migration attempt per process from legacy keys. AuditUserToken falls back to UserToken. The
 * reset methods clear tokens and client resource URLs.
 */
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

namespace Dash.Forms.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// 'T' and 'Z' are not format specifiers, so they are copied literally; the timestamps are
        /// built from UtcNow, so the trailing Z matches the value.
        /// </summary>
        private const string DATETIME_FORMAT = "yyyy-MM-ddTHH:mm:ssZ";

        #region Keys

        /// <summary>
        /// Prefixes the client logo keys and is exposed publicly through ResourcePrefix.
        /// </summary>
        private const string RESOURCE_PREFIX = "res_";

        private const string WATCH_PAIRED_KEY = "WatchPaired";
        private static readonly bool WATCH_PAIRED_DEFAULT = false;

        private const string WATCH_APP_INSTALLED_KEY = "WatchAppInstalled";
        private static readonly bool WATCH_APP_INSTALLED_DEFAULT = false;

        private const string IS_INITIAL_LAUNCH_FOR_USER_KEY = "IsInitialLaunchForUser";
        private static readonly bool IS_INITIAL_LAUNCH_FOR_USER_DEFAULT = true;

        private const string IS_INITIAL_LAUNCH_KEY = "IsInitialLogin";
        private static readonly bool IS_INITIAL_LAUNCH_DEFAULT = true;
        /// <summary>
        /// Kept only in memory, so the legacy token lookup runs at most once per process, even when
        /// it finds nothing or throws.
        /// </summary>
        private static bool _attemptedPersistLogin;
        
        private const string USER_TOKEN_KEY = "UserToken";
        private static readonly string USER_TOKEN_DEFAULT = "";
        
        private const string AUDIT_USER_TOKEN_KEY = "AuditUserToken";
        private static readonly string AUDIT_USER_TOKEN_DEFAULT = "";

        /// <summary>
        /// Evaluated once when the class is initialised, so an unset LastPrivacyUrlRefresh reads as
        /// that moment, not the current time.
        /// </summary>
        private static readonly DateTime _lastPrivacyUrlRefreshDefault = DateTime.UtcNow;

        private const string LAST_PRIVACY_URL_REFRESH_KEY = "LastPrivacyUrlRefresh";

        private const string PRIVACY_URL_KEY = "PrivacyUrl";
        private static readonly string PRIVACY_URL_DEFAULT = null;

        private const string CLIENT_LOGO_URL_KEY = RESOURCE_PREFIX + "ClientLogoUrl";
        private static readonly string CLIENT_LOGO_URL_DEFAULT = null;

        private const string CLIENT_LOGO_BUG_URL_KEY = RESOURCE_PREFIX + "ClientLogoBugUrl";
        private static readonly string CLIENT_LOGO_BUG_URL_DEFAULT = null;

        private const string REVIEWS_DISABLED_KEY = "ReviewsDisabled";
        private static readonly bool REVIEWS_DISABLED_DEFAULT = false;

        private const string NEXT_REVIEW_REQUEST_UTC_KEY = "NextReviewRequestUtc";
        /// <summary>
        /// Lies below DateTime.MinValue.Ticks (zero), so the getter turns it into null; the setter
        /// stores it for a null value.
        /// </summary>
        private static readonly long NEXT_REVIEW_REQUEST_UTC_DEFAULT = long.MinValue;

        private const string REVIEWED_VERSION_KEY = "ReviewedVersion";
        private static readonly string REVIEWED_VERSION_DEFAULT = "";

        private const string DEVELOPER_PAGE_ENABLED_KEY = "DeveloperPageEnabled";
        private static readonly bool DEVELOPER_PAGE_ENABLED_DEFAULT = false;

        private const string DEFAULT_CALENDAR_ID_KEY = "DefaultCalendarId";
        private static readonly string DEFAULT_CALENDAR_ID_DEFAULT = "";

        private const string DATABASE_VERSION_KEY = "DatabaseVersion";
        private static readonly string DATABASE_VERSION_DEFAULT = "";

        private const string PREFERRED_LOCALIZATION_LCID_KEY = "PREFERRED_LOCALIZATION_LCID_KEY";
        private static readonly int PREFERRED_LOCALIZATION_LCID_DEFAULT = 0;

        private const string PUSH_NOTIFICATION_TOKEN_KEY = "PushNotificationToken";
        private static readonly string PUSH_NOTIFICATION_TOKEN_DEFAULT = "";
        
        #endregion

        public static string ResourcePrefix => RESOURCE_PREFIX;

        private static ISettings AppSettings => CrossSettings.Current;

        public static bool WatchPaired
        {
            get => AppSettings.GetValueOrDefault(WATCH_PAIRED_KEY, WATCH_PAIRED_DEFAULT);
            set => AddOrUpdateValue(WATCH_PAIRED_KEY, value);
        }

        public static bool WatchAppInstalled
        {
            get => AppSettings.GetValueOrDefault(WATCH_APP_INSTALLED_KEY, WATCH_APP_INSTALLED_DEFAULT);
            set => AddOrUpdateValue(WATCH_APP_INSTALLED_KEY, value);
        }

        public static bool IsInitialLaunchForUser
        {
            get => AppSettings.GetValueOrDefault(IS_INITIAL_LAUNCH_FOR_USER_KEY, IS_INITIAL_LAUNCH_FOR_USER_DEFAULT);
            set => AddOrUpdateValue(IS_INITIAL_LAUNCH_FOR_USER_KEY, value);
        }

        public static bool IsInitialLogin
        {
            get => AppSettings.GetValueOrDefault(IS_INITIAL_LAUNCH_KEY, IS_INITIAL_LAUNCH_DEFAULT);
            set => AddOrUpdateValue(IS_INITIAL_LAUNCH_KEY, value);
        }

        public static string UserToken
        {
            get
            {
                // An empty stored token triggers the legacy lookup only on the first empty read in
                // this process.
                var token = AppSettings.GetValueOrDefault(USER_TOKEN_KEY, USER_TOKEN_DEFAULT);
                if (string.IsNullOrEmpty(token) && !_attemptedPersistLogin)
                {
                    token = RetrieveUserTokenFromPreviousVersions();
                    if (!string.IsNullOrEmpty(token))
                    {
                        // A recovered token is written to the current key, which also stamps its
                        // refresh timestamp, so later reads no longer depend on the legacy keys.
                        AddOrUpdateValue(USER_TOKEN_KEY, token);
                    }
                }
                return token;
            }
            set => AddOrUpdateValue(USER_TOKEN_KEY, value);
        }
        
        
        /// <summary>
        /// Due to a storage location change in Version 4.0, we lose login information on app update in version 4.0.
        /// Here we check if the keys from 3.0 are present to avoid losing login information
        /// </summary>
        private static string RetrieveUserTokenFromPreviousVersions()
        {
            string result = null;

            try
            {
                Console.WriteLine("Dash Mobile: Attempting to persist login from previous version...");
                // Legacy locations differ by platform; on any other platform result stays null and
                // is returned as such.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var dashPrimaryUid = AppSettings.GetValueOrDefault("DashPrimaryUID", "");
                    var currentUid = AppSettings.GetValueOrDefault("CurrentUID", "");
                    
                    // clear older uids
                    AppSettings.Remove("DashPrimaryUID");
                    AppSettings.Remove("CurrentUID");
                    
                    // The primary uid wins unless it is null or whitespace. For example, a primary
                    // of " " and a current of "abc" gives "abc", and two blank values give "".
                    result = Coalesce(dashPrimaryUid, Coalesce(currentUid,""));
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    // Android keeps the legacy value under an empty-string key; it is read and
                    // then removed so it cannot be migrated again.
                    result = AppSettings.GetValueOrDefault(string.Empty, "");
                    AppSettings.Remove(string.Empty);
                }

                var userNotLoggedInMsg = "Dash Mobile: Failed to persist login or user was not logged in on previous version.";
                // Only the log message depends on this check; result is returned unchanged either
                // way.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    userNotLoggedInMsg = "Dash Mobile: Login successfully persisted from previous version.";
                }
                Console.WriteLine(userNotLoggedInMsg);
            }
            catch (Exception e)
            {
                Console.WriteLine("Dash Mobile: Failed to persist login from previous version.\\n" + e.Message);
                // Any failure yields an empty token, so the UserToken getter neither stores nor
                // retries it.
                result = "";
            }

            _attemptedPersistLogin = true;
            return result;
        }

        private static string Coalesce(string a, string b)
        {
            // Null, empty and whitespace-only strings all count as missing.
            return string.IsNullOrWhiteSpace(a) ? b : a;
        }

        public static string AuditUserToken
        {
            get
            {
                // Default to UserToken if AuditUserToken doesn't exist (but AuditUserToken setter should always be called if UserToken is)
                var token = AppSettings.GetValueOrDefault(AUDIT_USER_TOKEN_KEY, AUDIT_USER_TOKEN_DEFAULT);
                // An empty audit token reads UserToken, which may run the one-time legacy
                // migration.
                if (string.IsNullOrEmpty(token))
                {
                    token = UserToken;
                }

                return token;
            }
            set => AddOrUpdateValue(AUDIT_USER_TOKEN_KEY, value);
        }

        public static DateTime LastPrivacyUrlRefresh
        {
            get => AppSettings.GetValueOrDefault(LAST_PRIVACY_URL_REFRESH_KEY, _lastPrivacyUrlRefreshDefault);
            // Writes straight to the store, so this key gets no "Refresh" timestamp, unlike the
            // other setters.
            set => AppSettings.AddOrUpdateValue(LAST_PRIVACY_URL_REFRESH_KEY, value);
        }

        public static string PrivacyUrl
        {
            get => AppSettings.GetValueOrDefault(PRIVACY_URL_KEY, PRIVACY_URL_DEFAULT);
            set => AddOrUpdateValue(PRIVACY_URL_KEY, value);
        }

        public static string ClientLogoUrl
        {
            get => AppSettings.GetValueOrDefault(CLIENT_LOGO_URL_KEY, CLIENT_LOGO_URL_DEFAULT);
            // Private, so only ResetClientSettings writes it, clearing it to null.
            private set => AddOrUpdateValue(CLIENT_LOGO_URL_KEY, value);
        }

        public static string ClientLogoBugUrl
        {
            get => AppSettings.GetValueOrDefault(CLIENT_LOGO_BUG_URL_KEY, CLIENT_LOGO_BUG_URL_DEFAULT);
            private set => AddOrUpdateValue(CLIENT_LOGO_BUG_URL_KEY, value);
        }

        public static bool ReviewsDisabled
        {
            get => AppSettings.GetValueOrDefault(REVIEWS_DISABLED_KEY, REVIEWS_DISABLED_DEFAULT);
            set => AddOrUpdateValue(REVIEWS_DISABLED_KEY, value);
        }

        public static DateTime? NextReviewRequestUtc
        {
            get
            {
                var ticks = AppSettings.GetValueOrDefault(NEXT_REVIEW_REQUEST_UTC_KEY, NEXT_REVIEW_REQUEST_UTC_DEFAULT);

                // Stored ticks outside DateTime's range map to null; anything else is read back as
                // a UTC DateTime.
                return ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks
                    ? (DateTime?) null
                    : new DateTime(ticks, DateTimeKind.Utc);
            }
            set
            {
                // Ticks carry no DateTimeKind, so callers must pass a UTC value; a local time
                // would come back labelled UTC with the same clock reading.
                AddOrUpdateValue(NEXT_REVIEW_REQUEST_UTC_KEY,
                    value.HasValue ? value.GetValueOrDefault().Ticks : NEXT_REVIEW_REQUEST_UTC_DEFAULT);
            }
        }

        public static string ReviewedVersion
        {
            get => AppSettings.GetValueOrDefault(REVIEWED_VERSION_KEY, REVIEWED_VERSION_DEFAULT);
            set => AddOrUpdateValue(REVIEWED_VERSION_KEY, value);
        }

        public static bool DeveloperPageEnabled
        {
            get => AppSettings.GetValueOrDefault(DEVELOPER_PAGE_ENABLED_KEY, DEVELOPER_PAGE_ENABLED_DEFAULT);
            set => AddOrUpdateValue(DEVELOPER_PAGE_ENABLED_KEY, value);
        }

        public static string DefaultCalendarId
        {
            get => AppSettings.GetValueOrDefault(DEFAULT_CALENDAR_ID_KEY, DEFAULT_CALENDAR_ID_DEFAULT);
            set => AddOrUpdateValue(DEFAULT_CALENDAR_ID_KEY, value);
        }

        public static string DatabaseVersion
        {
            get => AppSettings.GetValueOrDefault(DATABASE_VERSION_KEY, DATABASE_VERSION_DEFAULT);
            set => AddOrUpdateValue(DATABASE_VERSION_KEY, value);
        }

        public static int PreferredLocalizationLcid
        {
            get => AppSettings.GetValueOrDefault(PREFERRED_LOCALIZATION_LCID_KEY,
                                                 PREFERRED_LOCALIZATION_LCID_DEFAULT);
            set => AddOrUpdateValue(PREFERRED_LOCALIZATION_LCID_KEY, value);
        }

        public static string PushNotificationToken
        {
            get => AppSettings.GetValueOrDefault(PUSH_NOTIFICATION_TOKEN_KEY, PUSH_NOTIFICATION_TOKEN_DEFAULT);
            set => AddOrUpdateValue(PUSH_NOTIFICATION_TOKEN_KEY, value);
        }
        
        /// <summary>
        /// Not persisted: it starts false on each process start and lives only in memory.
        /// </summary>
        public static bool InvalidatedCacheForLaunch { get; set; } = false;

        /// <summary>
        /// The only public writer. It accepts any key, and every typed setter funnels through this
        /// or one of its private overloads.
        /// </summary>
        public static void AddOrUpdateValue(string key, string value)
        {
            bool valueChanged = AppSettings.AddOrUpdateValue(key, value);
            if (valueChanged)
            {
                AddOrUpdateLastRefreshForKey(key, value);
            }
        }

        private static void AddOrUpdateValue(string key, bool value)
        {
            bool valueChanged = AppSettings.AddOrUpdateValue(key, value);
            if (valueChanged)
            {
                AddOrUpdateLastRefreshForKey(key, value);
            }
        }

        private static void AddOrUpdateValue(string key, long value)
        {
            bool valueChanged = AppSettings.AddOrUpdateValue(key, value);
            if (valueChanged)
            {
                AddOrUpdateLastRefreshForKey(key, value);
            }
        }

        private static void AddOrUpdateValue(string key, int value)
        {
            bool valueChanged = AppSettings.AddOrUpdateValue(key, value);
            if (valueChanged)
            {
                AddOrUpdateLastRefreshForKey(key, value);
            }
        }

        /// <summary>
        /// Writes under the key plus "Refresh". For example, "PrivacyUrl" stamps
        /// "PrivacyUrlRefresh".
        /// </summary>
        private static void AddOrUpdateLastRefreshForKey<T>(string key, T value)
        {
            DateTime? lastRefresh = null;
            // For value-type overloads this is always true. A null string, as in ClientLogoUrl =
            // null, writes a null timestamp instead.
            if (value != null)
            {
                lastRefresh = DateTime.UtcNow;
            }

            AppSettings.AddOrUpdateValue($"{key}Refresh", lastRefresh?.ToString(DATETIME_FORMAT));
        }

        /// <summary>
        /// Clears both tokens to empty strings, each of which stamps a refresh time because the
        /// value is not null. It then drops the legacy empty-key entry, marks the next launch as
        /// initial for the user and clears the client URLs.
        /// </summary>
        public static void ResetUserSettings()
        {
            var resetValue = string.Empty;
            
            AuditUserToken = resetValue;
            UserToken = resetValue;
            // Removes the Android legacy entry, so a later migration attempt on Android finds
            // nothing; the iOS legacy keys are not touched here.
            AppSettings.Remove(string.Empty);
            IsInitialLaunchForUser = true;
            ResetClientSettings();
        }

        public static void ResetClientSettings()
        {
            // Null values make the refresh stamps for these keys null as well.
            ClientLogoUrl = null;
            ClientLogoBugUrl = null;
        }
    }
}
