/*
 * Exercises DataLayer's choice between its SQLite cache and the server, using a LocalServer whose
 * reply each test sets. Each test first opens the DataLayer database in a new folder and resets
 * it. To age cached rows, a test writes their LastUpdate column straight into the database file.
 * The server's request count shows which calls went over the network.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Util.Values;
using SQLite;
using Xunit;

namespace Dash.Tests.Data
{
    /// <summary>
    /// Joins the DataStore collection, whose tests never run in parallel, because DataLayer, WebApi
    /// and the database folder are shared by the whole process.
    /// </summary>
    [Collection(DataStore.Name)]
    public class DataLayerTests : IDisposable
    {
        private readonly LocalServer _server = new LocalServer();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server, and WebApi
        /// is created again to point at that server's port.
        /// </summary>
        public DataLayerTests() => DataStore.UseServer(_server.BaseUrl);

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// Returns the database file path so tests can edit rows directly. The reset drops whatever
        /// the DataLayer singleton cached in an earlier test.
        /// </summary>
        private static Task<string> FreshDataLayerAsync() => DataStore.OpenInFreshFolderAsync(async () =>
        {
            await DataLayer.Instance.InitializeDatabase(false);
            await DataLayer.Instance.ResetDatabase(CancellationToken.None);
        });

        [Fact]
        public async Task NewsComeFromTheCacheOrTheServerAsTheOptionsSay()
        {
            var file = await FreshDataLayerAsync();
            var news = "first";
            // The lambda reads news when a request arrives, so assigning news changes what the
            // next request returns, not what is already cached.
            _server.Answer = _ => $"{{\"clientName\":\"{news}\",\"categories\":[]}}";

            // Trace: ForceServer makes request 1 and caches "first". After news becomes "second",
            // ForceCache and Default both still return "first". The single recorded request shows
            // Default used the fresh cache without asking the server.
            Assert.Equal("first", (await DataLayer.Instance.GetNewsAsync(default, DataSourceOptions.ForceServer)).ClientName);
            news = "second";
            Assert.Equal("first", (await DataLayer.Instance.GetNewsAsync(default, DataSourceOptions.ForceCache)).ClientName);
            Assert.Equal("first", (await DataLayer.Instance.GetNewsAsync(default, DataSourceOptions.Default)).ClientName);
            Assert.Single(_server.Requests);

            // ForceServer goes to the server again (request 2) and replaces the cached news with
            // "second".
            Assert.Equal("second", (await DataLayer.Instance.GetNewsAsync(default, DataSourceOptions.ForceServer)).ClientName);

            news = "third";
            using (var connection = new SQLiteConnection(file))
            {
                // Moving LastUpdate an hour back makes the cached news old enough for Default to
                // fetch again, giving "third" and request 3.
                connection.Execute("update NewsResponse set LastUpdate = ?", DateTime.UtcNow.AddHours(-1));
            }

            Assert.Equal("third", (await DataLayer.Instance.GetNewsAsync(default, DataSourceOptions.Default)).ClientName);
            Assert.Equal(3, _server.Requests.Count);
        }

        [Fact]
        public async Task ASegmentGetsTheForecastForTheDayItEnds()
        {
            await FreshDataLayerAsync();
            string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Three daily forecasts in Fahrenheit, each with a low of 50: today sunny 80, tomorrow
            // rain 70, the day after snow 30.
            _server.Answer = _ => "[" + string.Join(",", new[] { (0, "sunny", 80), (1, "rain", 70), (2, "snow", 30) }
                .Select(f => $"{{\"date\":\"{Day(f.Item1)}T00:00+00:00\",\"icon\":\"{f.Item2}\",\"high\":{f.Item3},\"low\":50}}")) + "]";

            // Both segments end in ORD but on different days. Each should get the forecast whose
            // date is the day of its end, whatever its time and offset.
            var weather = await DataLayer.Instance.GetWeatherAsync(new SegmentEnd { CityCode = "ORD", Date = Day(1) + "T18:30-05:00" }, false, default);
            var later = await DataLayer.Instance.GetWeatherAsync(new SegmentEnd { CityCode = "ORD", Date = Day(2) + "T09:00-05:00" }, false, default);

            Assert.Equal(Images.Weather.Rain, weather.WeatherIcon);
            // The rain day's high of 70 and low of 50 become (70 - 32) × 5 / 9 ≈ 21 and (50 - 32)
            // × 5 / 9 = 10, written as "21°C / 10°C" for the French culture.
            Assert.Equal("21°C / 10°C", weather.GetFormattedTemperatures(new CultureInfo("fr-FR")));
            Assert.Equal(Images.Weather.Snow, later.WeatherIcon);
            // One request serves both calls, so the forecast fetched for ORD also covers the
            // second segment. The false argument shows up in the query as train=False.
            Assert.Contains("/weather/ORD?train=False", _server.Requests.Single());
        }

        [Fact]
        public async Task CachedInvoicesStayWhenTheServerFails()
        {
            var file = await FreshDataLayerAsync();
            // An invoice page holding a single invoice, which the first Default call fetches
            // (request 1) and caches.
            _server.Answer = _ => "{\"total\":1,\"page\":0,\"last\":1,\"invoices\":[{\"uid\":\"9a7b5c3d-1e2f-4a6b-8c0d-2e4f6a8b0c1d\",\"pnrLocator\":\"KX4T9Q\"}]}";
            Assert.Single(await DataLayer.Instance.GetInvoicesAsync(default, DataSourceOptions.Default));

            using (var connection = new SQLiteConnection(file))
            {
                // Moving LastUpdate two days back makes the cached invoices old enough for Default
                // to ask the server again.
                connection.Execute("update InvoiceSearchResult set LastUpdate = ?", DateTime.UtcNow.AddDays(-2));
            }

            // The server now answers with HTML, which cannot be parsed as invoices. Default still
            // makes request 2 but returns the cached invoice instead of failing, and the
            // ForceCache call shows the failed refresh left the cache in place.
            _server.Answer = _ => "<html>Bad gateway</html>";
            Assert.Equal("KX4T9Q", (await DataLayer.Instance.GetInvoicesAsync(default, DataSourceOptions.Default)).Single().PnrLocator);
            Assert.Equal(2, _server.Requests.Count);
            Assert.Single(await DataLayer.Instance.GetInvoicesAsync(default, DataSourceOptions.ForceCache));
        }
    }
}
