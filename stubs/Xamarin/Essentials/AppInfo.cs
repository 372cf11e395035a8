// Stand-in for Xamarin.Essentials.AppInfo: the installed app's version and build, as the phone (PhoneState) reports them.
using Phone;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString => PhoneState.AppVersion;

        public static string BuildString => PhoneState.AppBuild;
    }
}
