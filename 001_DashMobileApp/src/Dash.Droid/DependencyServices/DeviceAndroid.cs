/*
 * Android implementation of IDevice that reports app and device details and wraps platform
 * actions: hiding the keyboard, showing toasts, checking whether the activity is finishing, and
 * killing the process. Activity-bound calls go through _context, which re-reads the current
 * activity on every access, so they act on whichever activity is in front when called. DeviceId,
 * Idiom, OsVersion and the other properties with initializers are read once, when the instance is
 * created.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Provider;
using Android.App;
using Android.OS;
using Android.Views.InputMethods;
using Android.Widget;
using Dash.Util.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.CurrentActivity;

namespace Dash.Droid.DependencyServices
{
    public class DeviceAndroid : Java.Lang.Object, IDevice
    {
        static Context _context => CrossCurrentActivity.Current.Activity;

        public string Distribution => "Build";

        public string AppId { get; } = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// Recomputed on each read. A VersionString of 2.3 and a BuildString of 45 give "2.3 Build
        /// (45)".
        /// </summary>
        public string AppVersionName => $"{AppInfo.VersionString} {Distribution} ({AppInfo.BuildString})";

        public string AppVersionNumber { get; } = AppInfo.VersionString;

        /// <summary>
        /// Read at construction, so MainActivity.ContentResolverInstance must already be available
        /// when this object is created.
        /// </summary>
        public string DeviceId { get; } = Settings.Secure.GetString(MainActivity.ContentResolverInstance, Settings.Secure.AndroidId);

        public bool IsSimulator { get; }

        public string Idiom { get; } = Device.Idiom.ToString();

        public string OsVersion { get; } = DeviceInfo.VersionString;

        public void HideKeyboard()
        {
            var imm = _context.GetSystemService("input_method") as InputMethodManager;
            if (imm != null)
            {
                if (_context is Activity activity)
                {
                    // The window token comes from the focused view; with no focused view the token
                    // is null.
                    var view = activity.CurrentFocus;
                    var windowToken = view?.WindowToken;
                    imm.HideSoftInputFromWindow(windowToken, 0);
                }
            }
        }

        public void ShowToast(string message)
        {
            Toast.MakeText(_context, message, ToastLength.Long)?.Show();
        }

        public void SetNotificationCount(int count = 0)
        {
        }

        /// <summary>
        /// Yields an empty string instead of null when there is no external storage directory.
        /// </summary>
        public string StorageDirectoryBasePath => Android.OS.Environment.ExternalStorageDirectory?.AbsolutePath ?? "";

        public bool IsActivityFinishing()
        {
            return _context is Activity activity && activity.IsFinishing;
        }

        public void KillProcess()
        {
            Process.KillProcess(Process.MyPid());
        }

        public Task RefreshWatchDataAsync()
        {
            return Task.CompletedTask;
        }

        public void FinishActivity()
        {
            // Failures are reported to the exception handler and are not passed on to the caller.
            try
            {
                if (_context is MainActivity mainActivity)
                {
                    mainActivity.StartSupportActionMode(mainActivity)?.Finish();
                }
            }
            catch (System.Exception ex)
            {
                Util.ExceptionHandler.Instance.Send(ex);
            }
        }
    }
}
