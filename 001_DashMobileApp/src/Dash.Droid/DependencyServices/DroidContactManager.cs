/*
 * Starts the system contact picker on e-mail entries and waits for its answer through
 * MessagingCenter, since the result is delivered to the activity rather than here.
 * DisplayController subscribes before starting the picker; OnActivityResult unsubscribes once it
 * sees its own request code, reads the picked row's address and passes it, trimmed, to
 * OnEmailSelected.
 */
using Android.App;
using Android.Content;
using Android.Provider;
using Dash.Droid.DependencyServices;
using Dash.Droid.Messages;
using Dash.Forms.DependencyServices;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(DroidContactManager))]

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// Opens the phone's contacts to pick an e-mail address; the address picked goes to <see cref="OnEmailSelected"/>.
    /// </summary>
    public class DroidContactManager : IContactManager
    {
        /// <summary>
        /// Tells this picker's result apart from other activity results sent through the same
        /// message.
        /// </summary>
        private const int PickEmailRequestCode = 4201;

        public ContactSelectedHandler OnEmailSelected { get; set; }

        public void DisplayController()
        {
            var activity = CrossCurrentActivity.Current.Activity;

            if (activity == null)
            {
                return;
            }

            // MainActivity passes the contact app's answer on as an ActivityResultMessage
            MessagingCenter.Unsubscribe<ActivityResultMessage>(this, ActivityResultMessage.Key);
            // Unsubscribing first means repeated calls leave a single subscription instead of one
            // handler per call.
            MessagingCenter.Subscribe<ActivityResultMessage>(this, ActivityResultMessage.Key, OnActivityResult);

            var intent = new Intent(Intent.ActionPick, ContactsContract.CommonDataKinds.Email.ContentUri);
            activity.StartActivityForResult(intent, PickEmailRequestCode);
        }

        private void OnActivityResult(ActivityResultMessage message)
        {
            // Results for other request codes are ignored and the subscription stays in place for
            // ours.
            if (message.RequestCode != PickEmailRequestCode)
            {
                return;
            }

            MessagingCenter.Unsubscribe<ActivityResultMessage>(this, ActivityResultMessage.Key);

            // A cancelled pick or an answer without a row URI reports nothing.
            if (message.ResultCode != Result.Ok || message.Data?.Data == null)
            {
                return;
            }

            string[] projection = { ContactsContract.CommonDataKinds.Email.Address };

            // A missing activity or resolver yields a null cursor, handled by the check below.
            using (var cursor = CrossCurrentActivity.Current.Activity?.ContentResolver?.Query(message.Data.Data, projection, null, null, null))
            {
                if (cursor == null || !cursor.MoveToFirst())
                {
                    return;
                }

                var email = cursor.GetString(cursor.GetColumnIndex(ContactsContract.CommonDataKinds.Email.Address));

                // A blank address is not reported; others are passed on without surrounding
                // spaces.
                if (!string.IsNullOrWhiteSpace(email))
                {
                    OnEmailSelected?.Invoke(email.Trim());
                }
            }
        }
    }
}
