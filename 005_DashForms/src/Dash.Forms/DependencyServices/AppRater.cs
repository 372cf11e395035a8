/*
 * Decides when to ask the user for an app-store review and hands the request to a platform
 * subclass obtained from DependencyService. ShouldRequestReview checks stored settings: the
 * disabled flag, the last reviewed version and the deferral date. TryRequestReviewAsync can wait
 * first, then checks live conditions such as connectivity, login, trips, alerts and flights,
 * writes a new deferral date and calls the platform RequestReview. All shared state lives in
 * Settings, and the public entry points report exceptions through ExceptionHandler and return
 * false instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Util.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dash.Forms.DependencyServices
{
    public abstract class AppRater
    {
        private static AppRater _instance;
        private readonly IDevice _device = DependencyService.Get<IDevice>();

        private static readonly string _iosAppId = "IOS_APP_STORE_ID";
        private static readonly string _droidAppId = "ANDROID_PACKAGE_NAME";
        
        private static readonly int _daysToDeferReviewsRequestsDefault = 14;
        /// <summary>
        /// Not used inside this class; callers pass it to TryRequestReviewAsync as
        /// delayBeforeRequestAppears.
        /// </summary>
        public static TimeSpan RequestReviewDelay { get; } = TimeSpan.FromSeconds(50); // should be delayed long enough to ensure no concurrency with pending system dialog
        
        /// <summary>
        /// Caches the platform implementation, but if DependencyService yields null the lookup is
        /// repeated on the next access.
        /// </summary>
        public static AppRater Instance => _instance ?? (_instance = DependencyService.Get<AppRater>());

        protected AppRater()
        {
        }

        protected abstract void RequestReview(string id);
        protected abstract void OpenReviewPage(string id);

        /// <summary>
        /// With the base value false, RequestReviewAsync skips the confirmation dialog and calls
        /// RequestReview directly; a subclass overrides this to ask first.
        /// </summary>
        virtual protected bool ShouldDisplayEnjoyingAppPrompt
        {
            get => false;
        }
        
        /// <summary>
        /// Checks stored state only, not live conditions; any exception, such as one from parsing a
        /// malformed version string, is reported and yields false.
        /// </summary>
        public bool ShouldRequestReview()
        {
            bool result = false;
            try
            {
                result = IsAppDueForReviewRequest();
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }

            return result;
        }
        
        public async Task<bool> TryRequestReviewAsync(TimeSpan? delayBeforeRequestAppears = null)
        {
            bool reviewWasRequested = false;
            try
            {
                if (delayBeforeRequestAppears.HasValue)
                {
                    await Task.Delay(delayBeforeRequestAppears.Value);
                }

                // Live conditions are checked before the deferral date, and both must pass.
                // ReviewsDisabled and the reviewed-version check are not consulted on this path.
                bool shouldAttemptReviewRequest = CheckRequestConditionsAsync() && !IsReviewDeferredUntilLater();
                if (shouldAttemptReviewRequest)
                {
                    // The deferral is stored before the request, so it stays in place even if the
                    // user declines the prompt or the request throws.
                    DeferReviewRequests(TimeSpan.FromDays(_daysToDeferReviewsRequestsDefault)); // leaving for 2 weeks allows for apple's approach to delay till a versions have passed
                    await RequestReviewAsync();
                    reviewWasRequested = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            } 

            return reviewWasRequested;
        }
 
        /// <summary>
        /// Returns false when GetAppMarketId throws for an unsupported platform or the platform
        /// call fails; the exception is reported, not rethrown.
        /// </summary>
        public bool OpenReviewPage()
        {
            bool result = true;
            try
            {
                string id = GetAppMarketId();
                OpenReviewPage(id);
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
                result = false;
            }

            return result;
        }

        protected static void DeferReviewRequests()
        {
            DeferReviewRequests(TimeSpan.FromDays(_daysToDeferReviewsRequestsDefault)); // leaving for 2 weeks allows for apple's approach where you can't ask at all if they've done it in the past couple of versions
        }
        
        /// <summary>
        /// Once set, IsAppDueForReviewRequest always returns false, so ShouldRequestReview stays
        /// false; nothing in this class clears the flag.
        /// </summary>
        protected static void DisableReviewRequests()
        {
            Settings.ReviewsDisabled = true;
        }
        
        private async Task RequestReviewAsync()
        {
            bool canSubmitRequest = true;

            // The event is tracked before the prompt, so declined prompts are counted as well.
            AnalyticsTracker.Instance.TrackEvent("request_app_review");

            bool shouldDisplayEnjoyingAppPrompt = ShouldDisplayEnjoyingAppPrompt; 
            if (shouldDisplayEnjoyingAppPrompt)
            {
                canSubmitRequest = await PromptUser_EnjoyingApp();
            }
            
            if (canSubmitRequest)
            {
                string id = GetAppMarketId();
                RequestReview(id);
            }
        }

        private static string GetAppMarketId()
        {
            // Any platform other than iOS or Android throws here; the callers' catch blocks turn
            // that into a false result.
            switch (Device.RuntimePlatform)
            {
               case Device.iOS:
                    return _iosAppId;
                
                case Device.Android:
                    return _droidAppId;
                
                default:
                    throw new InvalidOperationException($"Unable to request review for platform '{Device.RuntimePlatform}'.");
            }
        }
        
        private bool IsAppDueForReviewRequest()
        {
            if (Settings.ReviewsDisabled)
            {
                return false;
            }

            // don't ask on versions we've already asked on. apple reviewer recommendation
            string versionNumber = _device.AppVersionNumber;
            // The version check runs only when both the running and the reviewed version are
            // known; otherwise control falls through to the deferral check.
            if(!(string.IsNullOrEmpty(versionNumber) || string.IsNullOrEmpty(Settings.ReviewedVersion)))
            {
                Version newApp = new Version(versionNumber);
                Version reviewed = new Version(Settings.ReviewedVersion);

                // Only major and minor are compared. With 2.3.0 reviewed, 2.3.1 is skipped but
                // 2.4.0 may be asked. new Version throws on a string with fewer than two parts,
                // such as "2".
                if (newApp.Major == reviewed.Major && newApp.Minor == reviewed.Minor)
                {
                    return false;
                }
            }

            return !IsReviewDeferredUntilLater();
        }
        
        private static bool IsReviewDeferredUntilLater()
        {
            return Settings.NextReviewRequestUtc != null && DateTime.UtcNow < Settings.NextReviewRequestUtc;
        }
        
        private static bool CheckRequestConditionsAsync()
        {
            if (!WebApi.CheckActiveInternetConnection())
            {
                return false;
            }

            if (string.IsNullOrEmpty(Settings.UserToken))
            {
                return false;
            }

            // Also blocks while onboarding is busy, on first launch or first login, while the chat
            // page is showing, and whenever the user token differs from the audit token.
            if (Views.TourPage.OnBoardingPageIsBusy || Settings.IsInitialLaunchForUser || Settings.IsInitialLogin || Views.ChatPage.PageIsVisible || !string.Equals(Settings.UserToken, Settings.AuditUserToken))
            {
                return false;
            }
            
            if (!HasCurrentTrip()) {
                return false;
            }
            
            if (HasUrgentAlerts())
            {
                return false;
            }
            
            return !WillInterruptTraveler();
        }
        
        private static void DeferReviewRequests(TimeSpan timeSpan)
        {
            // Example: deferring 14 days at 15:30 UTC sets the next allowed time to midnight UTC
            // fourteen days later, so the real wait falls between 13 and 14 days.
            DateTime utcNow = DateTime.UtcNow.Date; // rough approximation of reviewer time that will keep things in sync if ClockSync off. Date strips off time, which is what we want.
            Settings.NextReviewRequestUtc = utcNow.Add(timeSpan);
        }

        /// <summary>
        /// An empty version string leaves the previously stored version in place.
        /// </summary>
        protected void MarkCurrentVersionAsReviewed()
        {
            string versionNumber = _device.AppVersionNumber;
            if (!string.IsNullOrEmpty(versionNumber))
            {
                Settings.ReviewedVersion = versionNumber;
            }
        }
        
        private static async Task<bool> PromptUser_EnjoyingApp()
        {
            return await AlertAdapter.DisplayConfirmationAsync(LocalizedStrings.RatingsEnjoyingDashMobile, LocalizedStrings.Yes, LocalizedStrings.No);
        }
        
        private static bool HasCurrentTrip()
        {
            // A trip counts as current when its segment list is non-null, even if that list is
            // empty.
            return DataCache.Instance?.Trips?.CurrentTrip?.Segments != null;
        }
        
        private static bool HasUrgentAlerts()
        {
            // A missing cache, user or alert list is treated as having no alerts.
            Alert[] alerts = DataCache.Instance?.User?.Alerts ?? new Alert[]{};
            // Alerts of these two types count no matter which trip they belong to.
            bool hasTimeSensitiveAlerts = alerts.Any(a => a.Type == "DepGate" || a.Type == "CancelDelay");
            
            bool hasImmediateTripAlerts = false;
            if (DataCache.Instance?.Trips?.CurrentTrip?.Segments != null)
            {
                var currentTrip = DataCache.Instance.Trips.CurrentTrip;
                // An alert matches when it has a trip id and a segment, and its trip id contains
                // an underscore or equals the current trip's id. A matched alert counts only if it
                // points at the position of a flight segment.
                var currentTripAlerts = alerts.Where(a => !string.IsNullOrEmpty(a.TripId) && a.Segment != null && (a.TripId.Contains("_") || a.TripId == currentTrip.TripId));

                // .Any loop protects against trip updates changing/removing original alert positions
                hasImmediateTripAlerts = currentTrip.Segments.Any(s => s.SegmentType == "flight" && currentTripAlerts.Any(c => c.Segment == s.Position));
            }

            return hasTimeSensitiveAlerts || hasImmediateTripAlerts;
        }

        /// <summary>
        /// Called only after HasCurrentTrip has found a non-null cache, so DataCache.Instance is
        /// used here without a null check. Example: for a flight from 10:00 to 13:00 UTC the window
        /// runs from 09:00 to 13:00 inclusive, so 09:15 interrupts and 08:50 does not.
        /// </summary>
        private static bool WillInterruptTraveler()
        {
            bool interruptsTraveler = false;

            var utcNow = DateTime.UtcNow;
            var segments = DataCache.Instance.Trips?.Trips?.SelectMany(t => t.Segments);
            if (segments != null)
            {
                // only disrupt the traveler if they are currently on a plane, or are in the process of taking off/landing
                interruptsTraveler = segments.Any(s => (s.SegmentType == "flight" && s.StartDateUtc.AddHours(-1) <= utcNow && utcNow <= s.EndDateUtc));
            }

            return interruptsTraveler;
        }
    }
}
