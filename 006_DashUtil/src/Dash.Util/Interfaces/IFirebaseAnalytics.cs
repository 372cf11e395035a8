/*
 * Analytics calls used by AnalyticsTracker: screen views, events with attributes, user id and user
 * properties.
 */
using System;
using System.Collections.Generic;

namespace Dash.Util.Interfaces
{
    public interface IFirebaseAnalytics
    {
        bool TrackScreenView(string screenName, string screenClassName);
        bool TrackEvent(string action, Dictionary<string, object> details);
        void ConfigureCustomUserProperty(string name, Func<string> valueFactory);
        void RemoveCustomUserProperty(string name);
        void SetUserProperty(string name, string value);
        void SetUserId(string userId);
    }
}
