// Stand-in for Xamarin.Forms.Keyboard: which soft keyboard an input asks for (the renderer reads it).
namespace Xamarin.Forms
{
    /// <summary>
    /// Forms' Keyboard also offers Keyboard.Telephone; this stub has no such member.
    /// </summary>
    public class Keyboard
    {
        readonly string name;

        internal Keyboard(string name, KeyboardFlags flags = KeyboardFlags.None)
        {
            this.name = name;
            Flags = flags;
        }

        internal KeyboardFlags Flags { get; }

        public static Keyboard Default { get; } = new Keyboard("Default");

        public static Keyboard Chat { get; } = new Keyboard("Chat");

        public static Keyboard Email { get; } = new Keyboard("Email");

        public static Keyboard Numeric { get; } = new Keyboard("Numeric");

        public static Keyboard Plain { get; } = new Keyboard("Plain");

        public static Keyboard Text { get; } = new Keyboard("Text");

        public static Keyboard Url { get; } = new Keyboard("Url");

        public static Keyboard Create(KeyboardFlags flags) => new Keyboard("Custom", flags);

        public override string ToString() => name;
    }
}
