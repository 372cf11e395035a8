// Stand-in for Android.Widget of Mono.Android (not served here): text views that keep their text, hint, colours,
// line settings and listeners; image views that keep their drawable; layouts; toasts (shown on
// Phone.PhoneScreen). Nothing is drawn.
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Phone;

namespace Android.Widget
{
    public interface ICheckable
    {
        bool Checked { get; set; }

        void Toggle();
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }
    }

    public class TextView : View
    {
        Java.Lang.ICharSequence text = new Java.Lang.String("");
        int maxLines = -1;
        readonly Drawable[] compoundDrawables = new Drawable[4];

        public TextView(Context context)
            : base(context)
        {
            Paint.TextSize = 14 * DisplayMetrics.Phone.ScaledDensity;
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, [GeneratedEnum] ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => text.ToString();
            set => SetText(new Java.Lang.String(value), BufferType.Normal);
        }

        public void SetText(Java.Lang.ICharSequence value, BufferType type)
        {
            var before = text.Length();
            text = value ?? new Java.Lang.String("");
            TextChanged?.Invoke(this, new TextChangedEventArgs(text.ToString(), 0, before, text.Length()));
        }

        public string Hint { get; set; }

        public TextPaint Paint { get; } = new TextPaint();

        public float TextSize => Paint.TextSize;

        public void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size)
        {
            var metrics = DisplayMetrics.Phone;
            Paint.TextSize = unit == ComplexUnitType.Dip ? size * metrics.Density
                : unit == ComplexUnitType.Sp ? size * metrics.ScaledDensity
                : size;
        }

        public int MaxLines => maxLines;

        public void SetMaxLines(int value) => maxLines = value;

        public void SetSingleLine(bool singleLine) => maxLines = singleLine ? 1 : int.MaxValue;

        public float LineSpacingExtra { get; private set; }

        public float LineSpacingMultiplier { get; private set; } = 1f;

        public void SetLineSpacing(float add, float mult)
        {
            LineSpacingExtra = add;
            LineSpacingMultiplier = mult;
        }

        public bool LinksClickable { get; set; } = true;

        public bool IsTextSelectable { get; private set; }

        public void SetTextIsSelectable(bool selectable) => IsTextSelectable = selectable;

        public MatchOptions AutoLinkMask { get; set; }

        public ColorStateList LinkTextColors { get; private set; } = ColorStateList.ValueOf(new Color(unchecked((int)0xff0000ee)));

        public void SetLinkTextColor(ColorStateList colors) => LinkTextColors = colors;

        public ColorStateList TextColors { get; private set; } = ColorStateList.ValueOf(new Color(unchecked((int)0xde000000)));

        public void SetTextColor(ColorStateList colors) => TextColors = colors;

        public void SetTextColor(Color color) => TextColors = ColorStateList.ValueOf(color);

        public IMovementMethod MovementMethod { get; set; }

        public Typeface Typeface { get; private set; }

        /// <summary>
        /// The style is ignored here. Android applies it, deriving a bold or italic face from tf.
        /// </summary>
        public void SetTypeface(Typeface tf, [GeneratedEnum] TypefaceStyle style) => Typeface = tf;

        public ImeAction ImeOptions { get; set; }

        public string ImeActionLabel { get; private set; }

        /// <summary>
        /// The action id is dropped here, while Android keeps it as the view's ImeActionId.
        /// </summary>
        public void SetImeActionLabel(string label, [GeneratedEnum] ImeAction actionId) => ImeActionLabel = label;

        public virtual InputTypes InputType { get; set; }

        public ITransformationMethod TransformationMethod { get; set; }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            var drawables = new[] { left, top, right, bottom };
            for (var i = 0; i < drawables.Length; i++)
            {
                drawables[i]?.SetBounds(0, 0, Math.Max(0, drawables[i].IntrinsicWidth), Math.Max(0, drawables[i].IntrinsicHeight));
                compoundDrawables[i] = drawables[i];
            }
        }

        public Drawable[] GetCompoundDrawables() => compoundDrawables.ToArray();

        // The keyboard's action key (Done, Next, Go…) pressed in this view.
        public void OnEditorAction([GeneratedEnum] ImeAction actionCode) =>
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode));
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
            InputType = InputTypes.ClassText;
        }

        // A touch its listener leaves is the edit text's own (it takes the focus there): it is consumed.
        public override bool DispatchTouchEvent(MotionEvent e) => base.DispatchTouchEvent(e) || Enabled;
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context)
            : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public virtual void SetImageResource(int resId)
        {
            var bitmap = resId == 0 ? null : Bitmap.FromResource(resId);
            Drawable = bitmap == null ? null : new BitmapDrawable(bitmap);
        }

        public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context)
            : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public sealed class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The duration is ignored here, while Android uses it to choose how long the toast stays
        /// up.
        /// </summary>
        public static Toast MakeText(Context context, string text, [GeneratedEnum] ToastLength duration) => new Toast(text);

        public void Show() => PhoneScreen.Show("toast", text);
    }
}
