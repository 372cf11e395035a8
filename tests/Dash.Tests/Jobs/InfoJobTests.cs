/*
 * Covers the information pages for the sample user: phrase recordings fetched from the server,
 * culture notes, company locations mapped and dialled, advisor numbers filtered by opening day,
 * and feedback and rating. xUnit creates a new class instance for each test, so the field
 * initializer starts a fresh app and backend per test and Dispose shuts them down. The Collection
 * attribute places these tests with the other data-store tests, so they never run in parallel with
 * them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Dash.Common.Localization.Resources;
using Dash.Tests.Host;
using DashServer;
using Newtonsoft.Json.Linq;
using Xunit;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Jobs
{
    // Language phrases, culture notes, office locations, calling the advisor and contacting the travel
    // company; Alex of the sample data, through the phone and the stand-in backend.
    [Collection(TestData.Name)]
    public sealed class InfoJobTests : IDisposable
    {
        private readonly AppDriver _app = AppDriver.StartWithBackend(false);

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Looked up on each access, so assertions see the store's current object. Single throws if
        /// the email is missing or appears twice.
        /// </summary>
        private UserAccount Alex => _app.Server.Store.Users.Single(u => u.Email == "alex.morgan@example.com");

        /// <summary>
        /// Signs in and opens a tool from More &gt; Tools. It waits for the tool's label before
        /// tapping, because the list may not be shown yet.
        /// </summary>
        private void OpenTool(string tool)
        {
            _app.SignIn();
            _app.Tap(LocalizedStrings.More);
            _app.Tap(LocalizedStrings.Tools);
            _app.WaitFor(tool);
            _app.Tap(tool);
        }

        [Fact]
        public void APhrasesRecordingIsDownloadedFromTheServerAndPlayedAndDownloadAllFetchesTheRest()
        {
            OpenTool(LocalizedStrings.LanguagePhrases);
            _app.WaitFor("German");
            _app.Tap("German");
            _app.WaitFor("Hallo");
            var phrases = Path.Combine(_app.Phone.DataDirectory, "Phrases");

            // The muted speaker icon marks a phrase whose recording is not yet on the phone; the
            // check after Download All expects no such icon to remain.
            _app.Tap("ic_volume_off.png");
            var sound = _app.Shown.Last(s => s.StartsWith("[sound] "));
            // Cuts the file name out of a line shaped like "[sound] name (…)". The name starts
            // after the 8 characters of "[sound] " and ends before " (", so its length is
            // IndexOf(" (") - 8.
            var played = Path.Combine(phrases, sound.Substring(8, sound.IndexOf(" (") - 8));
            // A WAV file begins with the ASCII bytes RIFF, so the played file must be a real
            // recording.
            Assert.Equal("RIFF", Encoding.ASCII.GetString(File.ReadAllBytes(played), 0, 4));

            _app.Tap("Download Phrases Below");
            Assert.DoesNotContain("ic_volume_off", _app.Screen());
            // After Download All, the Phrases folder holds four files: the one played earlier plus
            // the rest.
            Assert.Equal(4, Directory.GetFiles(phrases).Length);
        }

        [Fact]
        public void ACountrysCultureNotesOpenAsItsPage()
        {
            OpenTool(LocalizedStrings.CultureNotes);
            _app.WaitFor("Japan");
            _app.Tap("Japan");

            Assert.Contains("web page: (html \"Japan\"", _app.WaitFor("== CultureNotesDetailPage =="));
        }

        [Fact]
        public void AnOfficeWithoutCoordinatesIsGeocodedAndMappedWithTheHotelsNearItAndItsPhoneDials()
        {
            _app.SignIn();
            _app.Tap(LocalizedStrings.More);
            _app.WaitFor(LocalizedStrings.CompanyLocations);
            _app.Tap(LocalizedStrings.CompanyLocations);
            _app.WaitFor("Example Corp San Francisco");
            _app.Tap("Example Corp San Francisco");
            _app.WaitFor("San Francisco Innovation Lab");

            // The dialled number is the shown one without spaces and dashes: "+1 415-555-0131"
            // becomes +14155550131.
            _app.Tap("+1 415-555-0131");
            Assert.Contains("[dial] +14155550131", _app.Shown);

            // Tapping the office shows the map. The map is expected to carry the office pin and
            // the nearby Union Square Hotel, and not the Loop Tower Hotel.
            _app.Tap("San Francisco Innovation Lab");
            var map = _app.WaitFor("== MapPage ==");
            Assert.Contains("pin \"San Francisco Innovation Lab\"", map);
            Assert.Contains("pin \"Union Square Hotel\"", map);
            Assert.DoesNotContain("Loop Tower Hotel", map);
        }

        [Fact]
        public void CallAdvisorOffersOnlyTheNumbersOpenNowInTheirTimeZoneAndDialsTheChosenOne()
        {
            // Takes tomorrow's weekday in Tokyo. A line open only on that day is closed today in
            // its own time zone, whenever the test runs, so the sheet must leave it out.
            var tomorrowInTokyo = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Asia/Tokyo").AddDays(1).DayOfWeek;
            lock (_app.Server.Store.Sync)
            {
                Alex.Profile["phoneNumbers"] = JArray.FromObject(new[]
                {
                    new { number = "+1 800 555 0100", title = "Primary", dayOfWeek = "", timezone = "America/Chicago" },
                    new { number = "+81 3 5555 0100", title = "Tokyo desk", dayOfWeek = tomorrowInTokyo.ToString(), timezone = "Asia/Tokyo" },
                });
            }

            _app.SignIn();
            _app.Tap(LocalizedStrings.CallAdvisor);
            var sheet = _app.WaitFor(LocalizedStrings.TapToCall);
            Assert.DoesNotContain("Tokyo desk", sheet);

            // The sheet lists the number with dashes; the dial line carries digits only.
            _app.Answer("Primary: +1 800-555-0100");
            Assert.Contains("[dial] +18005550100", _app.Shown);
        }

        [Fact]
        public void FeedbackReachesTheServerAndRateDashOpensTheStorePage()
        {
            _app.SignIn();
            _app.Tap(LocalizedStrings.More);
            _app.Tap(LocalizedStrings.ContactUs);
            Assert.Contains("\"International\" · \"+44 20 7946 0018\"", _app.WaitFor("+44 20 7946 0018"));

            _app.Type(LocalizedStrings.Comments, "The hotel map saved my day");
            _app.Tap(LocalizedStrings.Send);
            _app.WaitFor("Thank you for your feedback.");
            _app.Answer(LocalizedStrings.OK);
            // Equal requires the user's feedback list to hold just this comment, so the sample
            // user starts with none.
            Assert.Equal(new[] { "The hotel map saved my day" }, Alex.Feedback);

            _app.Tap(LocalizedStrings.RatingsRateDashMobile);
            // Only the prefix is checked; the rest of the store link is whatever id the app sends.
            Assert.Contains(_app.Shown, s => s.StartsWith("[url] market://details?id="));
        }
    }
}
