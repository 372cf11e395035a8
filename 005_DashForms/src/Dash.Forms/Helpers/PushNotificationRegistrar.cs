/*
 * Sends the device's push token to the web API or clears it there, creating the API instance first
 * if none exists. Both methods return false when the instance still cannot be created or any
 * exception occurs, after reporting that exception. A successful call returns whatever
 * SetPushToken reports.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Util;

namespace Dash.Forms.Helpers
{
    public static class PushNotificationRegistrar
    {
        /// <returns>Indicates whether the device was successfully registered</returns>
        public static async Task<bool> RegisterDevice(string registrationId)
        {
            try
            {
                // Lazy setup so registration can run before the rest of the app has created the
                // API client.
                if (WebApi.Instance == null)
                {
                    App.InitializeWebApi();
                }

                // Stays false when initialization did not produce an instance, and then the token
                // call is skipped.
                var registrationSuccessful = WebApi.Instance != null;
                if (registrationSuccessful)
                {
                    // Response not dependent on result so just cancellationToken.None
                    registrationSuccessful =
                        await WebApi.Instance.SetPushToken(registrationId, CancellationToken.None);
                }

                return registrationSuccessful;
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
                return false;
            }
        }

        /// <summary>
        /// Unregisters by sending an empty token through the same SetPushToken call used for
        /// registration.
        /// </summary>
        public static async Task<bool> UnregisterDevice()
        {
            try
            {
                if (WebApi.Instance == null)
                {
                    App.InitializeWebApi();
                }

                var registrationSuccessful = WebApi.Instance != null;
                if (registrationSuccessful)
                {
                    // cancellationToken as None because we don't care about the response, and we don't want to wait for it
                    registrationSuccessful =
                        await WebApi.Instance.SetPushToken(string.Empty, CancellationToken.None);
                }

                return registrationSuccessful;
            }
            catch (Exception e)
            {
                // Reporting is null-conditional here, so a missing exception handler still leads
                // to a false return.
                ExceptionHandler.Instance?.SendInBackground(e);
                return false;
            }
        }
    }
}
