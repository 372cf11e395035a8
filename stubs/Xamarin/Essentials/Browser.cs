// Stand-in for Xamarin.Essentials.Browser: the phone's browser opens the URL (shown on the phone's screen).
using System;
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchOptions options) =>
            OpenAsync(new Uri(uri), options);

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            // Launch options are ignored here, and nothing opens; Xamarin.Essentials opens the URI
            // in an in-app or external browser according to LaunchMode.
            PhoneScreen.Show("url", uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; } = BrowserLaunchMode.SystemPreferred;

        public BrowserTitleMode TitleMode { get; set; } = BrowserTitleMode.Default;

        public System.Drawing.Color? PreferredControlColor { get; set; }

        public System.Drawing.Color? PreferredToolbarColor { get; set; }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External,
    }

    public enum BrowserTitleMode
    {
        Default,
        Show,
        Hide,
    }
}
