using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dash.Util.Interfaces;

namespace Dash.Util
{
    /// <summary>
    /// Reports exceptions through IExceptionReporter. With a null or empty API key nothing is sent.
    /// </summary>
    public sealed class ExceptionHandler
    {
        /// <summary>
        /// Method to retrieve the current user information.
        /// </summary>
        readonly Func<IUserInfo> _getUserInfo;
        /// <summary>
        /// Exception reporter, raygun.
        /// </summary>
        readonly IExceptionReporter _exceptionReporter;
        /// <summary>
        /// Device.
        /// </summary>
        readonly IDevice _device;
        ///<summary>
        /// Api key, raygun.
        /// </summary>
        readonly string _apiKey;
        /// <summary>
        /// Screen information.
        /// </summary>
        readonly ScreenInfo _screenInfo;

        /// <summary>
        /// This constructor is private, so CreateInstance is the only way to build a handler.
        /// </summary>
        ExceptionHandler(string apiKey, IExceptionReporter exceptionReporter, ScreenInfo screenInfo, IDevice device, Func<IUserInfo> getUserInfo)
        {
            _apiKey = apiKey;
            _exceptionReporter = exceptionReporter;
            _device = device;
            _getUserInfo = getUserInfo;
            _screenInfo = screenInfo;
        }

        /// <summary>
        /// ExceptionHandler instance.
        /// </summary>
        public static ExceptionHandler Instance { get; private set; }

        /// <summary>
        /// Sends the exception.
        /// </summary>
        /// <param name="ex">Exception.</param>
        /// <param name="callerFilePath">Caller file path, read from the stack frame.</param>
        /// <param name="callerMemberName">Caller member name, read from the stack frame.</param>
        public void Send(Exception ex, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            // A fresh tag list is used for each call because AddDiagnosticData appends to it.
            var tags = new List<string>();
            Send(ex, tags, callerFilePath, callerMemberName);
        }

        /// <summary>
        /// Sends in background.
        /// </summary>
        /// <param name="ex">Ex.</param>
        /// <param name="callerFilePath">Caller file path.</param>
        /// <param name="callerMemberName">Caller member name.</param>
        public void SendInBackground(Exception ex, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            var tags = new List<string>();
            SendInBackground(ex, tags, callerFilePath, callerMemberName);
        }

        /// <summary>
        /// Sends the exception with the provided tags.
        /// </summary>
        /// <param name="ex">Exception.</param>
        /// <param name="tags">Tags for the reporting exception.</param>
        /// <param name="callerFilePath">Caller file path, read from the stack frame.</param>
        /// <param name="callerMemberName">Caller member name, read from the stack frame.</param>
        public void Send(Exception ex, IList<string> tags, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            // Any failure while reporting is caught and written to the console, so reporting never
            // throws back into the caller's catch block.
            try
            {
                WriteToDebugLog(ex);

                // This is checked before _exceptionReporter or _device is used, so a handler
                // created with an empty key needs neither.
                if (string.IsNullOrEmpty(_apiKey))
                {
                    //exceptionReporter is not initialized
                    return;
                }

                // The user is read fresh from _getUserInfo for each report and set on the reporter
                // before sending.
                AddUserInfo();
                // This changes ex.Data and tags in place.
                AddDiagnosticData(ex, callerFilePath, callerMemberName, tags);

                _exceptionReporter.Send(ex, tags);
            }
            catch (Exception e)
            {
                HandleReportingException(e);
            }
        }

        /// <summary>
        /// Sends in background.
        /// </summary>
        /// <param name="ex">Ex.</param>
        /// <param name="tags">Tags.</param>
        /// <param name="caller">Caller.</param>
        /// <param name="callerMemberName">Caller member name.</param>
        public void SendInBackground(Exception ex, IList<string> tags, [CallerFilePath] string caller = "", [CallerMemberName] string callerMemberName = "")
        {
            try
            {
                WriteToDebugLog(ex);

                if (string.IsNullOrEmpty(_apiKey))
                {
                    //exceptionReporter is not initialized
                    return;
                }

                AddUserInfo();
                AddDiagnosticData(ex, caller, callerMemberName, tags);
                // Prepares the exception and tags the same way Send does, then hands them to the
                // reporter's background send.
                _exceptionReporter.SendInBackground(ex, tags);
            }
            catch (Exception e)
            {
                HandleReportingException(e);
            }
        }

        void AddUserInfo()
        {
            // A missing getter or user becomes empty strings rather than null.
            var userInfo = _getUserInfo?.Invoke();
            var email = userInfo?.Email ?? string.Empty;
            var firstName = userInfo?.FirstName ?? string.Empty;
            var lastName = userInfo?.LastName ?? string.Empty;
            var deviceId = _device.DeviceId;

            _exceptionReporter.SetUserInfo(email, firstName, lastName, deviceId);
        }

        /// <summary>
        /// Writes to debug logging.
        /// </summary>
        /// <param name="ex">The exception.</param>
        static void HandleReportingException(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            // The failure goes only to the console and is never passed back to the reporter.
            Console.WriteLine("Failed to send exception: " + ex.Message);
            WriteToDebugLog(ex);
        }

        void AddDiagnosticData(Exception ex, string caller, string callerMemberName, ICollection<string> tags)
        {
            try
            {
                //Distribution
                if (!string.IsNullOrEmpty(_device?.Distribution) && !ex.Data.Contains("distribution"))
                {
                    ex.Data.Add("distribution", _device.Distribution);

                    if (tags != null)
                    {
                        tags.Add(_device.Distribution);
                    }
                }

                //Caller
                if (!string.IsNullOrEmpty(caller) && !ex.Data.Contains("caller"))
                {
                    ex.Data.Add("caller", caller);
                }

                //Caller member name
                if (!string.IsNullOrEmpty(callerMemberName) && !ex.Data.Contains("caller member name"))
                {
                    ex.Data.Add("caller member name", callerMemberName);
                }

                //Screen
                if (_screenInfo != null && !ex.Data.Contains("screen"))
                {
                    // The whole ScreenInfo object is stored. It is marked Serializable.
                    ex.Data.Add("screen", _screenInfo);
                }
            }
            catch (Exception e)
            {
                // A failure here is logged, and the send goes on with whatever data was already
                // added.
                HandleReportingException(e);
            }
        }

        public static void CreateInstance(string apiKey, IExceptionReporter exceptionReporter, ScreenInfo screenInfo, IDevice device, Func<IUserInfo> getUserInfo)
        {
            // Each call replaces the shared instance.
            Instance = new ExceptionHandler(apiKey, exceptionReporter, screenInfo, device, getUserInfo);
        }

        public static void WriteToDebugLog(Exception ex)
        {
            var aex = ex as AggregateException;

            if (aex != null)
            {
                aex.Flatten();
            }
        }
    }
}
