// Stand-in for Xamarin.Essentials.FileSystem: the app's private data folder on the phone.
using Phone;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => PhoneState.AppDataDirectory;
    }
}
