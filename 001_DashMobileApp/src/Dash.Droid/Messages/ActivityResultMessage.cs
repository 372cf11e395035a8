/*
 * Carries an activity's request code, result code and result Intent; Key holds the class name for
 * use as a message name.
 */
using Android.App;
using Android.Content;

namespace Dash.Droid.Messages
{
    public class ActivityResultMessage
    {
        public const string Key = nameof(ActivityResultMessage);

        public int RequestCode { get; set; }

        public Result ResultCode { get; set; }

        public Intent Data { get; set; }
    }
}
