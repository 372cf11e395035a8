// Stand-in for Android.Webkit of Mono.Android (not served here). A web view that draws nothing and runs no
// script: LoadUrl records the address, lets the client intercept the request off the main thread (as Android
// does), keeps what the client answered (or fetches the page itself), then reports the page finished on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Phone;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }

        string Method { get; }

        bool IsForMainFrame { get; }

        IDictionary<string, string> RequestHeaders { get; }
    }

    public sealed class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool DomStorageEnabled { get; set; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data)
            : this(mimeType, encoding, 200, "OK", new Dictionary<string, string>(), data)
        {
        }

        public WebResourceResponse(string mimeType, string encoding, int statusCode, string reasonPhrase, IDictionary<string, string> responseHeaders, Stream data)
        {
            MimeType = mimeType;
            Encoding = encoding;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            ResponseHeaders = responseHeaders;
            Data = data;
        }

        public string MimeType { get; }

        public string Encoding { get; }

        public int StatusCode { get; }

        public string ReasonPhrase { get; }

        public IDictionary<string, string> ResponseHeaders { get; }

        public Stream Data { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
    }

    public class WebView : ViewGroup
    {
        WebViewClient client = new WebViewClient();
        int loads;

        public WebView(Context context)
            : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        // What the client answered for the page last loaded (null when it let the page load as is).
        public WebResourceResponse InterceptedResponse { get; private set; }

        // The <title> of the page last loaded: of what the client answered, else of the page fetched from the address.
        public string Title { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client ?? new WebViewClient();

        public void LoadUrl(string url)
        {
            // A javascript: address is dropped here, while Android runs it as script in the
            // current page.
            if (url != null && url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                return;
            Url = url;
            var load = ++loads;
            var current = client;
            Task.Run(() =>
            {
                WebResourceResponse response = null;
                string title = null;
                try
                {
                    // Only the page's own address is offered to the client. Android also asks the
                    // client for every subresource the page loads, such as images and scripts.
                    response = current.ShouldInterceptRequest(this, new Request(url));
                    if (response?.Data != null)
                    {
                        var page = new MemoryStream();
                        response.Data.CopyTo(page);
                        title = TitleOf(page.ToArray());
                        page.Position = 0;
                        response = new WebResourceResponse(response.MimeType, response.Encoding, response.StatusCode, response.ReasonPhrase, response.ResponseHeaders, page);
                    }
                    else if (response == null && Uri.TryCreate(url, UriKind.Absolute, out var address) && address.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) })
                            title = TitleOf(http.GetByteArrayAsync(address).GetAwaiter().GetResult());
                    }
                }
                catch (Exception e)
                {
                    PhoneScreen.Show("log", $"WebView: {url}: {e.Message}");
                }
                MainQueue.Post(() =>
                {
                    if (load != loads)
                        return;
                    InterceptedResponse = response;
                    Title = title;
                    current.OnPageFinished(this, url);
                });
            });
        }

        // A page given as HTML: nothing is fetched; the page is finished once the main thread gets to it.
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl ?? "about:blank";
            var load = ++loads;
            var current = client;
            MainQueue.Post(() =>
            {
                if (load != loads)
                    return;
                InterceptedResponse = null;
                current.OnPageFinished(this, Url);
            });
        }

        static string TitleOf(byte[] page)
        {
            var match = Regex.Match(Encoding.UTF8.GetString(page), "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value.Trim()) : null;
        }

        /// <summary>
        /// No script runs: the callback always gets the string null, where Android passes the
        /// script's result as JSON.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) =>
            resultCallback?.OnReceiveValue(new Java.Lang.String("null"));

        sealed class Request : IWebResourceRequest
        {
            public Request(string url)
            {
                Url = Android.Net.Uri.Parse(url);
            }

            public Android.Net.Uri Url { get; }

            public string Method => "GET";

            public bool IsForMainFrame => true;

            public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
        }
    }

    // The phone's table of file kinds: a file's extension → its MIME type (null when the phone doesn't know it).
    public sealed class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Nine extensions are known here. Android's table holds many more, so other common
        /// extensions give null in this stub where Android gives a type.
        /// </summary>
        static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["pdf"] = "application/pdf",
            ["html"] = "text/html",
            ["htm"] = "text/html",
            ["txt"] = "text/plain",
            ["ics"] = "text/calendar",
            ["png"] = "image/png",
            ["jpg"] = "image/jpeg",
            ["jpeg"] = "image/jpeg",
            ["wav"] = "audio/x-wav",
        };

        MimeTypeMap()
        {
        }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) =>
            !string.IsNullOrEmpty(extension) && types.TryGetValue(extension, out var type) ? type : null;
    }
}
