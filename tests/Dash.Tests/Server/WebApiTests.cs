/*
 * Runs WebApi against the in-process sample backend: requests made before login yield null, and
 * requests made with the token returned by login succeed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data;
using Xunit;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Server
{
    // WebApi, as the app creates it, against the stand-in backend with its sample data.
    [Collection(TestData.Name)]
    public sealed class WebApiTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts its own server and
        /// reinitializes the static WebApi.Instance.
        /// </summary>
        private readonly SampleBackend _backend = new SampleBackend();

        public void Dispose() => _backend.Dispose();

        [Fact]
        public async Task WithoutATokenTheServerAnswers401AndWebApiGivesNothing()
        {
            Assert.Null(await WebApi.Instance.GetUserAsync(CancellationToken.None));
            Assert.Null(await WebApi.Instance.GetTripsAsync(CancellationToken.None));

            // The backend's token delegates read UserToken on every request, so setting it here
            // changes the calls that follow.
            _backend.UserToken = (await WebApi.Instance.LoginAsync("alex.morgan@example.com", "Travel-2024", "@2x")).UserId;

            Assert.Equal("alex.morgan@example.com", (await WebApi.Instance.GetUserAsync(CancellationToken.None)).Email);
        }
    }
}
