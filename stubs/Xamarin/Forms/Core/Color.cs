// Stand-in for Xamarin.Forms.Color: RGBA in 0..1; Color.Default (and default(Color)) means "the platform's own colour".
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color : IEquatable<Color>
    {
        readonly bool hasValue;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
            hasValue = true;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        public Color(double value) : this(value, value, value, 1)
        {
        }

        Color(bool hasValue)
        {
            R = G = B = A = -1;
            this.hasValue = hasValue;
        }

        public double R { get; }

        public double G { get; }

        public double B { get; }

        public double A { get; }

        public bool IsDefault => !hasValue;

        public static Color Default => new Color(false);

        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color DarkGray = FromRgb(0xA9, 0xA9, 0xA9);
        public static readonly Color LightGray = FromRgb(0xD3, 0xD3, 0xD3);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = FromRgb(0xFF, 0xFF, 0xFF);

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);

        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

        // "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" (the "#" may be left out); anything else is Color.Default.
        public static Color FromHex(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return Default;
            hex = hex.Trim().TrimStart('#');
            int Part(int start, int length)
            {
                var text = hex.Substring(start, length);
                if (length == 1)
                    text += text;
                return int.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            try
            {
                switch (hex.Length)
                {
                    case 3: return FromRgb(Part(0, 1), Part(1, 1), Part(2, 1));
                    case 4: return FromRgba(Part(1, 1), Part(2, 1), Part(3, 1), Part(0, 1));
                    case 6: return FromRgb(Part(0, 2), Part(2, 2), Part(4, 2));
                    case 8: return FromRgba(Part(2, 2), Part(4, 2), Part(6, 2), Part(0, 2));
                    default: return Default;
                }
            }
            catch (FormatException)
            {
                return Default;
            }
        }

        /// <summary>
        /// Only the four components are compared, so default(Color), with all 0 and IsDefault true,
        /// differs from Color.Default, with all -1, yet equals new Color(0, 0, 0, 0). Xamarin.Forms
        /// checks the default mode first, so any two default colours are equal there.
        /// </summary>
        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(R, G, B, A);

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        /// <summary>
        /// This gives "#AARRGGBB" or "Default". Xamarin.Forms' Color.ToString gives a bracketed
        /// list of the components instead.
        /// </summary>
        public override string ToString() =>
            IsDefault ? "Default" : string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}",
                (int)Math.Round(A * 255), (int)Math.Round(R * 255), (int)Math.Round(G * 255), (int)Math.Round(B * 255));
    }
}
