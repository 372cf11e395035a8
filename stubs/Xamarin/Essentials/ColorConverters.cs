// Stand-in for Xamarin.Essentials.ColorConverters: hex strings (#RGB, #ARGB, #RRGGBB, #AARRGGBB) to System.Drawing colours.
using System;
using System.Drawing;
using System.Globalization;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Expands 3 or 4 hex digits by doubling each one, gives 6 digits an opaque FF alpha, and
    /// rejects any other length.
    /// </summary>
    public static class ColorConverters
    {
        public static Color FromHex(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return Color.Empty;
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                var doubled = string.Empty;
                foreach (var c in hex)
                    doubled += new string(c, 2);
                hex = doubled;
            }
            if (hex.Length == 6)
                hex = "FF" + hex;
            if (hex.Length != 8)
                throw new ArgumentException("Not a hex colour: " + hex, nameof(hex));
            return Color.FromArgb(int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }
}
