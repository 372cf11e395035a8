/*
 * Builds a send intent from an Email model and shows it through the system chooser, titled with
 * the subject. Attachments switch the action to send-multiple and are shared as FileProvider
 * content URIs with read permission; HTML bodies are flattened to plain text. CanSendEmail checks
 * separately for an app that handles mailto links.
 */
using System.Linq;
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using Dash.Data.Models;
using Dash.Forms.DependencyServices;
using Plugin.CurrentActivity;

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// Hands an e-mail, with its attachments, to the phone's mail app.
    /// </summary>
    public class DroidEmailComposer : IEmailComposer
    {
        private static Context Context => CrossCurrentActivity.Current.Activity ?? Android.App.Application.Context;

        /// <summary>
        /// Whether the phone has an app that sends e-mail.
        /// </summary>
        public static bool CanSendEmail()
        {
            // A send-to intent on a bare mailto: resolves only to apps that handle e-mail
            // addresses.
            var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:"));
            return intent.ResolveActivity(Context.PackageManager) != null;
        }

        public void ComposeEmail(Email email)
        {
            var context = Context;
            // A null attachment array is treated as no attachments.
            var attachments = email.Attachments ?? new Email.Attachment[0];

            var intent = new Intent(attachments.Length > 0 ? Intent.ActionSendMultiple : Intent.ActionSend);
            // This MIME type steers the chooser towards mail apps.
            intent.SetType("message/rfc822");

            // A null array gives a null comparison, which counts as false, so the extra is left
            // out.
            if (email.To?.Length > 0)
            {
                intent.PutExtra(Intent.ExtraEmail, email.To);
            }

            if (email.Cc?.Length > 0)
            {
                intent.PutExtra(Intent.ExtraCc, email.Cc);
            }

            if (email.Bcc?.Length > 0)
            {
                intent.PutExtra(Intent.ExtraBcc, email.Bcc);
            }

            intent.PutExtra(Intent.ExtraSubject, email.Subject ?? string.Empty);
            // HTML bodies are sent as the text Html.FromHtml produces, so markup is dropped.
            intent.PutExtra(Intent.ExtraText, email.IsHtml
                ? Android.Text.Html.FromHtml(email.Message ?? string.Empty).ToString()
                : email.Message ?? string.Empty);

            if (attachments.Length > 0)
            {
                var uris = attachments
                    .Select(a => (IParcelable)FileProvider.GetUriForFile(context, AndroidValues.FileProviderAuthority, new Java.IO.File(a.FilePath)))
                    .ToList();

                intent.PutParcelableArrayListExtra(Intent.ExtraStream, uris);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            }

            var chooser = Intent.CreateChooser(intent, email.Subject ?? string.Empty);
            // Needed because the context may be the application context, which has no task of its
            // own.
            chooser.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(chooser);
        }
    }
}
