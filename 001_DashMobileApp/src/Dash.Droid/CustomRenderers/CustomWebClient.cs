/*
 * An Android WebViewClient that runs a script after each page load and, for GET requests under the
 * server base URL, fetches the resource itself so the extra request headers are sent.
 * ShouldInterceptRequest picks the requests to handle, and ModifyRequestResponse sends them with
 * redirects turned off. A normal response is turned into a WebResourceResponse; a redirect makes
 * the WebView load the target on the main thread while a loading page is returned. Failures go to
 * the exception handler and return null, so the WebView loads the URL its own way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.OS;
using Android.Webkit;
using Dash.Data;
using Dash.Util;
using Xamarin.Essentials;
using HttpWebRequest = System.Net.HttpWebRequest;
using HttpWebResponse = System.Net.HttpWebResponse;
using WebRequest = System.Net.WebRequest;
using static Dash.Common.Localization.Resources.LocalizedStrings;
using static System.Net.HttpStatusCode;

namespace Dash.Droid.CustomRenderers
{
    public class CustomWebClient : WebViewClient
    {
        /// <summary>
        /// The script to run after a page finishes; null or empty skips it.
        /// </summary>
        private readonly string _javascriptCode;
        /// <summary>
        /// Never null after construction; when empty, no request is intercepted at all.
        /// </summary>
        private readonly IDictionary<string, string> _requestHeaders;
        /// <summary>
        /// Statuses 301, 302, 303 and 307 are treated as redirects; any other status is passed
        /// through as a normal response.
        /// </summary>
        private static readonly HttpStatusCode[] _redirectStatusCodes = { MovedPermanently, Redirect, RedirectMethod, TemporaryRedirect };

        public CustomWebClient(string javascriptCode, IDictionary<string, string> headers)
        {
            _javascriptCode = javascriptCode;
            _requestHeaders = headers ?? new Dictionary<string, string>();
        }

        public override void OnPageFinished(WebView view, string url)
        {
            if (!string.IsNullOrEmpty(_javascriptCode))
            {
                // EvaluateJavascript is available from API 19; on older versions LoadUrl only runs
                // script when the string is a javascript: URL.
                if ((int)Build.VERSION.SdkInt >= 19)
                {
                    view.EvaluateJavascript(_javascriptCode, null);
                }
                else
                {
                    view.LoadUrl(_javascriptCode);
                }
            }
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            var url = request.Url.ToString();

            // The URL must start with the server base URL (case ignored), headers must exist and
            // the method must be GET; otherwise default handling applies.
            if (url.StartsWith(WebApi.Instance.ServerBaseUrl, StringComparison.OrdinalIgnoreCase) && _requestHeaders.Any()
                && string.Equals(request.Method, "GET", StringComparison.OrdinalIgnoreCase))
            {
                return ModifyRequestResponse(view, url);
            }

            return base.ShouldInterceptRequest(view, request);
        }

        private WebResourceResponse ModifyRequestResponse(WebView view, string url)
        {
            try
            {
                var request = WebRequest.CreateHttp(new Uri(url));
                request.Headers = CreateWebHeaderCollection(_requestHeaders);
                // A 3xx therefore comes back to this method and reaches the redirect check below
                // instead of being followed by HttpWebRequest.
                request.AllowAutoRedirect = false;

                var response = SendHttpWebRequest(request);

                if (_redirectStatusCodes.Contains(response.StatusCode))
                {
                    // The WebView navigates to the target itself, and this request shows the
                    // localized Loading text in the meantime.
                    LoadResourceFromRedirectResponse(view, response);

                    return CreateLoadingWebResourceResponse();
                }

                return CreateWebResourceResponse(response);

            }
            catch (Exception exception)
            {
                exception.Data.Add("Url", url);
                ExceptionHandler.Instance.SendInBackground(exception);
            }

            // A null result lets the WebView load the URL itself, without the custom headers.
            return null;
        }

        //Android WebView does not keep headers on redirect, so we must programmatically load the resource from the final URL.
        private static void LoadResourceFromRedirectResponse(WebView view, HttpWebResponse redirectResponse)
        {
            var redirectUrl = redirectResponse.Headers.Get("Location");

            if (!Uri.TryCreate(redirectResponse.ResponseUri, redirectUrl, out var absoluteRedirectUri))
            {
                var exception = new Exception("Redirect URL is missing or invalid.");
                exception.Data.Add("RedirectUrl", redirectUrl);
                exception.Data.Add("StatusCode", redirectResponse.StatusCode.ToString());

                throw exception;
            }

            // ShouldInterceptRequest runs off the UI thread, while WebView methods must be called
            // on it.
            MainThread.BeginInvokeOnMainThread(() => view.LoadUrl(absoluteRedirectUri.ToString()));
        }

        private static HttpWebResponse SendHttpWebRequest(WebRequest request)
        {
            HttpWebResponse response;

            try
            {
                // A non-success status throws WebException; its attached response is used so error
                // pages still reach the WebView.
                response = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException webException)
            {
                response = webException.Response as HttpWebResponse;
            }

            // No response at all, such as a connection failure, ends here and is logged by the
            // caller.
            if (response == null)
            {
                throw new Exception("Response must be an HttpWebResponse.");
            }

            return response;
        }

        private static WebResourceResponse CreateWebResourceResponse(HttpWebResponse response)
        {
            // "text/html; charset=ISO-8859-1" gives the media type "text/html".
            var mediaType = response.ContentType.Contains(";")
                ? response.ContentType.Substring(0, response.ContentType.IndexOf(";", StringComparison.OrdinalIgnoreCase))
                : response.ContentType;

            // With no ContentEncoding, the charset is taken from ContentType: the same example
            // yields "ISO-8859-1", and a type without a charset falls back to "UTF-8".
            var encoding = string.IsNullOrEmpty(response.ContentEncoding)
                ? (Regex.Match(response.ContentType, "^.*charset=(?<encoding>.*)$").Groups["encoding"] is var charsetGroup && charsetGroup.Success ? charsetGroup.Value : "UTF-8")
                : response.ContentEncoding;

            var statusCode = (int)response.StatusCode;
            var headers = CreateHeaderDictionary(response.Headers);
            // The body stream is handed over unread, so the WebView reads it straight from the
            // response.
            var data = response.GetResponseStream();

            return new WebResourceResponse(mediaType, encoding, statusCode, response.StatusDescription, headers, data);
        }

        private static IDictionary<string, string> CreateHeaderDictionary(System.Collections.Specialized.NameValueCollection headers)
        {
            var headerDictionary = new Dictionary<string, string>();

            foreach (var headerKey in headers.AllKeys)
            {
                // Get joins repeated values of a header with commas, so each key maps to one
                // string.
                headerDictionary.TryAdd(headerKey, headers.Get(headerKey));
            }

            return headerDictionary;
        }

        private static WebHeaderCollection CreateWebHeaderCollection(IDictionary<string, string> headers)
        {
            var headerCollection = new WebHeaderCollection();

            foreach (var (key, value) in headers)
            {
                headerCollection.Set(key, value);
            }

            return headerCollection;
        }

        private static WebResourceResponse CreateLoadingWebResourceResponse()
        {
            return new WebResourceResponse("text/html", "UTF-8", new MemoryStream(Encoding.UTF8.GetBytes(Loading)));
        }
    }
}
