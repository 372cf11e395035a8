// Stand-in for Xamarin.Essentials.Clipboard: the phone's clipboard holds the text (and the screen shows it).
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        static string text;

        public static bool HasText => !string.IsNullOrEmpty(text);

        public static Task SetTextAsync(string value)
        {
            text = value;
            PhoneScreen.Show("clipboard", value ?? string.Empty);
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(text);
    }
}
