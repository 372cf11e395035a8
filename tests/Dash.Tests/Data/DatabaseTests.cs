/*
 * Round-trips a trip graph through Database. The JSON below is turned into a TripCollection and
 * saved with its nested trips, tools and segments. It is then read back and checked level by
 * level. Finally it is deleted recursively, and all nine of its tables must be empty.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Data.Models.Dto;
using Newtonsoft.Json;
using Xunit;

namespace Dash.Tests.Data
{
    [Collection(DataStore.Name)]
    public class DatabaseTests
    {
        /// <summary>
        /// One trip with a start, an end, two trip tools and two segments. The first segment has
        /// one tool and the second none, and the segment ends carry city codes but no dates.
        /// </summary>
        private const string TripsJson = @"{""userId"":""user-1"",""trips"":[{""tripId"":""T1"",""title"":""Chicago"",
            ""start"":{""cityCode"":""DFW"",""date"":""2030-05-01T08:00-05:00""},""end"":{""cityCode"":""DFW"",""date"":""2030-05-03T20:00-05:00""},
            ""tools"":[{""name"":""Maps""},{""name"":""Uber""}],
            ""segments"":[
              {""segmentId"":""S1"",""segmentType"":""flight"",""position"":1,""start"":{""cityCode"":""DFW""},""end"":{""cityCode"":""ORD""},""tools"":[{""name"":""FlightAware""}]},
              {""segmentId"":""S2"",""segmentType"":""hotel"",""position"":2,""start"":{""cityCode"":""CHI""},""end"":{""cityCode"":""CHX""}}]}]}";

        [Fact]
        public async Task ATripIsSavedAndReadBackWholeThenDeletedWithItsChildren()
        {
            // A Database of its own, opened in a new folder, so its tables start empty and the
            // Single calls below see only this trip.
            var database = new Database();
            await DataStore.OpenInFreshFolderAsync(() => database.OpenAsync(CancellationToken.None));

            await database.InsertOrReplaceRecursivelyAsync(JsonConvert.DeserializeObject<TripCollection>(TripsJson), CancellationToken.None);

            var saved = (await database.FetchAsync<TripCollection>()).Single();
            var trip = saved.Trips.Single();
            Assert.Equal("T1", trip.TripId);
            // The end date comes back as the exact string that was saved, offset included.
            Assert.Equal(("DFW", "2030-05-03T20:00-05:00"), (trip.TripEnd.CityCode, trip.TripEnd.Date));
            Assert.Equal(new[] { "Maps", "Uber" }, trip.TripTools.Select(t => t.Name));
            // Segments come back in the order they have in the JSON.
            Assert.Equal(new[] { "S1", "S2" }, trip.TripSegments.Select(s => s.SegmentId));
            Assert.Equal(new[] { "DFW-ORD", "CHI-CHX" }, trip.TripSegments.Select(s => s.SegmentStart.CityCode + "-" + s.SegmentEnd.CityCode));
            Assert.Equal("FlightAware", trip.TripSegments[0].SegmentTools.Single().Name);
            // Assert.Empty throws on null, so a segment saved without tools has to read back as an
            // empty list.
            Assert.Empty(trip.TripSegments[1].SegmentTools);

            await database.DeleteRecursivelyAsync(saved, CancellationToken.None);

            // Each table is checked on its own, so a row left in any child table, down to
            // SegmentTool, fails the test.
            Assert.Empty(await database.FetchAsync<TripCollection>());
            Assert.Empty(await database.FetchAsync<Trip>());
            Assert.Empty(await database.FetchAsync<TripStart>());
            Assert.Empty(await database.FetchAsync<TripEnd>());
            Assert.Empty(await database.FetchAsync<TripTool>());
            Assert.Empty(await database.FetchAsync<TripSegment>());
            Assert.Empty(await database.FetchAsync<SegmentStart>());
            Assert.Empty(await database.FetchAsync<SegmentEnd>());
            Assert.Empty(await database.FetchAsync<SegmentTool>());
        }
    }
}
