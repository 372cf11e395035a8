/*
 * Logs screen views and events to Firebase Analytics, turning event details into a Bundle and
 * names into the form Firebase accepts. Custom user properties are kept as value factories in a
 * dictionary guarded by a lock; each LogEvent copies them under the lock and re-sends every
 * current value before logging, so properties match the state at the time of the event. Events
 * whose name is empty or becomes null are dropped and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Dash.Util.Interfaces;
using Firebase.Analytics;

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// Sends screen views, events and user properties to Firebase Analytics.
    /// </summary>
    public class DroidFirebaseAnalytics : IFirebaseAnalytics
    {
        /// <summary>
        /// Limit applied to event, parameter and user property names after they are normalised.
        /// </summary>
        private const int MaxNameLength = 40;
        /// <summary>
        /// Limit applied only to string parameter values.
        /// </summary>
        private const int MaxParameterValueLength = 100;

        private readonly FirebaseAnalytics _firebaseAnalytics;
        /// <summary>
        /// Guarded by locking on itself, since properties may be configured while events are being
        /// logged.
        /// </summary>
        private readonly Dictionary<string, Func<string>> _customUserProperties = new Dictionary<string, Func<string>>();

        public DroidFirebaseAnalytics(Context context)
        {
            _firebaseAnalytics = FirebaseAnalytics.GetInstance(context);
        }

        public bool TrackScreenView(string screenName, string screenClassName)
        {
            var parameters = new Bundle();
            parameters.PutString(FirebaseAnalytics.Param.ScreenName, screenName);
            parameters.PutString(FirebaseAnalytics.Param.ScreenClass, screenClassName);

            // Firebase's own screen-view names are used as they are, without passing through
            // ToFirebaseName.
            return LogEvent(FirebaseAnalytics.Event.ScreenView, parameters);
        }

        public bool TrackEvent(string action, Dictionary<string, object> details)
        {
            var parameters = new Bundle();
            // Null details log the event with no parameters.
            foreach (var detail in details ?? new Dictionary<string, object>())
            {
                PutParameter(parameters, ToFirebaseName(detail.Key), detail.Value);
            }

            // A blank action becomes null here, which makes LogEvent return false without logging.
            return LogEvent(ToFirebaseName(action), parameters);
        }

        /// <summary>
        /// A user property whose value is read again before each event is logged.
        /// </summary>
        public void ConfigureCustomUserProperty(string name, Func<string> valueFactory)
        {
            lock (_customUserProperties)
            {
                // Configuring the same name again replaces its factory.
                _customUserProperties[name] = valueFactory;
            }

            // Sent at once as well, so the property has a value before the next event.
            SetUserProperty(name, valueFactory?.Invoke());
        }

        public void RemoveCustomUserProperty(string name)
        {
            lock (_customUserProperties)
            {
                _customUserProperties.Remove(name);
            }

            // A null value clears the property in Firebase.
            SetUserProperty(name, null);
        }

        public void SetUserProperty(string name, string value)
        {
            _firebaseAnalytics.SetUserProperty(ToFirebaseName(name), value);
        }

        public void SetUserId(string userId)
        {
            _firebaseAnalytics.SetUserId(userId);
        }

        private bool LogEvent(string name, Bundle parameters)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            KeyValuePair<string, Func<string>>[] customUserProperties;
            lock (_customUserProperties)
            {
                // A snapshot, so the factories run outside the lock.
                customUserProperties = _customUserProperties.ToArray();
            }

            foreach (var property in customUserProperties)
            {
                // Each factory is invoked afresh for every event; a null factory clears its
                // property.
                SetUserProperty(property.Key, property.Value?.Invoke());
            }

            _firebaseAnalytics.LogEvent(name, parameters);
            return true;
        }

        private static void PutParameter(Bundle parameters, string name, object value)
        {
            switch (value)
            {
                case null:
                    // Null values are left out of the bundle.
                    break;
                case int intValue:
                    // Integers are widened to long and float or decimal to double; decimal can
                    // lose precision in that conversion.
                    parameters.PutLong(name, intValue);
                    break;
                case long longValue:
                    parameters.PutLong(name, longValue);
                    break;
                case float floatValue:
                    parameters.PutDouble(name, floatValue);
                    break;
                case double doubleValue:
                    parameters.PutDouble(name, doubleValue);
                    break;
                case decimal decimalValue:
                    parameters.PutDouble(name, (double)decimalValue);
                    break;
                default:
                    var text = value.ToString();
                    // Example: a 150-character string is cut to its first 100 characters.
                    parameters.PutString(name, text.Length > MaxParameterValueLength ? text.Substring(0, MaxParameterValueLength) : text);
                    break;
            }
        }

        /// <summary>
        /// Firebase names are letters, digits and underscores, start with a letter and are at most 40 long.
        /// </summary>
        private static string ToFirebaseName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            // Every character that is not a letter or digit becomes an underscore: "Add to cart"
            // gives "Add_to_cart".
            var firebaseName = new string(name.Trim().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            if (!char.IsLetter(firebaseName[0]))
            {
                // A name starting with a digit or underscore gets a prefix: "1st step" gives
                // "e_1st_step".
                firebaseName = "e_" + firebaseName;
            }

            // Cut after prefixing, so the prefix counts towards the 40 characters.
            return firebaseName.Length > MaxNameLength ? firebaseName.Substring(0, MaxNameLength) : firebaseName;
        }
    }
}
