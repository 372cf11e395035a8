/*
 * Shrinks the text of a Forms Label's native Android TextView until it fits the label's bounds,
 * within the minimum scale and maximum line count taken from the element's LabelAutoshrinkEffect.
 * OnAttached records the TextView's original line count, text size and line spacing, subscribes to
 * changes on the effect and the label, and runs ResizeText once; each of those events runs it
 * again. ResizeText lowers the size from the original in fixed steps and measures each candidate
 * with an off-screen StaticLayout through GetTextSize. OnDetached restores the saved line count
 * and text size and unsubscribes.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Widget;
using Dash.Droid.DependencyServices;
using Dash.Forms.Effects;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using Label = Xamarin.Forms.Label;
using Size = Xamarin.Forms.Size;

namespace Dash.Droid.Effects
{
    public class TextViewAutoshrinkEffect : PlatformEffect
    {
        /// <summary>
        /// Pixels removed from the text size on each shrink iteration.
        /// </summary>
        private const int TEXT_SIZE_STEP_SIZE = 2;
        /// <summary>
        /// Shared by every instance; it is only a draw target for measuring layouts and is never
        /// shown.
        /// </summary>
        private static readonly Canvas _offscreenCanvas = new Canvas();

        private TextView _control;
        private LabelAutoshrinkEffect _effect;
        private Xamarin.Forms.Label _label;
        private float _textSizeBeforeAttached;
        private int _maxLinesBeforeAttached;
        private float _lineSpacingExtraBeforeAttached;
        /// <summary>
        /// Starts at 1, the neutral multiplier, so it still holds a usable value when Control is
        /// not a TextView.
        /// </summary>
        private float _lineSpacingMultiplierBeforeAttached = 1;

        protected override void OnAttached()
        {
            // Attaching again without detaching first is rejected.
            if (_control != null || _effect != null)
            {
                throw new InvalidOperationException("This instance of TextViewAutoshrinkEffect is already attached.");
            }

            // Null when the native control is not a TextView; ResizeText then does nothing.
            _control = Control as TextView;

            if (_control != null)
            {
                _maxLinesBeforeAttached = _control.MaxLines;
                // TextSize is in pixels; this saved value is the upper bound for every resize.
                _textSizeBeforeAttached = _control.TextSize;
                _lineSpacingExtraBeforeAttached = _control.LineSpacingExtra;
                _lineSpacingMultiplierBeforeAttached = _control.LineSpacingMultiplier;
            }

            // Uses the first LabelAutoshrinkEffect on the element, which supplies the line limit
            // and minimum scale.
            _effect = (LabelAutoshrinkEffect)Element.Effects.FirstOrDefault(item => item is LabelAutoshrinkEffect);
            if (_effect != null)
            {
                _effect.PropertyChanged += OnEffectPropertyChanged;
            }

            _label = Element as Label;

            if (_label != null)
            {
                _label.SizeChanged += OnLabelSizeChanged;
            }

            ResizeText();
        }

        protected override void OnDetached()
        {
            if (_control != null)
            {
                // Single-line mode changes the maximum line count, so it is set first and the
                // saved MaxLines then wins.
                _control.SetSingleLine(_maxLinesBeforeAttached == 1);
                _control.SetMaxLines(_maxLinesBeforeAttached);
                // Px unit because the saved size was read in pixels.
                _control.SetTextSize(ComplexUnitType.Px, _textSizeBeforeAttached);
                _control.ForceLayout();
                _control = null;
            }

            if (_effect != null)
            {
                _effect.PropertyChanged -= OnEffectPropertyChanged;
                _effect = null;
            }

            if (_label != null)
            {
                _label.SizeChanged -= OnLabelSizeChanged;
                _label = null;
            }
        }

        private void OnEffectPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ResizeText();
        }

        private void OnLabelSizeChanged(object sender, EventArgs e)
        {
            ResizeText();
        }

        private void ResizeText()
        {
            if (_control == null || _effect == null || _label == null || string.IsNullOrEmpty(_control.Text))
            {
                return;
            }

            _control.SetMaxLines(_effect.MaximumNumberOfLines);
            _control.SetSingleLine(_effect.MaximumNumberOfLines == 1);

            // Worked example: an original size of 40 px with a minimum scale of 0.525 gives low =
            // 21, so the loop tries 38, 36 and so on down to 22, then is clamped to 21.
            float high = _textSizeBeforeAttached;
            float low = (float)_effect.MinimumScaleFactor * high;
            float lineSpacingExtra = _control.LineSpacingExtra;
            float lineSpacingMultiplier = _control.LineSpacingMultiplier;
            string source = _control.Text;
            // The label's size is in device-independent units; converting it to pixels makes it
            // comparable with the pixel measurements from StaticLayout.
            var width = DroidScreen.ConvertFdpToPixels(_label.Width);
            var height = DroidScreen.ConvertFdpToPixels(_label.Height);

            // Before the label is laid out its width is zero, so nothing is measured; the
            // SizeChanged handler runs the resize again later.
            if (string.IsNullOrEmpty(source) || (int)width <= 0)
            {
                return;
            }

            TextPaint paint = _control.Paint;
            float calculated = high;
            Size calculatedTextSize = GetTextSize(source, paint, (int)width, calculated, lineSpacingMultiplier, lineSpacingExtra);

            // Keeps shrinking while the measured text overflows the label in either direction and
            // the minimum has not been reached.
            while ((calculatedTextSize.Height > (int)height || calculatedTextSize.Width > (int)width) && calculated > low)
            {
                calculated = Math.Max(calculated - TEXT_SIZE_STEP_SIZE, low);
                calculatedTextSize = GetTextSize(source, paint, (int)width, calculated, lineSpacingMultiplier, lineSpacingExtra);
            }

            // GetTextSize changes the paint on every call, so the chosen size is written back
            // explicitly at the end.
            paint.TextSize = calculated;
            _control.SetLineSpacing(_lineSpacingExtraBeforeAttached, _lineSpacingMultiplierBeforeAttached);
        }

        private Size GetTextSize(string source, TextPaint paint, int width, float textSize, float lineSpacingMultiplier, float lineSpacingExtra)
        {
            paint.TextSize = textSize;

            // Wraps the text at the given width with the current spacing and font padding
            // included, so the height grows with the number of wrapped lines.
            var layout = new StaticLayout(source, paint, (int)width, Android.Text.Layout.Alignment.AlignNormal, lineSpacingMultiplier, lineSpacingExtra, true);
            layout.Draw(_offscreenCanvas);

            // The size is measured after wrapping at the given width.
            var measuredTextSize = new Size(layout.Width, layout.Height);
            return measuredTextSize;
        }
    }
}
