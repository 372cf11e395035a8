using Android.Content;
using Dash.Droid.DependencyServices;
using Dash.Forms.DependencyServices;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(DroidAppRater))]

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// Sends the user to Dash's page in Google Play to rate it. Android has no review prompt of its own here,
    /// so the user is asked first whether they enjoy the app.
    /// </summary>
    public class DroidAppRater : AppRater
    {
        private const string PlayStoreAppUrl = "market://details?id=";
        private const string PlayStoreWebUrl = "https://play.google.com/store/apps/details?id=";

        private static Context Context => CrossCurrentActivity.Current.Activity ?? Android.App.Application.Context;

        protected override bool ShouldDisplayEnjoyingAppPrompt => true;

        protected override void RequestReview(string id)
        {
            OpenReviewPage(id);
            // The version is marked reviewed as soon as the page opens, whether or not a rating is
            // left.
            MarkCurrentVersionAsReviewed();
        }

        /// <summary>
        /// Opens the app's page in the Play Store app, or on the Play website when the store app is missing.
        /// </summary>
        protected override void OpenReviewPage(string id)
        {
            var context = Context;
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(PlayStoreAppUrl + id));

            // The market: scheme needs the Play Store app. When nothing handles it, the Play
            // website is opened.
            if (intent.ResolveActivity(context.PackageManager) == null)
            {
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(PlayStoreWebUrl + id));
            }

            // NewTask is needed because Context may be the application context rather than an
            // activity.
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }
    }
}
