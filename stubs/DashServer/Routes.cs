// Stand-in for the Dash backend: maps the REST API routes, checks the caller's token, writes replies.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;

namespace DashServer
{
    public sealed class Routes
    {
        private readonly WebApplication _app;
        private readonly DataStore _store;

        public Routes(WebApplication app, DataStore store)
        {
            _app = app;
            _store = store;
        }

        /// <summary>A route that needs a known x-user-id (401 with a message otherwise).</summary>
        public void Api(string verb, string pattern, Func<ApiCall, Reply> handler) => Add(verb, pattern, false, handler);

        /// <summary>A route that works without a token (login, register, …); the caller may still be known.</summary>
        public void Open(string verb, string pattern, Func<ApiCall, Reply> handler) => Add(verb, pattern, true, handler);

        private void Add(string verb, string pattern, bool anonymous, Func<ApiCall, Reply> handler)
        {
            _app.MapMethods(pattern, new[] { verb }, async (HttpContext context) =>
            {
                var call = await ApiCall.CreateAsync(context, _store);
                Reply reply;
                if (!anonymous && call.User == null)
                {
                    reply = Reply.Message(401, "Sign in first: the request has no known x-user-id.");
                }
                else if (call.BodyIsInvalid)
                {
                    reply = Reply.Message(400, "The request body is not valid JSON.");
                }
                else
                {
                    try
                    {
                        lock (_store.Sync)
                        {
                            reply = handler(call);
                        }
                    }
                    catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is InvalidCastException ||
                                               ex is JsonException || ex is InvalidDataException || ex is OverflowException)
                    {
                        reply = Reply.Message(400, "The request is not valid: " + ex.Message);
                    }
                }

                await reply.WriteAsync(context, call.BaseUrl);
            });
        }

        public void MapApiFallback()
        {
            _app.MapFallback("/api/{**rest}", async (HttpContext context) =>
            {
                await Reply.Message(404, $"No such endpoint: {context.Request.Method} {context.Request.Path}").WriteAsync(context, string.Empty);
            });
        }
    }
}
