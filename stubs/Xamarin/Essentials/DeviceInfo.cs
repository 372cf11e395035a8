// Stand-in for Xamarin.Essentials.DeviceInfo: the phone's Android release.
using Phone;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string VersionString => PhoneState.OsVersion;
    }
}
