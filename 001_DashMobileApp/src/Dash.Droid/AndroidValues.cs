/*
 * String constants for the Android project: app name, package and file-provider identifiers, an
 * app id, and three push-notification entries whose values equal their names.
 */
namespace Dash.Droid
{
    internal static class AndroidValues
    {
        public  const string AppName = "Dash";
        public const string PackageName = "com.briratro.dash";
        public const string FileProviderAuthority = "com.briratro.dash.fileProvider";
        public const string AppId = "YOUR-APP-ID";
        public const string PushNotificationBool = "PushNotificationBool";
        public const string PushNotificationTitle = "PushNotificationTitle";
        public const string PushNotificationBody = "PushNotificationBody";

    }
}
