using System;
using System.IO;
using System.Reflection;
using Dash.Data;
using Dash.Util.Interfaces;
using Backend = DashServer.Server;
using RunningServer = DashServer.RunningServer;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Server
{
    // The stand-in backend with its sample data (stubs/DashServer/data.json), started in-process on a free port,
    // and WebApi wired to it as App.InitializeWebApi does, with the token a test sets.
    internal sealed class SampleBackend : IDisposable
    {
        /// <summary>
        /// data.json is read from the test output folder, so it must be copied there.
        /// </summary>
        public static string DataFile => Path.Combine(AppContext.BaseDirectory, "data.json");

        /// <summary>
        /// Port 0 lets the system pick a free port, and BaseUrl gives the one actually used.
        /// </summary>
        public RunningServer Server { get; } = Backend.Start("http://127.0.0.1:0", DataFile);

        public string UserToken { get; set; } = string.Empty;

        public SampleBackend()
        {
            TestData.UseServer(Server.BaseUrl);
            // The token is read through the lambdas, so setting UserToken later takes effect
            // without creating WebApi again.
            WebApi.CreateInstance(DispatchProxy.Create<IDevice, TestData.Device>(), Server.BaseUrl,
                () => UserToken, () => UserToken);
        }

        public void Dispose() => Server.Dispose();
    }
}
