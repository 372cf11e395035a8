/*
 * Runs the profile tasks from the More page through AppDriver: an invoice PDF saved, opened and
 * mailed; membership numbers changed and written back to the server's store; the display culture
 * kept across a restart; the tour; and the developer page's test crash. Each test starts and
 * disposes its own app in a using block. Assertions read the screen text that WaitFor returns, the
 * Shown log of phone actions, or the store.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Tests.Data;
using Dash.Tests.Host;
using Xunit;

namespace Dash.Tests.Jobs
{
    // Invoices, membership numbers, language and culture, the tour, the developer page: each done
    // as a user does it on the phone stand-in, against the stand-in backend with its sample data (user Alex Morgan).
    [Collection(DataStore.Name)]
    public class ProfileJobTests
    {
        [Fact]
        public void AnInvoicePdfIsSavedOpenedAndMailed()
        {
            using (var app = AppDriver.StartWithBackend(true))
            {
                app.Tap("More");
                app.Tap(LocalizedStrings.Invoices);
                app.WaitFor("KX4T9Q");
                app.Tap("NYC > CHI > SFO > NYC");
                app.Tap(LocalizedStrings.View);
                app.Tap(LocalizedStrings.Email);

                // Single requires exactly one opened-file line for this invoice: the file opened
                // by View.
                var opened = app.Shown.Single(l => l.StartsWith("[file] ") && l.EndsWith("Invoice-KX4T9Q.pdf (application/pdf)"));
                // Strips the "[file] " prefix and the " (application/pdf)" suffix to get the saved
                // path. The email line must end with the same path, so the mail attaches the very
                // file that was opened.
                var pdf = opened.Substring("[file] ".Length, opened.Length - "[file] ".Length - " (application/pdf)".Length);
                // Every PDF begins with %PDF.
                Assert.StartsWith("%PDF", File.ReadAllText(pdf));
                Assert.Contains(app.Shown, l => l.StartsWith("[email] ") && l.EndsWith("attachments: " + pdf));
            }
        }

        [Fact]
        public void MembershipNumbersAreCopiedDeletedAndAdded()
        {
            using (var app = AppDriver.StartWithBackend(true))
            {
                app.Tap("More");
                app.Tap(LocalizedStrings.MembershipNumbers);
                app.WaitFor("UA4829317");
                app.Tap("UA4829317");
                app.Tap(LocalizedStrings.Delete);
                app.Answer(LocalizedStrings.Yes);
                app.Tap(LocalizedStrings.AddMembershipNumber);
                app.Tap(LocalizedStrings.Hotel);
                app.Pick("Marriott");
                app.Type(LocalizedStrings.MembershipNumber, "MR123456");
                app.Toggle(LocalizedStrings.DataAcceptance_LinkLabel);
                app.Tap(LocalizedStrings.Save);
                // The new hotel membership shows as its vendor code and name.
                var screen = app.WaitFor("MC - Marriott");

                // The earlier tap on the number put it on the clipboard before it was deleted.
                Assert.Contains("[clipboard] UA4829317", app.Shown);
                Assert.DoesNotContain("UA4829317", screen);
                // Read under Store.Sync. The airline list must now be empty, so the deleted number
                // was the only airline membership there.
                lock (app.Server.Store.Sync)
                {
                    var saved = app.Server.Store.Users.Single(u => u.Email == "alex.morgan@example.com").Memberships;
                    Assert.Empty(saved["airlineMemberships"]);
                    Assert.Contains(saved["hotelMemberships"], m => (string)m["vendor"] == "MC" && (string)m["memberNumber"] == "MR123456");
                }
            }
        }

        [Fact]
        public void TheChosenLanguageAndCultureIsKeptForTheNextStart()
        {
            // Started in German, where invoice dates are expected as two digits, a dot, two
            // digits, a dot and four digits.
            using (var app = AppDriver.StartWithBackend(true, "--locale", "de-DE"))
            {
                app.Tap("More");
                app.Tap(LocalizedStrings.Invoices);
                Assert.Matches(@"""\d{2}\.\d{2}\.\d{4}""", app.WaitFor("KX4T9Q"));
                app.Back();
                app.Tap(LocalizedStrings.Settings);
                app.Tap(LocalizedStrings.SystemDefault);
                // Chooses US English by its native name, "English (United States)".
                app.Tap(CultureInfo.GetCultureInfo("en-US").NativeName);
                app.WaitFor("== MainPage ==");

                // Restarted with the German locale argument again, so a US date form afterwards
                // can only come from the saved choice.
                app.Restart("--locale", "de-DE");
                app.Tap("More");
                app.Tap(LocalizedStrings.Invoices);

                // US form: month and day of one or two digits, separated by slashes.
                Assert.Matches(@"""\d{1,2}/\d{1,2}/\d{4}""", app.WaitFor("KX4T9Q"));
            }
        }

        [Fact]
        public void TheTourOpensFromMoreAndGetStartedClosesIt()
        {
            // The first sign-in's tour races with the loading page's timed pop (MyTripViewModel), so the tour is taken
            // from More, where it always opens.
            using (var app = AppDriver.StartWithBackend(true))
            {
                app.Tap("More");
                app.Tap(LocalizedStrings.DashMobileTour);
                app.WaitFor(LocalizedStrings.Tour_Page1Title);

                // Three swipes left take the tour from its first page to the Learn More page,
                // which holds Get Started.
                for (var page = 1; page < 4; page++)
                {
                    app.Phone.Swipe("left");
                }

                app.WaitFor(LocalizedStrings.Tour_LearnMoreTitle);
                app.Tap(LocalizedStrings.GetStarted);
                Assert.StartsWith("== MainPage ==", app.WaitFor("== MainPage =="));
            }
        }

        [Fact]
        public void TheDeveloperPageOpensOnADoubleTapAndItsTestCrashIsReported()
        {
            using (var app = AppDriver.StartWithBackend(true))
            {
                app.Tap("More");
                // The version label's text begins with the app name and " v". A double tap on it
                // reveals the Developer entry.
                app.Phone.DoubleTap(LocalizedStrings.DashMobile + " v");
                app.WaitFor("\"Developer\"");
                app.Tap("Developer");
                app.Tap("Warning: Crash App");

                // The crash is found in the log lines the phone driver collects, as a raygun
                // report of an unhandled exception.
                Assert.Contains(app.Shown, l => l.StartsWith("[log] raygun: Exception: Test exception! [UnhandledException]"));
            }
        }
    }
}
