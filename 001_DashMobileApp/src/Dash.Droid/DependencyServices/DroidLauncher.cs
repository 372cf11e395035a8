using System.Threading.Tasks;
using Android.Content;
using Dash.Droid.DependencyServices;
using Dash.Forms.DependencyServices;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(DroidLauncher))]

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// Opens partner apps, their links and their Google Play pages.
    /// </summary>
    public class DroidLauncher : ILauncher
    {
        private const string PlayStoreAppUrl = "market://details?id=";
        private const string PlayStoreWebUrl = "https://play.google.com/store/apps/details?id=";

        private static Context Context => CrossCurrentActivity.Current.Activity ?? Android.App.Application.Context;

        /// <summary>
        /// Starts the installed app with the package name <paramref name="appUrl"/>; false when it is not installed.
        /// </summary>
        public bool LaunchApp(string appUrl)
        {
            var context = Context;
            // Here appUrl is a package name, not a URL. The result is null when the app is not
            // installed or has no launcher activity.
            var intent = context.PackageManager.GetLaunchIntentForPackage(appUrl);

            if (intent == null)
            {
                return false;
            }

            // The context may be the application context, which needs the new-task flag to start
            // an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
            return true;
        }

        /// <summary>
        /// Opens the URL (a web page or an app's own scheme) in the app that handles it; false when none does.
        /// </summary>
        public Task<bool> OpenUrlAsync(string url)
        {
            return Task.FromResult(StartView(url));
        }

        /// <summary>
        /// Opens the app's page in Google Play, or on the Play website when the store app is missing.
        /// </summary>
        public Task<bool> OpenAppStorePageAsync(string appId)
        {
            if (string.IsNullOrEmpty(appId))
            {
                return Task.FromResult(false);
            }

            // || short-circuits, so the web page is tried only when nothing handles the market:
            // link.
            return Task.FromResult(StartView(PlayStoreAppUrl + appId) || StartView(PlayStoreWebUrl + appId));
        }

        private static bool StartView(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            var context = Context;
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            intent.AddFlags(ActivityFlags.NewTask);

            // Checks for a handler first, because StartActivity throws when no activity matches
            // the intent.
            if (intent.ResolveActivity(context.PackageManager) == null)
            {
                return false;
            }

            context.StartActivity(intent);
            return true;
        }
    }
}
