/*
 * Android renderer that shows an HtmlLabel's formatted HTML as spanned text, applies its font
 * family and bold/italic attributes, and switches text selection with clickable links on or off.
 * On element change it saves the TextView's movement method, applies Selectable, then sets the
 * HTML. Later Text and Selectable changes redo only the matching step. Turning selection off
 * restores the saved movement method instead of clearing it.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text.Method;
using Android.Widget;
using Dash.Forms.CustomRenderers;
using AText = Android.Text;
using Xamarin.Forms.Platform.Android;

namespace Dash.Droid.CustomRenderers
{
    using Forms = Xamarin.Forms;

    public class HtmlLabelRenderer : LabelRenderer
    {
        private IMovementMethod _originalMovementMethod;

        public HtmlLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Forms.Label> e)
        {
            base.OnElementChanged(e);

            // Captured before SetSelectable can swap in LinkMovementMethod, so that turning
            // selection off has the control's earlier method to return to.
            _originalMovementMethod = this.Control.MovementMethod;

            if (this.Element is HtmlLabel htmlLabel)
            {
                SetSelectable(htmlLabel.Selectable);
            }

            SetHtmlContents();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Forms.Label.TextProperty.PropertyName)
            {
                SetHtmlContents();
            }

            if (e.PropertyName == nameof(HtmlLabel.Selectable))
            {
                if (this.Element is HtmlLabel htmlLabel)
                {
                    SetSelectable(htmlLabel.Selectable);
                }
            }
        }

        private void SetSelectable(bool selectable)
        {
            this.Control.SetTextIsSelectable(selectable);
            this.Control.LinksClickable = selectable;
            // LinkMovementMethod makes link spans respond to taps; with the saved method, links
            // are drawn but are not handled as links.
            this.Control.MovementMethod = selectable ? LinkMovementMethod.Instance : _originalMovementMethod;
        }

        private void SetHtmlContents()
        {
            if (!(this.Element is HtmlLabel label) || null == this.Control)
            {
                return;
            }

            var formattedHtml = label.GetFormattedHtml();

            // The typeface is replaced only when a family is named; otherwise the base renderer's
            // font handling stays in place.
            if (!string.IsNullOrWhiteSpace(label.FontFamily))
            {
                var typefaceStyle = this.GetTypefaceStyle(label.FontAttributes);
                var typeface = Typeface.Create(label.FontFamily, typefaceStyle);
                this.Control.SetTypeface(typeface, typefaceStyle);
            }

            // The Spannable buffer type keeps the spans editable inside the TextView, which
            // selection and link handling work on.
            this.Control.SetText(GetHtmlSpan(formattedHtml), TextView.BufferType.Spannable);
        }

        private TypefaceStyle GetTypefaceStyle(Forms.FontAttributes fontAttributes)
        {
            // These are exact comparisons. Bold|Italic must be tested first because it would fail
            // both single-flag tests below, and any other combination falls through to Normal.
            if (fontAttributes == (Forms.FontAttributes.Bold | Forms.FontAttributes.Italic))
            {
                return TypefaceStyle.BoldItalic;
            }

            if (fontAttributes == Forms.FontAttributes.Bold)
            {
                return TypefaceStyle.Bold;
            }

            if (fontAttributes == Forms.FontAttributes.Italic)
            {
                return TypefaceStyle.Italic;
            }

            return TypefaceStyle.Normal;
        }

        private static AText.ISpanned GetHtmlSpan(string formattedHtml)
        {
            var sdkInt = Build.VERSION.SdkInt;
            
            // Below API 24 only the one-argument FromHtml exists. From API 24 on, ModeCompact
            // separates block elements with single line breaks rather than blank lines.
            if (sdkInt < BuildVersionCodes.N)
            {
                return AText.Html.FromHtml(formattedHtml);
            }

            return AText.Html.FromHtml(formattedHtml, AText.FromHtmlOptions.ModeCompact);
        }
    }
}
