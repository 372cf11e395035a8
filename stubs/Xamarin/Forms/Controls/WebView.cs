// Stand-in for Xamarin.Forms.WebView and its sources. Nothing is loaded here: the platform's renderer
// (stubs/Android) or the host shows the URL or HTML that Source holds.
using System;

namespace Xamarin.Forms
{
    public class WebView : View
    {
        /// <summary>
        /// Forms' WebView hands its BindingContext to the source it holds; this stub does not, so
        /// bindings inside a source see only a context set on the source itself.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null);

        public WebView()
        {
        }

        public WebViewSource Source
        {
            get => (WebViewSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
    }

    public abstract class WebViewSource : BindableObject
    {
        internal WebViewSource()
        {
        }

        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };

        public static implicit operator WebViewSource(Uri url) => url == null ? null : new UrlWebViewSource { Url = url.AbsoluteUri };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), null);

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource), null);
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource), null);

        public string Html
        {
            get => (string)GetValue(HtmlProperty);
            set => SetValue(HtmlProperty, value);
        }

        public string BaseUrl
        {
            get => (string)GetValue(BaseUrlProperty);
            set => SetValue(BaseUrlProperty, value);
        }
    }
}
