// Stand-in for Xamarin.Essentials.Launcher: the phone opens the URI; a tel: URI is dialled, a mailto: one goes to the mail app.
using System;
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            switch (uri.Scheme.ToLowerInvariant())
            {
                case "tel":
                    PhoneScreen.Show("dial", Uri.UnescapeDataString(uri.OriginalString.Substring(uri.Scheme.Length + 1)));
                    break;
                case "mailto":
                    PhoneScreen.Show("email", Uri.UnescapeDataString(uri.OriginalString.Substring(uri.Scheme.Length + 1)));
                    break;
                default:
                    PhoneScreen.Show("url", uri.OriginalString);
                    break;
            }
            return Task.CompletedTask;
        }
    }
}
