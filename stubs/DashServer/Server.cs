// Stand-in for the Dash backend: starts the web server (REST API, chat hub, Google Maps paths, files) on 127.0.0.1.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DashServer
{
    public static class Server
    {
        public const string HubPath = "/chathub";
        private static readonly Regex RepeatedSlashes = new Regex("/{2,}", RegexOptions.Compiled);

        /// <summary>
        /// Starts the server on <paramref name="url"/> (http://127.0.0.1:PORT; port 0 picks a free one) with the
        /// data of <paramref name="dataPath"/>. Dispose the result to stop it.
        /// </summary>
        public static RunningServer Start(string url, string dataPath, TextWriter log = null)
        {
            var uri = new Uri(url);
            if (uri.Host != "127.0.0.1")
            {
                throw new ArgumentException("The server listens on 127.0.0.1 only.", nameof(url));
            }

            var store = DataStore.Load(Path.GetFullPath(dataPath), DateTimeOffset.Now);
            var chat = new ChatSessions();

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(Server).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
                // No configuration file watchers: tests start many servers.
                Args = new[] { "--hostBuilder:reloadConfigOnChange=false" }
            });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"{uri.Scheme}://127.0.0.1:{uri.Port}");
            builder.Services.AddSingleton(store);
            builder.Services.AddSingleton(chat);
            builder.Services.AddSignalR().AddNewtonsoftJsonProtocol();

            var app = builder.Build();

            // The client sends /api//login: collapse repeated slashes before routing.
            app.Use(async (context, next) =>
            {
                string path = context.Request.Path.Value ?? string.Empty;
                if (path.Contains("//"))
                {
                    context.Request.Path = new PathString(RepeatedSlashes.Replace(path, "/"));
                }

                if (log != null)
                {
                    await next();
                    lock (log)
                    {
                        log.WriteLine($"{context.Request.Method} {path}{context.Request.QueryString} -> {context.Response.StatusCode}");
                    }

                    return;
                }

                await next();
            });
            app.UseWebSockets();
            app.UseRouting();

            var routes = new Routes(app, store);
            AccountRoutes.Map(routes);
            TripRoutes.Map(routes);
            UserRoutes.Map(routes);
            ProfileRoutes.Map(routes);
            ContentRoutes.Map(routes);
            FileRoutes.Map(app, store);
            MapsRoutes.Map(app, store);
            AdvisorRoutes.Map(app, chat);
            app.MapHub<ChatHub>(HubPath, options =>
                options.Transports = HttpTransportType.ServerSentEvents | HttpTransportType.LongPolling | HttpTransportType.WebSockets);
            routes.MapApiFallback();

            app.StartAsync().GetAwaiter().GetResult();

            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
            string address = addresses.First().Replace("localhost", "127.0.0.1").Replace("[::1]", "127.0.0.1").TrimEnd('/') + "/";
            return new RunningServer(app, address, store, chat);
        }
    }

    /// <summary>A started server: its base URL (ends with '/'), its data, its chat sessions.</summary>
    public sealed class RunningServer : IDisposable, IAsyncDisposable
    {
        private readonly WebApplication _app;
        private bool _stopped;

        internal RunningServer(WebApplication app, string baseUrl, DataStore store, ChatSessions chat)
        {
            _app = app;
            BaseUrl = baseUrl;
            Store = store;
            Chat = chat;
        }

        public string BaseUrl { get; }

        public string ChatHubUrl => BaseUrl + Server.HubPath.TrimStart('/');

        public DataStore Store { get; }

        public ChatSessions Chat { get; }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            if (_stopped)
            {
                return;
            }

            _stopped = true;
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}
