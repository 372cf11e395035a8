/*
 * Shared plumbing for the data tests: a test collection that runs alone, a helper that opens a
 * database under a new temporary config folder, and the app's singleton set-up aimed at a given
 * base URL. It also holds LocalServer, a loopback HTTP server with a replaceable reply. Tests
 * create a LocalServer, pass its BaseUrl to UseServer and open their database through
 * OpenInFreshFolderAsync. They then set Answer and read Requests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Util;
using Dash.Util.Interfaces;
using Xunit;

namespace Dash.Tests.Data
{
    // DataLayer, WebApi, GoogleMapsApi and the folder Database opens in are process-wide: these tests run alone.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class DataStore
    {
        public const string Name = "DataStore";

        // Database keeps its file under ApplicationData/Data, which on Linux is $XDG_CONFIG_HOME: point that at a new
        // folder while the database opens. Returns the database file.
        public static async Task<string> OpenInFreshFolderAsync(Func<Task> open)
        {
            // Each call gets a unique folder, which is removed with the database inside only when
            // the process exits.
            var folder = Path.Combine(Path.GetTempPath(), "dash-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, true);
            var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                await open();
            }
            finally
            {
                // The variable is restored even when opening throws, and a previous value of null
                // removes it again.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            }

            // The path is built from the folder rather than asked of Database, so it holds only
            // while Database keeps its file at Data/dash.sqlite under that folder.
            return Path.Combine(folder, "Data", "dash.sqlite");
        }

        // The app's start-up wiring, with the backend at baseUrl.
        public static void UseServer(string baseUrl)
        {
            // DispatchProxy makes an IDevice whose every member call goes to Device.Invoke.
            var device = DispatchProxy.Create<IDevice, Device>();
            // ExceptionHandler and PerformanceMonitor are made once per process. WebApi is created
            // on every call, so each test's server port takes effect.
            if (ExceptionHandler.Instance == null)
            {
                ExceptionHandler.CreateInstance(string.Empty, null, null, device, null);
            }

            if (PerformanceMonitor.Instance == null)
            {
                PerformanceMonitor.CreateInstance(null);
            }

            WebApi.CreateInstance(device, baseUrl, () => "user-1", () => "user-1");
        }

        public class Device : DispatchProxy
        {
            /// <summary>
            /// Members that return string give "test", and every other member gets null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.ReturnType == typeof(string) ? "test" : null;
        }
    }

    // An HTTP server on 127.0.0.1 that answers every request with Answer(pathAndQuery) and keeps what it was asked.
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalServer()
        {
            // Port 0 lets the operating system pick a free port. The probe is stopped so that the
            // HttpListener can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // The serving loop runs in the background, and the constructor returns once the
            // listener has started.
            _ = Task.Run(ServeAsync);
        }

        public string BaseUrl { get; }

        public List<string> Requests { get; } = new List<string>();

        /// <summary>
        /// Until a test sets Answer, every request gets an empty JSON object.
        /// </summary>
        public Func<string, string> Answer { get; set; } = _ => "{}";

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // When Dispose closes the listener, the pending wait throws and the loop ends.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // RawUrl holds the path and query, for example "/weather/ORD?train=False".
                var path = context.Request.RawUrl;
                // The loop runs on a pool thread while the test reads Requests, hence the lock
                // around each add.
                lock (Requests)
                {
                    Requests.Add(path);
                }

                // Requests are served one at a time, because the next wait starts only after this
                // reply is written. The content type says JSON even when Answer returns HTML.
                var body = Encoding.UTF8.GetBytes(Answer(path));
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
