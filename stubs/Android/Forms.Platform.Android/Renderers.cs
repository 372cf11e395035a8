// Stand-in for the renderer classes of Xamarin.Forms.Platform.Android (not served here). A renderer is an Android
// view group that holds the native view (Control) of its Forms element; it follows the element's properties both
// ways for the few things the app reads back (text), attaches the element's effects when it gets the element, and
// draws nothing. Platform.CreateRendererWithContext is how the host makes the renderer of an element.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Xamarin.Forms.Internals;
using AColor = Android.Graphics.Color;
using AEditText = Android.Widget.EditText;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        // The renderer the app exports for the element's type (or the nearest base type), else a plain one, given the element.
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            var type = Registrar.GetRendererType(element.GetType());
            var renderer = type == null
                ? new DefaultRenderer(context)
                : (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            element != null && renderers.TryGetValue(element, out var renderer) ? renderer : null;

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            if (element == null)
                return;
            renderers.Remove(element);
            if (renderer != null)
                renderers.Add(element, renderer);
        }
    }

    /// <summary>
    /// This renderer only holds the control and its effects; it does no measuring or layout, which
    /// the Forms renderers do.
    /// </summary>
    public class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        readonly List<PlatformEffect> effects = new List<PlatformEffect>();

        public VisualElementRenderer(Context context)
            : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            if (element != null && !(element is TElement))
                throw new ArgumentException($"Element is not of type {typeof(TElement)}", nameof(element));
            SetElement((TElement)element);
        }

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (ReferenceEquals(oldElement, element))
                return;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                DetachEffects();
                Platform.SetRenderer(oldElement, null);
            }
            Element = element;
            if (element != null)
            {
                Platform.SetRenderer(element, this);
                element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element != null)
                AttachEffects(element);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        // The native view an effect decorates: the control for views with one, else the renderer itself.
        internal virtual AView EffectControl => this;

        // Routing effects name the platform effect registered for them ("Group.Name").
        void AttachEffects(TElement element)
        {
            foreach (var declared in element.Effects.ToList())
            {
                var effect = declared is RoutingEffect ? Effect.Resolve(declared.ResolveId) : declared;
                if (effect is PlatformEffect platformEffect)
                {
                    platformEffect.Container = this;
                    platformEffect.Control = EffectControl;
                    effects.Add(platformEffect);
                    platformEffect.SendAttached(element);
                }
            }
        }

        void DetachEffects()
        {
            foreach (var effect in effects)
                effect.SendDetached();
            effects.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
                DetachEffects();
                Platform.SetRenderer(Element, null);
            }
            base.Dispose(disposing);
        }
    }

    // The renderer of an element no one exports a renderer for.
    internal sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context)
            : base(context)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context)
            : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        internal override AView EffectControl => (AView)Control ?? this;

        protected virtual TNativeView CreateNativeControl() => default(TNativeView);

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            if (control != null)
            {
                control.Enabled = Element?.IsEnabled ?? true;
                AddView(control);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName && Control != null && Element != null)
                Control.Enabled = Element.IsEnabled;
        }
    }

    public class FormsEditText : AEditText
    {
        public FormsEditText(Context context)
            : base(context)
        {
        }
    }

    // Keeps the edit text and the Editor's Text, Placeholder and IsReadOnly in step.
    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context)
            : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        /// <summary>
        /// Only Text, Placeholder and IsReadOnly reach the edit text here; the Forms EditorRenderer
        /// also applies text colour, font, keyboard, max length and more.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                SetNativeControl(CreateNativeControl());
                Control.TextChanged += (sender, args) =>
                {
                    var text = Control.Text;
                    if (Element != null && Element.Text != text && !(string.IsNullOrEmpty(Element.Text) && text.Length == 0))
                        Element.SetValueFromRenderer(InputView.TextProperty, text);
                };
            }
            UpdateText();
            Control.Hint = Element.Placeholder;
            // Here read-only disables the edit text; Forms leaves it enabled and makes it
            // unfocusable with a hidden cursor.
            Control.Enabled = !Element.IsReadOnly && Element.IsEnabled;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control == null || Element == null)
                return;
            if (e.PropertyName == InputView.TextProperty.PropertyName)
                UpdateText();
            else if (e.PropertyName == InputView.PlaceholderProperty.PropertyName)
                Control.Hint = Element.Placeholder;
            else if (e.PropertyName == InputView.IsReadOnlyProperty.PropertyName)
                Control.Enabled = !Element.IsReadOnly && Element.IsEnabled;
        }

        void UpdateText()
        {
            var text = Element.Text ?? string.Empty;
            if (Control.Text != text)
                Control.Text = text;
        }
    }

    // The text view of a Label: its text (or formatted text) follows the element.
    public class LabelRenderer : ViewRenderer<Label, ATextView>
    {
        public LabelRenderer(Context context)
            : base(context)
        {
        }

        protected override ATextView CreateNativeControl() => new ATextView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(CreateNativeControl());
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null && Element != null
                && (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName))
                UpdateText();
        }

        /// <summary>
        /// Formatted text is flattened to its plain string here, so span fonts and colours are
        /// lost; Forms renders the spans.
        /// </summary>
        void UpdateText() => Control.Text = Element.FormattedText?.ToString() ?? Element.Text ?? string.Empty;
    }

    // The web view of a WebView: it loads the element's source (a URL, or HTML) when the source is set.
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context)
            : base(context)
        {
        }

        protected override AWebView CreateNativeControl() => new AWebView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(CreateNativeControl());
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null && e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        /// <summary>
        /// The element's Navigating and Navigated events are never raised here, unlike in Forms,
        /// because the web view is given no client.
        /// </summary>
        void Load()
        {
            switch (Element.Source)
            {
                case UrlWebViewSource url when !string.IsNullOrEmpty(url.Url):
                    Control.LoadUrl(url.Url);
                    break;
                case HtmlWebViewSource html:
                    Control.LoadDataWithBaseURL(html.BaseUrl, html.Html, "text/html", "UTF-8", null);
                    break;
            }
        }
    }

    // A native view placed in a Forms layout.
    public class NativeViewWrapper : View
    {
        public NativeViewWrapper(AView nativeView)
        {
            NativeView = nativeView;
        }

        public AView NativeView { get; }
    }

    public static class LayoutExtensions
    {
        public static View ToView(this AView view) => new NativeViewWrapper(view);
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            if (self.IsDefault)
                return AColor.Black;
            byte Channel(double value) => (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
            return new AColor(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public abstract class ViewRenderer<TView, TNativeView> : Xamarin.Forms.Platform.Android.ViewRenderer<TView, TNativeView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context)
            : base(context)
        {
        }
    }
}
