using System;
using System.Threading;
using System.Net.Http;
using System.Threading.Tasks;
using Dash.Util;

namespace Dash.Data
{
    /// <summary>
    /// Wraps an <see cref="HttpClientHandler"/> with additional performance tracing, measuring the total time taken to
    /// send the <see cref="HttpRequestMessage"/> and receive an <see cref="HttpResponseMessage"/> as a single trace.
    /// </summary>
    public class TimedHttpRequestMessageHandler : HttpClientHandler
    {
        // note:    this method's design is 100% reliant on the fact that we inherit HttpClientHandler directly and not
        //          HttpMessageHandler; do NOT change that detail without rewriting this code!
        private readonly EventHandler<TimedHttpRequestCompletionEventArgs> _requestCompletionHandler;

        /// <summary>
        /// The handler may be null; completion events are then skipped.
        /// </summary>
        public TimedHttpRequestMessageHandler(EventHandler<TimedHttpRequestCompletionEventArgs> requestCompletionHandler)
        {
            _requestCompletionHandler = requestCompletionHandler;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await SendTimedRequestAsync(request, cancellationToken);
            }
            catch (OperationCanceledException oce)
            {
                // a cancellation requested through the incoming token is expected and is rethrown marked as such;
                // any other cancellation is rethrown as it is
                if (WasCausedByExpectedCancellation(oce, cancellationToken))
                {
                    var expectedCancellation = new ExpectedCancellationException(oce);
                    // ExpectedCancellationException derives from OperationCanceledException, so
                    // callers catching that type still catch it.
                    await AddRequestInfoToExceptionData(expectedCancellation, request, cancellationToken.IsCancellationRequested);
                    throw expectedCancellation;
                }

                await AddRequestInfoToExceptionData(oce, request, cancellationToken.IsCancellationRequested);
                // A bare throw keeps the original stack trace.
                throw;
            }
            catch (Exception ex)
            {
                await AddRequestInfoToExceptionData(ex, request, cancellationToken.IsCancellationRequested);
                throw;
            }
        }

        private async Task<HttpResponseMessage> SendTimedRequestAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // method + path is a good key as it keeps the trace unique enough while staying generalized
            var key = $"{request.Method} {request.RequestUri.LocalPath}";
            var traceId = PerformanceMonitor.Instance.StartPerformanceTrace(key);

            // The trace is not finished here; its id goes to the completion handler. A send that
            // throws never reaches the handler.
            var response = await base.SendAsync(request, cancellationToken);
            _requestCompletionHandler?.Invoke(this, new TimedHttpRequestCompletionEventArgs(request, response, traceId));

            return response;
        }

        private static bool WasCausedByExpectedCancellation(OperationCanceledException oce, CancellationToken token)
        {
            // Only a cancellation raised through the caller's own token counts as expected. A
            // cancellation carrying any other token fails the equality check and is rethrown
            // unchanged.
            return token.IsCancellationRequested &&
                   oce.CancellationToken == token &&
                   token != CancellationToken.None;
        }

        private static async Task AddRequestInfoToExceptionData(Exception ex, HttpRequestMessage request, bool isCancellationRequested)
        {
            // capture as much info about the request as possible so that failures can be debugged later
            if (request != null)
            {
                // Data.Add throws on a duplicate key, so this must run at most once per exception.
                ex.Data.Add("http method", request.Method.Method);
                ex.Data.Add("request uri", request.RequestUri.AbsoluteUri);
                ex.Data.Add("cancelled", isCancellationRequested);
                if (request.Content != null)
                {
                    string requestData = null;
                    try
                    {
                        requestData = await request.Content.ReadAsStringAsync();
                    }
                    catch (Exception)
                    {
                        // the content may no longer be readable; the original exception is kept as it is
                    }
                    if (!string.IsNullOrEmpty(requestData))
                    {
                        ex.Data.Add("request content", requestData);
                    }
                }
            }
        }
    }

    public class TimedHttpRequestCompletionEventArgs : EventArgs
    {
        public HttpRequestMessage Request { get; }
        public HttpResponseMessage Response { get; }
        public Guid TraceId { get; }

        public TimedHttpRequestCompletionEventArgs(HttpRequestMessage request, HttpResponseMessage response, Guid traceId)
        {
            Request = request;
            Response = response;
            TraceId = traceId;
        }
    }
}
