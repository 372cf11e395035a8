/*
 * An Android WebView renderer that, for a CustomWebView, installs a CustomWebClient with its
 * script and request headers, enables JavaScript and DOM storage, and then loads its Url.
 */
using Android.Content;
using Dash.Forms.CustomRenderers;
using Xamarin.Forms.Platform.Android;

namespace Dash.Droid.CustomRenderers
{
    public class WebViewCustomRenderer : WebViewRenderer
    {
        public WebViewCustomRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Plain WebView elements, or a null new element, keep the default renderer behavior.
            if (e.NewElement is CustomWebView customWebView)
            {
                if (Control != null)
                {
                    var webClient = new CustomWebClient(customWebView.Javascript, customWebView.RequestHeaders);
                    Control.SetWebViewClient(webClient);
                    Control.Settings.JavaScriptEnabled = true;
                    Control.Settings.DomStorageEnabled = true;
                    // The client is set before loading, so the first request already goes through
                    // ShouldInterceptRequest with the headers.
                    Control.LoadUrl(customWebView.Url);
                }
            }
        }
    }
}
