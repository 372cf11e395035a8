using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Dash.Util.Interfaces;

namespace Dash.Util
{
    /// <summary>
    /// Singleton class that acts between Xamarin.Forms views and Firebase. Exists because Firebase exceptions cannot get on the UI stack.
    /// </summary>
    public class AnalyticsTracker
    {
        /// <summary>
        /// May be null. Every tracking and property method then does nothing, so a tracker built
        /// with null acts as a no-op.
        /// </summary>
        private readonly IFirebaseAnalytics _analytics;

        /// <summary>
        /// This constructor is private, so CreateInstance is the only way to build a tracker.
        /// </summary>
        private AnalyticsTracker(IFirebaseAnalytics analytics)
        {
            _analytics = analytics;
        }

        /// <summary>
        /// AnalyticsTracker Instance.
        /// If is null, CreateInstance was not called before trying to track any screen view or event.
        /// </summary>
        public static AnalyticsTracker Instance { get; private set; }

        /// <summary>
        /// Track a screen view for Firebase Analytics.
        /// </summary>
        /// <param name="screenName">Name of the screen.</param>
        /// <param name="callerFilePath">Caller file path.</param>
        public void TrackScreenView(string screenName, [CallerFilePath] string callerFilePath = "")
        {
            // A missing backend or a blank screen name skips tracking silently, and nothing is
            // reported.
            if (_analytics == null || string.IsNullOrWhiteSpace(screenName))
            {
                return;
            }

            // Backend exceptions are reported in the background instead of rethrown, so callers
            // never see them.
            try
            {
                // Remove .cs extension from callerFilePath to obtain screen class name
                var screenClassName = Path.GetFileNameWithoutExtension(callerFilePath);
                // The class name is the caller's file name without folders or extension, e.g.
                // "/src/Views/HomePage.cs" gives "HomePage".
                _analytics.TrackScreenView(screenName, screenClassName);
            }
            catch (Exception e)
            {
                // Attaches the screen name so the report shows which view failed.
                e.Data.Add("screenName", screenName);
                HandleException(e);
            }
        }

        /// <summary>
        /// Track an event for Firebase Analytics.
        /// </summary>
        /// <param name="action">Action.</param>
        /// <param name="value">Value.</param>
        /// <param name="details">Details.</param>
        public void TrackEvent(string action, object value = null, IDictionary<string, object> details = null)
        {
            if (_analytics == null || string.IsNullOrWhiteSpace(action))
            {
                return;
            }

            try
            {
                // The details are copied, so adding "value" never changes the caller's dictionary.
                var attributes = details == null ? new Dictionary<string, object>() : new Dictionary<string, object>(details);

                if (value != null)
                {
                    // Add throws if the details already hold a "value" key. That exception is
                    // caught below and reported.
                    attributes.Add("value", value);
                }

                _analytics.TrackEvent(action, attributes);
            }
            catch (Exception e)
            {
                e.Data.Add("action", action);
                if (value != null)
                {
                    e.Data.Add("value", value);
                }
                HandleException(e);
            }
        }

        /// <summary>
        /// Sets the user identifier for Firebase Analytics.
        /// </summary>
        /// <param name="userId">User identifier.</param>
        public void SetUserId(string userId)
        {
            // This method, SetUserProperty and RemoveCustomUserProperty have no try/catch, so
            // backend exceptions reach the caller.
            _analytics?.SetUserId(userId);
        }

        /// <summary>
        /// Sets the user property for Firebase Analytics.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="value">Value.</param>
        public void SetUserProperty(string name, string value)
        {
            _analytics?.SetUserProperty(name, value);
        }

        /// <summary>
        /// Configures custom user property.
        /// </summary>
        /// <param name="name">Custom user property name.</param>
        /// <param name="valueGetter">Method to get the custom user property.</param>
        public void ConfigureCustomUserProperty(string name, Func<string> valueGetter)
        {
            try
            {
                _analytics?.ConfigureCustomUserProperty(name, valueGetter);
            }
            catch (Exception e)
            {
                e.Data.Add("name", name);
                HandleException(e);
            }
        }

        /// <summary>
        /// Removes a custom user property.
        /// </summary>
        /// <param name="name">Custom user property name.</param>
        public void RemoveCustomUserProperty(string name)
        {
            _analytics?.RemoveCustomUserProperty(name);
        }

        /// <summary>
        /// Needs ExceptionHandler.CreateInstance to have run first, because
        /// ExceptionHandler.Instance is null until then.
        /// </summary>
        static void HandleException(Exception ex)
        {
            ExceptionHandler.Instance.SendInBackground(ex);
        }

        /// <summary>
        /// Each call replaces the shared instance, so later callers of Instance use the new
        /// backend.
        /// </summary>
        public static void CreateInstance(IFirebaseAnalytics firebaseAnalytics)
        {
            Instance = new AnalyticsTracker(firebaseAnalytics);
        }
    }
}
