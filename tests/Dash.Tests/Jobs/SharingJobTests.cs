using System;
using System.IO;
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Tests.Host;
using DashServer;
using Xunit;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Jobs
{
    // Adding a trip to the phone's calendar, sharing it, sharing trips with people, calendar
    // subscriptions; Alex of the sample data, through the phone and the stand-in backend.
    [Collection(TestData.Name)]
    public sealed class SharingJobTests : IDisposable
    {
        /// <summary>
        /// The calendar provider's events table. The add-to-calendar test reads the event titles
        /// written here.
        /// </summary>
        private const string Events = "content://com.android.calendar/events";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own app and backend
        /// run, and store changes don't carry over.
        /// </summary>
        private readonly AppDriver _app = AppDriver.StartWithBackend(true);

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Single throws when no user, or more than one, has the address, so a missing sample user
        /// fails the test here.
        /// </summary>
        private UserAccount User(string email) => _app.Server.Store.Users.Single(u => u.Email == email);

        // The Boston trip's detail page with its floating menu open.
        private void OpenBostonTripMenu()
        {
            _app.Tap(LocalizedStrings.AllTrips);
            _app.WaitFor("Boston client workshop");
            _app.Tap("Boston client workshop");
            _app.WaitFor("== TripDetailPage ==");
            _app.Tap("ic_fab_open");
        }

        [Fact]
        public void AddToCalendarWritesTheChosenSegmentsToThePhonesCalendar()
        {
            // A phone without a calendar: the page says so (once the calendar permission is asked for) and closes.
            _app.Phone.DeleteRows("content://com.android.calendar/calendars");
            OpenBostonTripMenu();
            _app.Tap(LocalizedStrings.AddToCalendar);
            _app.WaitFor(LocalizedStrings.NoCalendars);
            _app.Answer(LocalizedStrings.OK);
            _app.WaitFor("== TripDetailPage ==");

            // The phone's own calendar is there again in a new run of the stand-in phone.
            _app.Restart();
            OpenBostonTripMenu();
            _app.Tap(LocalizedStrings.AddToCalendar);
            _app.WaitFor("Back Bay Harbor Hotel");
            // Toggling the hotel takes it out of the chosen segments, so only the two Acela
            // segments should become events.
            _app.Toggle("Back Bay Harbor Hotel");
            _app.Tap(LocalizedStrings.Save);

            Assert.Contains("[toast] " + LocalizedStrings.CalendarEventsAdded, _app.Shown);
            // The titles are sorted so the comparison doesn't depend on the order of the
            // provider's rows.
            Assert.Equal(new[] { "Acela 2151", "Acela 2170" }, _app.Phone.Rows(Events, "title").OrderBy(t => t));
        }

        [Fact]
        public void ATripIsSharedAsTextOrAsACalendarFileByEmail()
        {
            OpenBostonTripMenu();
            _app.Tap(LocalizedStrings.ShareMyTrips);
            _app.WaitFor(LocalizedStrings.CalendarEvents);
            _app.Tap(LocalizedStrings.CalendarEvents);
            // The format is switched to text. A second share later switches it back, so each kind
            // appears once.
            _app.Answer(LocalizedStrings.Text);
            _app.Tap(LocalizedStrings.Save);

            // Single also proves that the text share produced exactly one share entry.
            var text = _app.Shown.Single(s => s.StartsWith("[share] "));
            Assert.Contains("Acela 2151", text);
            Assert.Contains("Back Bay Harbor Hotel", text);

            _app.Tap(LocalizedStrings.Text);
            _app.Answer(LocalizedStrings.CalendarEvents);
            _app.Tap(LocalizedStrings.Save);

            var email = _app.Shown.Single(s => s.StartsWith("[email] "));
            // The attachment path follows the "attachments: " label. The file is read from disk,
            // so it must exist after sharing.
            var file = email.Substring(email.IndexOf("attachments: ", StringComparison.Ordinal) + "attachments: ".Length);
            Assert.EndsWith("DashTrips.ics", file);
            Assert.Contains("SUMMARY:Back Bay Harbor Hotel", File.ReadAllText(file));
        }

        [Fact]
        public void TripsAreSharedWithAPickedContactAndSharesAreEditedDeletedAndAnswered()
        {
            _app.Tap(LocalizedStrings.More);
            _app.Tap(LocalizedStrings.ShareMyTrips);
            var requests = _app.WaitFor("Sam Rivera");
            // WaitFor returns the screen, which also holds Taylor's pending request that is
            // accepted at the end.
            Assert.Contains("\"Itinerary shared Taylor Kim, taylor.kim@example.com - Austin conference\"", requests);

            // Sam shares trips with Alex: turning their alerts off warns that Sam can no longer share alerts.
            _app.Tap("Sam Rivera");
            _app.Toggle(LocalizedStrings.SharedTripsAlertShareLabel);
            _app.Tap(LocalizedStrings.Send);
            _app.WaitFor("stop \"Sam Rivera\" from");
            // Cancel discards the alert change, and Back leaves Sam's share without saving it.
            _app.Answer(LocalizedStrings.Cancel);
            _app.Back();

            _app.Tap(LocalizedStrings.ShareMyTrips);
            _app.Tap("ic_add.png");
            _app.Answer("Jordan Lee");
            _app.Phone.Pick("NYP - BOS");
            _app.Tap(LocalizedStrings.Send);
            _app.WaitFor(LocalizedStrings.SuccessfullySharedTrip);
            _app.Answer(LocalizedStrings.OK);

            var alex = User("alex.morgan@example.com");
            // Viewer can be null on some shares, hence the null-conditional access.
            var jordan = _app.Server.Store.Shares.Single(s => s.Owner == alex && s.Viewer?.Email == "jordan.lee@example.com");
            Assert.Equal("BT7M2R", jordan.TripId);
            // A new share starts with alerts off.
            Assert.False(jordan.ShareAlerts);

            // Edit: Jordan gets the alerts too.
            _app.Tap("Jordan Lee");
            _app.Toggle(LocalizedStrings.SharedTripsAlertShareLabel);
            _app.Tap(LocalizedStrings.Send);
            _app.WaitFor("== TripSharingPage ==");
            // This is checked only after the sharing page is back, so the server has handled the
            // edit.
            Assert.True(jordan.ShareAlerts);

            // Delete: Sam's trips, shared with Alex, are the first in the list.
            var sams = _app.Server.Store.Shares.Single(s => s.Owner.Email == "sam.rivera@example.com" && s.Viewer == alex);
            _app.Tap("ic_trash.png");
            _app.Answer(LocalizedStrings.Yes);
            _app.WaitFor(LocalizedStrings.ShareDeleted);
            _app.Answer(LocalizedStrings.OK);
            Assert.DoesNotContain(sams, _app.Server.Store.Shares);

            // Answer Taylor's request to share her trip.
            _app.Tap(LocalizedStrings.Accept);
            _app.WaitFor("Taylor Kim");
            // Single requires that Taylor owns exactly one share in the sample data.
            Assert.Equal(ShareState.Accepted, _app.Server.Store.Shares.Single(s => s.Owner.Email == "taylor.kim@example.com").State);
        }

        [Fact]
        public void CalendarSubscriptionsAreAddedAndDeletedOnTheServer()
        {
            _app.Tap(LocalizedStrings.More);
            _app.Tap(LocalizedStrings.Settings);
            _app.Tap(LocalizedStrings.SharedCalendars);
            _app.WaitFor("alex.morgan@example.com");

            // A pull reloads the list and its spinner stops.
            var loads = _app.Requests("/api//calendar/settings");
            _app.Phone.Refresh();
            _app.WaitFor("list:");
            Assert.True(_app.Requests("/api//calendar/settings") > loads);
            _app.Tap(LocalizedStrings.CalendarSubscription_Add_PageTitle);
            _app.Tap("ic_add.png");
            _app.Answer("Jordan Lee");
            _app.Tap(LocalizedStrings.Send);
            _app.WaitFor("jordan.lee@example.com");

            // The trash icon of the first row: Alex's own subscription.
            _app.Tap("ic_trash.png");
            _app.Answer(LocalizedStrings.OK);
            // Settle lets the delete reach the server before the store is read.
            _app.Phone.Settle();

            Assert.Equal(new[] { "jordan.lee@example.com" }, User("alex.morgan@example.com").CalendarSubscriptions.Select(c => c.Email));
            // The deleted subscription must also be gone from the list on screen.
            Assert.DoesNotContain("alex.morgan@example.com", _app.Screen());
        }
    }
}
