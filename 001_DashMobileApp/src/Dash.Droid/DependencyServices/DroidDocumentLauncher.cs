using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using AndroidX.Core.Content;
using Dash.Droid.DependencyServices;
using Dash.Forms.DependencyServices;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(DroidDocumentLauncher))]

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// Opens a document the app has saved (an invoice PDF) in the phone's app for that kind of file.
    /// </summary>
    public class DroidDocumentLauncher : IDocumentLauncher
    {
        private const string AnyType = "*/*";

        private static Context Context => CrossCurrentActivity.Current.Activity ?? Android.App.Application.Context;

        /// <summary>
        /// Opens the file at <paramref name="filePath"/>; false when it is missing or no app on the phone opens it.
        /// </summary>
        public Task<bool> OpenDocumentAsync(string fileName, string filePath)
        {
            return Task.FromResult(StartView(fileName, filePath));
        }

        /// <summary>
        /// Android has no quick look of its own: the document opens in its viewer.
        /// </summary>
        public Task<bool> PreviewDocumentAsync(string fileName, string filePath)
        {
            return OpenDocumentAsync(fileName, filePath);
        }

        private static bool StartView(string fileName, string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return false;
            }

            var context = Context;
            // Other apps get a content URI, because file URIs can't be shared on newer Android.
            // The file must lie under a path configured for this authority, or FileProvider
            // throws.
            var uri = FileProvider.GetUriForFile(context, AndroidValues.FileProviderAuthority, new Java.IO.File(filePath));

            var intent = new Intent(Intent.ActionView);
            // The type comes from fileName's extension when given, otherwise from the path's.
            intent.SetDataAndType(uri, GetMimeType(string.IsNullOrEmpty(fileName) ? filePath : fileName));
            // The read grant lets the viewer open the URI. NewTask is needed because the context
            // may be the application context.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);

            if (intent.ResolveActivity(context.PackageManager) == null)
            {
                return false;
            }

            context.StartActivity(intent);
            return true;
        }

        private static string GetMimeType(string fileName)
        {
            var extension = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
            return MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension) ?? AnyType;
        }
    }
}
