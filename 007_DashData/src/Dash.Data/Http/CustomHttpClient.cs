/*
 * Wraps an HttpClient for sending GET, DELETE, POST and PUT requests, and ends a performance trace
 * as each request completes. Every send builds a request from an absolute URL, passes it to the
 * optional per-instance callback so it can be altered, sends it, and then disposes it. Completion
 * is reported through the TimedHttpRequestMessageHandler installed in the private constructor,
 * which forwards a trace id to PerformanceMonitor. The static constructor sets process-wide
 * ServicePointManager values once, before the first instance is built.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dash.Util;

namespace Dash.Data
{
    internal sealed class CustomHttpClient : IDisposable
    {
        /// <summary>
        /// Runs on each request after method, URI and content are set and before sending, so it can
        /// add headers or other settings; it is null for Default.
        /// </summary>
        private readonly Action<HttpRequestMessage> _onCreatingRequest;
        private static CustomHttpClient _default;
        private bool _disposedValue;

        public HttpClient HttpClient { get; }

        /// <summary>
        /// Built on first access, with no base address and no request callback.
        /// </summary>
        public static CustomHttpClient Default => _default ?? (_default = new CustomHttpClient());

        static CustomHttpClient()
        {
            ConfigureServicePointManager();
        }

        private CustomHttpClient()
        {
            EventHandler<TimedHttpRequestCompletionEventArgs> handler = OnHttpRequestCompleted;
            // Every request sent through this client passes the timing handler, which raises
            // OnHttpRequestCompleted when the request finishes.
            HttpClient = new HttpClient(new TimedHttpRequestMessageHandler(handler));
        }

        private CustomHttpClient(Action<HttpRequestMessage> onCreatingRequest)
            : this()
        {
            _onCreatingRequest = onCreatingRequest;
        }

        public CustomHttpClient(string baseUri, Action<HttpRequestMessage> onCreatingRequest)
            : this(onCreatingRequest)
        {
            HttpClient.BaseAddress = new Uri(baseUri);
        }

        public async Task<HttpResponseMessage> GetAsync(string url, CancellationToken cancellationToken)
        {
            // Disposing the request also disposes its Content, so content passed to these methods
            // must not be reused after the call.
            using (HttpRequestMessage request = CreateHttpRequestMessage(HttpMethod.Get, url))
            {
                return await HttpClient.SendAsync(request, cancellationToken);
            }
        }

        public Task<HttpResponseMessage> DeleteAsync(string url, CancellationToken cancellationToken)
        {
            return DeleteAsync(url, null, cancellationToken);
        }

        public async Task<HttpResponseMessage> DeleteAsync(string url, HttpContent content,
            CancellationToken cancellationToken)
        {
            using (HttpRequestMessage request = CreateHttpRequestMessage(HttpMethod.Delete, url, content))
            {
                return await HttpClient.SendAsync(request, cancellationToken);
            }
        }

        public async Task<HttpResponseMessage> PostAsync(string url, HttpContent content,
            CancellationToken cancellationToken)
        {
            using (HttpRequestMessage request = CreateHttpRequestMessage(HttpMethod.Post, url, content))
            {
                return await HttpClient.SendAsync(request, cancellationToken);
            }
        }

        public async Task<HttpResponseMessage> PutAsync(string url, HttpContent content,
            CancellationToken cancellationToken)
        {
            using (HttpRequestMessage request = CreateHttpRequestMessage(HttpMethod.Put, url, content))
            {
                return await HttpClient.SendAsync(request, cancellationToken);
            }
        }

        private HttpRequestMessage CreateHttpRequestMessage(HttpMethod method, string url,
            HttpContent content = null)
        {
            // The URL must be absolute: a relative string such as "trips/1" makes the Uri
            // constructor throw UriFormatException before anything is sent.
            var request = new HttpRequestMessage
            {
                Method = method,
                RequestUri = new Uri(url, UriKind.Absolute),
                Content = content,
            };
            _onCreatingRequest?.Invoke(request);
            return request;
        }

        private static void OnHttpRequestCompleted(object sender, TimedHttpRequestCompletionEventArgs e)
        {
            // Closes the trace the handler opened for this request, matched by TraceId.
            PerformanceMonitor.Instance.StopPerformanceTrace(e.TraceId);
        }

        private static void ConfigureServicePointManager()
        {
            // Two minutes is 120000 milliseconds, after which cached DNS results are looked up
            // again.
            ServicePointManager.DnsRefreshTimeout = (int)TimeSpan.FromMinutes(2).TotalMilliseconds;
            // Allows up to 1024 concurrent connections per endpoint instead of the small framework
            // default.
            ServicePointManager.DefaultConnectionLimit = 1024;
        }

        /// <summary>
        /// There is no finalizer, so disposing is true on every call; repeat calls do nothing once
        /// _disposedValue is set.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    HttpClient?.Dispose();
                }
                
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
