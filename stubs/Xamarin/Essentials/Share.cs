// Stand-in for Xamarin.Essentials.Share: the phone's share sheet shows the text.
using System;
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static Task RequestAsync(string text)
        {
            if (string.IsNullOrEmpty(text))
                throw new ArgumentNullException(nameof(text));
            PhoneScreen.Show("share", text);
            return Task.CompletedTask;
        }
    }
}
