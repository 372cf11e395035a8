// Stand-in for Android.Graphics (+ .Drawables) and Android.Util of Mono.Android (not served here): colours,
// typefaces, paints that measure text roughly, bitmaps that know only their size (read from the app's
// Resources/drawable/*.png), and the phone's display (1080×1920 pixels at density 3).
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Graphics
{
    public readonly struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public byte A => (byte)((argb >> 24) & 0xff);

        public byte R => (byte)((argb >> 16) & 0xff);

        public byte G => (byte)((argb >> 8) & 0xff);

        public byte B => (byte)(argb & 0xff);

        public int ToArgb() => argb;

        public static Color White => new Color(unchecked((int)0xffffffff));

        public static Color Black => new Color(unchecked((int)0xff000000));

        public static Color Transparent => new Color(0);

        public static implicit operator int(Color color) => color.argb;

        public override string ToString() => "#" + ((uint)argb).ToString("x8");
    }

    public sealed class Canvas : Java.Lang.Object
    {
    }

    public class Paint : Java.Lang.Object
    {
        public float TextSize { get; set; } = 42f;

        /// <summary>
        /// MeasureText uses only TextSize, so the typeface set here changes no width, whereas on
        /// Android the measured width depends on the font.
        /// </summary>
        public Typeface Typeface { get; set; }

        // Roughly: an average glyph is half as wide as the text is tall.
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.5f;
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public sealed class Typeface : Java.Lang.Object
    {
        Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        internal string FamilyName { get; }

        public TypefaceStyle Style { get; }

        public static Typeface Create(string familyName, [GeneratedEnum] TypefaceStyle style) => new Typeface(familyName, style);
    }

    public sealed class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    // A decoded image: only its size and where it came from.
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(string name, int width, int height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        internal string Name { get; }

        public int Width { get; }

        public int Height { get; }

        // The app's drawable of that id, or null when the app has none.
        internal static Bitmap FromResource(int resId)
        {
            var name = AppPackage.GetName("Drawable", resId);
            return name == null ? null : FromDrawableName(name);
        }

        internal static Bitmap FromDrawableName(string name)
        {
            // Only a .png file is looked for, and its width and height are read as big-endian ints
            // at byte offsets 16 and 20, where PNG keeps them, with no check of the signature;
            // Android would decode the image itself.
            var file = AppPackage.ResourceFile("drawable", name, ".png");
            if (file == null)
                return null;
            var header = new byte[24];
            using (var stream = File.OpenRead(file))
                stream.ReadExactly(header, 0, header.Length);
            int Read(int at) => (header[at] << 24) | (header[at + 1] << 16) | (header[at + 2] << 8) | header[at + 3];
            return new Bitmap(name, Read(16), Read(20));
        }
    }
}

namespace Android.Graphics
{
    // Decodes only the size of PNG, GIF and JPEG images; anything else is not an image (null), as on Android.
    public static class BitmapFactory
    {
        /// <summary>
        /// The Resources argument is ignored and the size is the file's own, whereas Android scales
        /// an image from drawable/ by the screen density, which would be ×3 on the 480 dpi display
        /// below.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => Bitmap.FromResource(id);

        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null)
                return null;
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return Decode(copy.ToArray());
            }
        }

        public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.Run(() => DecodeStream(stream));

        /// <summary>
        /// Android also decodes BMP and WebP images, which give null here.
        /// </summary>
        static Bitmap Decode(byte[] data)
        {
            int Big(int at, int count)
            {
                var value = 0;
                for (var i = 0; i < count; i++)
                    value = (value << 8) | data[at + i];
                return value;
            }

            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
                return new Bitmap("(png)", Big(16, 4), Big(20, 4));
            if (data.Length >= 10 && data[0] == (byte)'G' && data[1] == (byte)'I' && data[2] == (byte)'F')
                return new Bitmap("(gif)", data[6] | (data[7] << 8), data[8] | (data[9] << 8));
            if (data.Length >= 4 && data[0] == 0xff && data[1] == 0xd8)
            {
                var at = 2;
                while (at + 9 < data.Length && data[at] == 0xff)
                {
                    var marker = data[at + 1];
                    var length = Big(at + 2, 2);
                    if (marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc)
                        return new Bitmap("(jpeg)", Big(at + 7, 2), Big(at + 5, 2));
                    at += 2 + length;
                }
            }
            return null;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; private set; } = new Rect();

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);

        public virtual ConstantState GetConstantState() => null;

        public abstract class ConstantState : Java.Lang.Object
        {
            public abstract Drawable NewDrawable();

            public virtual Drawable NewDrawable(Resources res) => NewDrawable();
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public BitmapDrawable(Resources res, Bitmap bitmap)
            : this(bitmap)
        {
        }

        public Bitmap Bitmap { get; }

        public override int IntrinsicWidth => Bitmap?.Width ?? -1;

        public override int IntrinsicHeight => Bitmap?.Height ?? -1;

        public override ConstantState GetConstantState() => new BitmapState(Bitmap);

        sealed class BitmapState : ConstantState
        {
            readonly Bitmap bitmap;

            public BitmapState(Bitmap bitmap)
            {
                this.bitmap = bitmap;
            }

            public override Drawable NewDrawable() => new BitmapDrawable(bitmap);
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5,
    }

    public sealed class DisplayMetrics : Java.Lang.Object
    {
        // The phone's screen: 1080×1920 pixels, xxhdpi.
        internal static readonly DisplayMetrics Phone = new DisplayMetrics
        {
            Density = 3f,
            ScaledDensity = 3f,
            DensityDpi = 480,
            WidthPixels = 1080,
            HeightPixels = 1920,
        };

        public float Density { get; set; }

        public float ScaledDensity { get; set; }

        public int DensityDpi { get; set; }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }
    }
}
