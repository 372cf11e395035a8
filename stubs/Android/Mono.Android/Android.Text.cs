// Stand-in for Android.Text (+ .Method, .Util) of Mono.Android (not served here): input types, text change
// events, HTML turned into plain text the way Html.fromHtml lays it out, a static layout that wraps text by a
// rough glyph width, movement/transformation methods (markers only) and link detection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Widget;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        NumberVariationPassword = 16,
        TextVariationEmailAddress = 32,
        TextVariationPassword = 128,
        TextVariationVisiblePassword = 144,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class TextPaint : Paint
    {
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    /// <summary>
    /// This holds plain text only; the spans that Android keeps from FromHtml, such as bold or
    /// links, are not kept.
    /// </summary>
    internal sealed class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;

        public SpannedString(string text)
        {
            this.text = text ?? "";
        }

        public int Length() => text.Length;

        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => text.GetEnumerator();

        public override string ToString() => text;
    }

    [Flags]
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63,
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        // Block elements end in a blank line (legacy) or a single line break (compact); tags go, entities are decoded.
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var compact = flags.HasFlag(FromHtmlOptions.ModeCompact);
            var text = source ?? "";
            text = Regex.Replace(text, @"<(script|style)[^>]*>.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<li[^>]*>", "\n• ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</?(p|div|h[1-6]|ul|ol|blockquote)(\s[^>]*)?>", compact ? "\n" : "\n\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]+>", "");
            text = WebUtility.HtmlDecode(text);
            text = Regex.Replace(text, @" *\n *", "\n");
            text = Regex.Replace(text, @"\n{3,}", "\n\n");
            return new SpannedString(text.Trim());
        }
    }

    public abstract class Layout : Java.Lang.Object
    {
        public enum Alignment
        {
            AlignNormal = 0,
            AlignOpposite = 1,
            AlignCenter = 2,
        }

        public abstract int Width { get; }

        public abstract int Height { get; }

        /// <summary>
        /// This draws nothing, whereas Android renders the laid-out lines onto the canvas.
        /// </summary>
        public void Draw(Canvas canvas)
        {
        }
    }

    // Wraps the text at word boundaries within the width, measuring with the paint.
    public class StaticLayout : Layout
    {
        readonly int width;
        readonly int height;

        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            this.width = width;
            var lines = 0;
            foreach (var paragraph in (source ?? "").Split('\n'))
            {
                var line = "";
                lines++;
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && paint.MeasureText(candidate) > width)
                    {
                        lines++;
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                    while (paint.MeasureText(line) > width && line.Length > 1)
                    {
                        var fit = Math.Max(1, (int)(width / Math.Max(1f, paint.MeasureText("x"))));
                        line = line.Substring(Math.Min(fit, line.Length - 1));
                        lines++;
                    }
                }
            }
            // The line height is a fixed 1.17 × TextSize instead of the font's metrics, and align
            // and includepad are not used; with 42 px text, 3 lines at spacing 1 and 0 give ceil(3
            // × 49.14) = 148.
            var lineHeight = paint.TextSize * 1.17f;
            height = (int)Math.Ceiling(lines * lineHeight * spacingmult + Math.Max(0, lines - 1) * spacingadd);
        }

        public override int Width => width;

        public override int Height => height;
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public interface ITransformationMethod
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        static readonly LinkMovementMethod instance = new LinkMovementMethod();

        public static IMovementMethod Instance => instance;
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions
    {
        WebUrls = 1,
        EmailAddresses = 2,
        PhoneNumbers = 4,
        MapAddresses = 8,
        All = 15,
    }

    public static class Linkify
    {
        static readonly Regex Url = new Regex(@"\b(https?://|www\.)\S+", RegexOptions.IgnoreCase);
        static readonly Regex Email = new Regex(@"\b[\w.+-]+@[\w-]+(\.[\w-]+)+\b");
        static readonly Regex PhoneNumber = new Regex(@"\+?\d[\d\s().-]{6,}\d");

        // Whether the text holds links of the kinds asked for (the phone would make them tappable).
        public static bool AddLinks(TextView text, MatchOptions mask)
        {
            // MapAddresses is not looked for here, so a mask of only that bit always gives false.
            var value = text?.Text ?? "";
            return (mask.HasFlag(MatchOptions.WebUrls) && Url.IsMatch(value))
                || (mask.HasFlag(MatchOptions.EmailAddresses) && Email.IsMatch(value))
                || (mask.HasFlag(MatchOptions.PhoneNumbers) && PhoneNumber.IsMatch(value));
        }
    }
}
