/*
 * Each test gets its own app and backend, created by the field initializer and disposed by xunit
 * through IDisposable. The app starts signed out, so a test can add server data before calling
 * SignIn. Tests change the user's server record directly and read it back after the app acts,
 * calling Settle first where the app's requests may still be running.
 */
using System;
using System.Linq;
using System.Threading;
using Dash.Common.Localization.Resources;
using Dash.Tests.Host;
using DashServer;
using Xunit;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Jobs
{
    // The Alerts and News tabs, push messages and notification settings; Alex of the sample data,
    // through the phone and the stand-in backend.
    [Collection(TestData.Name)]
    public sealed class AlertJobTests : IDisposable
    {
        /// <summary>
        /// xunit creates a new instance for every test, so each test gets a fresh app process, data
        /// folder and backend.
        /// </summary>
        private readonly AppDriver _app = AppDriver.StartWithBackend(false);

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Looks the user up again on every access, so assertions see the store's current record.
        /// </summary>
        private UserAccount Alex => _app.Server.Store.Users.Single(u => u.Email == "alex.morgan@example.com");

        [Fact]
        public void TheAlertsTabShowsTheAlertsWithTheirButtonsMarksThemReadAndDeletesThem()
        {
            // The alert data holds a web link and a phone number separated by a space, which gives
            // the alert both a View button and a call button.
            Alerts.Add(Alex, "Advisory", "info", "Lounge closed", "The JFK lounge is closed today.", DateTimeOffset.UtcNow,
                data: _app.Server.BaseUrl + "web/lounges +1 212-555-0147");
            _app.SignIn();
            // The tab title counts unread alerts, and that count includes the alert added above.
            _app.WaitFor(LocalizedStrings.Alerts + " (4)");

            _app.Tap(LocalizedStrings.Alerts);
            var screen = _app.WaitFor("Lounge closed");
            Assert.Contains("[" + LocalizedStrings.View + "]", screen);
            Assert.Contains("[" + string.Format(LocalizedStrings.CallNumberFormat, "+1 212-555-0147") + "]", screen);
            Assert.Contains("[" + LocalizedStrings.Accept + "]", screen);
            // Opening the tab marks the alerts read, so the count leaves the title.
            Assert.DoesNotContain(LocalizedStrings.Alerts + " (", screen);
            _app.Phone.Settle();
            Assert.All(Alex.Alerts, a => Assert.True((bool)a["read"]));

            Alerts.Add(Alex, "DepGate", "warning", "Gate change", "UA 637 now departs from gate F12.", DateTimeOffset.UtcNow);
            // Refresh on the phone pulls the alert just added on the server into the open tab.
            _app.Phone.Refresh();
            _app.WaitFor("gate F12");

            _app.Tap(LocalizedStrings.View);
            // View opens the alert's link on an in-app web page.
            _app.WaitFor("web page: " + _app.Server.BaseUrl + "web/lounges");
            _app.Back();

            // Back on the tab, it follows the data again: a declined invitation goes, a pull to refresh ends.
            _app.Tap(LocalizedStrings.Decline);
            Assert.True(SpinWait.SpinUntil(() => !_app.Screen().Contains("Taylor Kim wants to share"), 15000), _app.Screen());
            _app.Phone.Refresh();
            Assert.True(SpinWait.SpinUntil(() => !_app.Screen().Contains("(refreshing…)"), 15000), _app.Screen());

            _app.Tap(LocalizedStrings.DeleteAll);
            _app.Answer(LocalizedStrings.Yes);
            _app.WaitFor(LocalizedStrings.NoAlerts);
            // Delete All empties the server's alert list as well as the screen.
            Assert.Empty(Alex.Alerts);
        }

        [Fact]
        public void TheNewsTabOpensAnItemWithItsTextAndAttachmentsAndALinkItemInTheBrowser()
        {
            _app.SignIn();
            _app.Tap(LocalizedStrings.News);
            _app.WaitFor("Updated hotel rate caps");
            _app.Tap("Updated hotel rate caps");

            var item = _app.WaitFor("== NewsItemPage ==");
            Assert.Contains("Hotel rate caps have been updated for our top ten cities.", item);
            // The item's text is shown without its HTML tags.
            Assert.DoesNotContain("<p>", item);
            _app.Tap("hotel-rate-caps.pdf");
            // An attachment opens outside the app and is recorded in Shown as a [url] entry.
            Assert.Contains("[url] " + _app.Server.BaseUrl + "content/hotel-rate-caps.pdf", _app.Shown);

            _app.Back();
            _app.WaitFor("Winter storms in the Midwest");
            _app.Tap("Winter storms in the Midwest");
            // A news item that is a link opens in the browser straight from the list.
            Assert.Contains("[url] " + _app.Server.BaseUrl + "web/news/winter-storms", _app.Shown);
        }

        [Fact]
        public void PushMessagesShowInTheAppOrInTheTrayAndANewTokenIsRegistered()
        {
            _app.SignIn();
            _app.Phone.Token("fcm-token-42");
            // A token reported while signed in is stored in the user's server record.
            Assert.Equal("fcm-token-42", Alex.PushToken);

            _app.Phone.Push("{\"title\":\"Gate change\",\"body\":\"UA 1423 now departs from gate B7.\",\"type\":\"DepGate\"}");
            // While the app is in front, a push shows as a dialog titled with the message's title.
            Assert.Contains("UA 1423 now departs from gate B7.", _app.WaitFor("┌ dialog: Gate change"));
            _app.Answer(LocalizedStrings.Dismiss);

            // Sleep sends the app to the background, so the next push goes to the tray as a
            // notification.
            _app.Phone.Sleep();
            _app.Phone.Push("{\"title\":\"Flight delayed\",\"body\":\"UA 637 is delayed by 40 minutes.\",\"type\":\"CancelDelay\"}");
            Assert.Contains("[notification] Flight delayed: UA 637 is delayed by 40 minutes.", _app.Shown);

            _app.Phone.OpenNotification();
            Assert.Contains("UA 637 is delayed by 40 minutes.", _app.WaitFor("┌ dialog: Flight delayed"));

            // Tapped once Dash's process has ended, the notification starts it with the same extras; View opens Alerts.
            _app.Restart("--push", "Flight delayed|UA 637 is delayed by 40 minutes.");
            _app.WaitFor("┌ dialog: Flight delayed");
            _app.Answer(LocalizedStrings.View);
            _app.WaitFor("[" + LocalizedStrings.Alerts + "]");
        }

        [Fact]
        public void NotificationSettingsAreSavedOnTheServerAndShownSavedOnANewStart()
        {
            _app.SignIn();
            _app.Tap(LocalizedStrings.More);
            _app.Tap(LocalizedStrings.Settings);
            _app.Tap(LocalizedStrings.PushNotifications);
            _app.WaitFor("Gate changes");
            _app.Toggle("Gate changes");
            _app.Back();
            _app.Tap(LocalizedStrings.EmailNotifications);
            _app.WaitFor("Travel advisories");
            _app.Toggle("Travel advisories");
            _app.Phone.Settle();

            // The toggled settings are keys in the server's settings maps, and each toggle turned
            // its setting off.
            Assert.False(Alex.PushSettings["GateChange"]);
            Assert.False(Alex.EmailSettings["TravelAdvisory"]);

            _app.Restart();
            _app.Tap(LocalizedStrings.More);
            _app.Tap(LocalizedStrings.Settings);
            _app.Tap(LocalizedStrings.PushNotifications);
            var push = _app.WaitFor("Gate changes");
            // Carriage returns are removed so that the two-line switch layout matches whether the
            // screen uses CRLF or LF.
            Assert.Contains("• \"Gate changes\"\n      switch [off]", push.Replace("\r", ""));
            // A setting that was not touched is still on after the restart.
            Assert.Contains("• \"Flight status\"\n      switch [on]", push.Replace("\r", ""));
        }
    }
}
