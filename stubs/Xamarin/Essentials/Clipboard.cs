// Stand-in for Xamarin.Essentials.Clipboard: the phone's screen shows the text copied.
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        public static Task SetTextAsync(string value)
        {
            PhoneScreen.Show("clipboard", value ?? string.Empty);
            return Task.CompletedTask;
        }
    }
}
