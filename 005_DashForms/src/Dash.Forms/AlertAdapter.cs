using Dash.Common.Localization.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Util.Interfaces;
using Xamarin.Forms;

namespace Dash.Forms
{
    /// <summary>
    /// This acts as an adapter to the Xamarin.Forms.Page's DisplayAlert method so that we can enforce dismissing the
    /// HeadsUpDisplay before displaying an alert (until the following bug is fixed:
    /// https://bugzilla.xamarin.com/show_bug.cgi?id=33736)
    /// Also, this service handles all exceptions for us.
    /// NOTE:  All alerts must use AlertAdapter.  Do not call DisplayAlert directly.
    /// </summary>
    public static class AlertAdapter
    {
        /// <summary>
        /// Cached after the first non-null lookup; while no IDevice is registered, each access
        /// repeats the DependencyService lookup.
        /// </summary>
        private static IDevice _device;
        private static IDevice Device => _device ??
                                         (_device = DependencyService.Get<IDevice>(DependencyFetchTarget.GlobalInstance));


        /// <summary>
        /// Displays an action sheet.
        /// </summary>
        /// <param name="message">Message to display on the action sheet</param>
        /// <param name="cancel">The label of the button used to cancel the action sheet.</param>
        /// <param name="buttons">an array of strings that represents the action sheet buttons</param>
        /// <returns>A task that contains the label of the user selected buttons</returns>
        public static async Task<string> DisplayActionSheetAsync(string message, string cancel, params string[] buttons)
        {
            // Empty is returned when the activity is finishing or the sheet throws, so it matches
            // none of the button labels a caller compares against.
            string returnValue = string.Empty;
            try
            {
                if (!App.IsActivityFinishing())
                {
                    // Null is passed as the destruction button, so only the cancel label and the
                    // given buttons appear.
                    returnValue = await App.BasePageReference.DisplayActionSheet(message, cancel, null, buttons);
                }
            }
            catch (Exception e)
            {
                // Buttons can still be null if a caller passes null explicitly for the params
                // array.
                var iLen = buttons?.Length ?? 0;
                e.Data.Add("alert button count", iLen);
                if (buttons != null)
                {
                    for (var i = 0; i < iLen; i++)
                    {
                        e.Data.Add($"alert buttons[{i}]", buttons[i]);
                    }
                }
                // The exception is reported and swallowed; callers only ever see the empty result.
                HandleDialogException(e, message, cancel);
            }

            return returnValue;
        }


        /// <summary>
        /// Displays an alert, first HUD.Hidef it's displayed.
        /// </summary>
        /// <param name="message">The message of the alert</param>
        /// <param name="callerMemberName">Name of the method that called this method</param>
        public static Task DisplayAlertAsync(string message, [CallerMemberName] string callerMemberName = "") =>
            DisplayAlertAsync(message, LocalizedStrings.OK, string.Empty, callerMemberName: callerMemberName);


        /// <summary>
        /// Displays an alert, first HUD.Hidef it's displayed.
        /// </summary>
        /// <param name="message">The message of the alert</param>
        /// <param name="cancel">The text to display on the decline/cancel option</param>
        /// <param name="title">The title of the alert</param>
        /// <param name="callerFilePath">The file path that contains the caller to this method</param>
        /// <param name="callerMemberName">Name of the method that called this method</param>
        public static async Task DisplayAlertAsync(string message, string cancel, string title,
            [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            // With both message and title blank, nothing is shown and nothing is reported.
            if (string.IsNullOrWhiteSpace(message) && string.IsNullOrWhiteSpace(title))
            {
                return;
            }
            // A blank cancel label is replaced so the alert always has a button to dismiss it.
            if (string.IsNullOrWhiteSpace(cancel))
            {
                cancel = LocalizedStrings.OK;
            }

            try
            {
                if (!App.IsActivityFinishing())
                {
                    // The HUD is hidden before the alert opens; enforcing this order is why all
                    // alerts must go through this adapter.
                    HeadsUpDisplay.Instance.Hide();
                    await App.BasePageReference.DisplayAlert(title, message, cancel);
                }
            }
            catch (Exception e)
            {
                HandleDialogException(e, message, cancel, title, callerFilePath, callerMemberName);
            }
        }


        /// <summary>
        /// Displays an alert with two buttons (yes/no).
        /// </summary>
        /// <param name="message">The message of the alert</param>
        /// <param name="accept">The text to display on the accept/yes option</param>
        /// <param name="cancel">The text to display on the decline/cancel option</param>
        /// <param name="title">The title of the alert</param>
        /// <param name="callerFilePath">The file path that contains the caller to this method</param>
        /// <param name="callerMemberName">Name of the method that called this method</param>
        /// <returns>Returns true if the accept button is selected</returns>
        public static async Task<bool> DisplayConfirmationAsync(string message, string accept, string cancel, string title = "",
           [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            // False on a finishing activity or on failure, so callers treat both as a decline.
            bool response = false;
            try
            {
                if (!App.IsActivityFinishing())
                {
                    // The dialog is marshalled to the main thread, so this overload can be awaited
                    // from a background thread.
                    response = await RuntimePlatform.InvokeOnMainThreadAsync(async () =>
                         await App.BasePageReference.DisplayAlert(title, message, accept, cancel));
                }
            }
            catch (Exception e)
            {
                // The accept label is recorded here because HandleDialogException has no parameter
                // for it.
                e.Data.Add("alert accept", accept);
                HandleDialogException(e, message, cancel, title, callerFilePath, callerMemberName);
            }

            return response;
        }


        /// <summary>
        /// Displays a small, temporary message.
        /// </summary>
        /// <param name="message">The message we want to display</param>
        /// <param name="callerFilePath">The path/name of the file calling this method</param>
        /// <param name="callerMemberName">The method calling this method</param>
        public static void DisplayToast(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            // When no IDevice is registered or the message is blank, this does nothing and reports
            // nothing.
            if (Device != null && !string.IsNullOrWhiteSpace(message))
            {
                try
                {
                    Device.ShowToast(message);
                }
                catch (Exception e)
                {
                    // A toast has no cancel or title; passing empty strings keeps those keys out
                    // of the report.
                    HandleDialogException(e, message, string.Empty, string.Empty, callerFilePath, callerMemberName);
                }
            }
        }

        /// <summary>Handles the report from sending exceptions.</summary>
        /// <param name="ex">The exception that was sent.</param>
        /// <param name="message" >The alert message.</param>
        /// <param name="cancel" >A cancel message.</param>
        /// <param name="title">The alert title.</param>
        /// <param name="callerFilePath">The path/name of the file from which the method was invoked</param>
        /// <param name="callerMemberName">The calling function where the method was invoked</param>
        private static void HandleDialogException(Exception ex, string message = "", string cancel = "", string title = "",
            [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            var custom = new List<string> { "Alert" };
            // Empty values are left out of the exception data instead of being recorded as blank
            // entries.
            if (!string.IsNullOrEmpty(message))
            {
                ex.Data.Add("alert message", message);
            }
            if (!string.IsNullOrEmpty(cancel))
            {
                ex.Data.Add("alert cancel", cancel);
            }
            if (!string.IsNullOrEmpty(title))
            {
                ex.Data.Add("alert title", title);
            }
            // Reporting runs in the background; no exception reaches the caller of any dialog
            // method.
            ExceptionHandler.Instance.SendInBackground(ex, custom, callerFilePath, callerMemberName);
        }
    }
}
