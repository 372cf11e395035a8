// Stand-in for Xamarin.Essentials.Connectivity: the phone is always online.
namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// A fixed value here; Essentials reports the device's current network access, so it can
        /// also give None, Local or ConstrainedInternet.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }
}
