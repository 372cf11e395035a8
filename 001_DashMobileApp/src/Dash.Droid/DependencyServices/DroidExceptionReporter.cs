/*
 * Sends exceptions and user identity to Raygun through RaygunClient.Current, which is captured
 * once in a static field. Every method catches its own exceptions and does nothing when the client
 * is null, so reporting never throws into the caller.
 */
using System;
using System.Collections.Generic;
using Dash.Util.Interfaces;
using Mindscape.Raygun4Net;
using Mindscape.Raygun4Net.Messages;

namespace Dash.Droid.DependencyServices
{
    public class DroidExceptionReporter : IExceptionReporter
    {
        private static readonly RaygunClient _raygunClient = RaygunClient.Current;

        public void SetUserInfo(string email, string firstName, string lastName, string deviceId)
        {
            try
            {
                if (_raygunClient != null)
                {
                    // With an e-mail, the user is identified by it and marked non-anonymous with a
                    // full name. Without one, the device id serves as an anonymous identifier.
                    if (!string.IsNullOrWhiteSpace(email))
                    {
                        _raygunClient.UserInfo = new RaygunIdentifierMessage(email)
                        {
                            IsAnonymous = false,
                            FullName = $"{firstName} {lastName}",
                            UUID = deviceId
                        };
                    }
                    else
                    {
                        _raygunClient.UserInfo = new RaygunIdentifierMessage(deviceId)
                        {
                            IsAnonymous = true,
                            UUID = deviceId
                        };
                    }
                }
            }
            catch (Exception) { }
        }

        public void Send(Exception ex, IList<string> tags)
        {
            try
            {
                // Send reports from the calling thread, while SendInBackground below hands the
                // report off without waiting for it.
                _raygunClient?.Send(ex, tags);
            }
            catch (Exception) { }
        }


        public void SendInBackground(Exception ex, IList<string> tags)
        {
            try
            {
                _raygunClient?.SendInBackground(ex, tags);
            }
            catch (Exception) { }
        }
    }
}
