/*
 * Makes a native Android TextView detect and open links and allow text selection while the effect
 * is attached, then puts its previous settings back. OnAttached saves the clickable, selectable,
 * auto-link, link-colour and movement-method settings before overriding them, and OnDetached
 * writes the saved values back. The _attached flag pairs the two, so a repeated attach or detach
 * does nothing.
 */
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Dash.Droid.Effects
{
    public class TextViewClickableLinkEffect : PlatformEffect
    {
        /// <summary>
        /// Set only when the control was a TextView, so detaching restores only what attaching
        /// saved.
        /// </summary>
        private bool _attached;
        private bool _originalLinksClickable;
        private bool _originalIsTextSelectable;
        private MatchOptions _originalAutoLinkMask;
        private Android.Content.Res.ColorStateList _originalLinkTextColors;
        private IMovementMethod _originalMovementMethod;

        protected override void OnAttached()
        {
            if (!_attached)
            {
                if (Control is TextView textView)
                {
                    _attached = true;
                    _originalLinksClickable = textView.LinksClickable;
                    _originalIsTextSelectable = textView.IsTextSelectable;
                    _originalAutoLinkMask = textView.AutoLinkMask;
                    _originalLinkTextColors = textView.LinkTextColors;
                    _originalMovementMethod = textView.MovementMethod;

                    textView.LinksClickable = true;
                    textView.SetTextIsSelectable(true);
                    textView.AutoLinkMask = MatchOptions.All;
                    // Links reuse the text's own colours instead of a separate link colour.
                    textView.SetLinkTextColor(textView.TextColors);
                    // LinkMovementMethod sends taps on link spans to their targets.
                    textView.MovementMethod = new LinkMovementMethod();

                    // Linkify marks links in the text already present; AutoLinkMask covers text
                    // set later.
                    Linkify.AddLinks(textView, MatchOptions.All);
                }
            }
        }


        protected override void OnDetached()
        {
            if (_attached)
            {
                // The flag is cleared even when the control is no longer a TextView.
                _attached = false;
                if (Control is TextView textView)
                {
                    textView.LinksClickable = _originalLinksClickable;
                    textView.AutoLinkMask = _originalAutoLinkMask;
                    textView.SetTextIsSelectable(_originalIsTextSelectable);
                    textView.SetLinkTextColor(_originalLinkTextColors);
                    textView.MovementMethod = _originalMovementMethod;
                }
            }
        }
    }
}
