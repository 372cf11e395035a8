/*
 * Runs account flows on the phone host against the backend that AppDriver starts, and checks both
 * the screen and the backend's store: a refused sign-in, password reset, registration with its
 * data-terms audit, sign-out, masquerading and the privacy link. Each test starts its own app and
 * backend with StartWithBackend and disposes them through using. Taps and waits match the
 * localized strings the app shows, so changing a resource text changes what the tests look for.
 */
using Dash.Common.Localization.Resources;
using Dash.Data.Models.DataAudit;
using Dash.Tests.Data;
using Dash.Tests.Host;
using Xunit;

namespace Dash.Tests.Jobs
{
    // The account jobs run on the phone stand-in against the stand-in backend, as a user does them.
    [Collection(DataStore.Name)]
    public class AccountJobTests
    {
        private const string Alex = "alex.morgan@example.com";

        [Fact]
        public void SignInShowsTheServersRefusalThenOpensTheTabsAndRegistersThePushToken()
        {
            using (var app = AppDriver.StartWithBackend(false))
            {
                // The push token is set on the phone before signing in, and the last assertion
                // finds it in the server's user record.
                app.Phone.Token("fcm-token-alex");

                app.Type(LocalizedStrings.Username, Alex);
                app.Type(LocalizedStrings.Password, "wrong");
                app.Tap(LocalizedStrings.Login);
                var refused = app.WaitFor("The user name or password is incorrect.");
                // Besides the server's text, the failure dialog carries the app's own message with
                // the user name.
                Assert.Contains(string.Format(LocalizedStrings.UnableToLogin, Alex), refused);
                app.Answer(LocalizedStrings.OK);

                // Back closes the app from the login page; opened again, it is a new activity that shows the refusal too.
                app.Back();
                // Resume reopens the app after Back has closed it, and the login page must appear
                // before anything is typed.
                app.Phone.Resume();
                app.WaitFor("== LoginPage ==");
                app.Type(LocalizedStrings.Username, Alex);
                app.Type(LocalizedStrings.Password, "wrong");
                app.Tap(LocalizedStrings.Login);
                app.WaitFor("The user name or password is incorrect.");
                app.Answer(LocalizedStrings.OK);

                app.SignIn();

                Assert.Contains($"tab bar: [{LocalizedStrings.MyTrip}]", app.Screen());
                // The server's user record holds the token that the phone reported at the start.
                Assert.Equal("fcm-token-alex", app.Server.Store.FindByEmail(Alex).PushToken);
            }
        }

        [Fact]
        public void ForgotPasswordSendsTheResetAndClosesThePage()
        {
            using (var app = AppDriver.StartWithBackend(false))
            {
                app.Tap(LocalizedStrings.ForgotUsernamePassword);
                app.Type(LocalizedStrings.EmailAddress, Alex);
                app.Tap(LocalizedStrings.SendEmail);
                app.WaitFor($"We sent instructions to reset your password to {Alex}.");
                app.Answer(LocalizedStrings.OK);

                // Once the confirmation is dismissed, the reset page closes and the login page is
                // on top again.
                Assert.StartsWith("== LoginPage ==", app.WaitFor("== LoginPage =="));
                Assert.Contains(Alex, app.Server.Store.PasswordResets);

                // An address whose top-level domain has more than four letters is valid too.
                app.Tap(LocalizedStrings.ForgotUsernamePassword);
                app.Type(LocalizedStrings.EmailAddress, "robin@globex.example");
                app.Tap(LocalizedStrings.SendEmail);
                app.WaitFor("We sent instructions to reset your password to robin@globex.example.");
                Assert.Contains("robin@globex.example", app.Server.Store.PasswordResets);
            }
        }

        [Fact]
        public void RegisteringCreatesAnAccountTheNewUserSignsInWith()
        {
            using (var app = AppDriver.StartWithBackend(false))
            {
                // The form is first filled with matching passwords; changing the confirm field
                // then raises the mismatch alert, and restoring it lets registration go on.
                FillRegistration(app, "casey.new@example.com", "Casey");
                // The data terms are accepted first, so only the password mismatch can stop this
                // attempt.
                app.Toggle(LocalizedStrings.DataAcceptance_LinkLabel);
                app.Type(LocalizedStrings.ConfirmPassword, "Secret-2025");
                app.Tap(LocalizedStrings.Register);
                app.WaitFor(string.Format(LocalizedStrings.FieldsMustMatchFormat, LocalizedStrings.Password, LocalizedStrings.ConfirmPassword));
                app.Answer(LocalizedStrings.OK);
                app.Type(LocalizedStrings.ConfirmPassword, "Secret-2024");

                // The record locator icon opens its help page, and going back must keep the typed
                // locator in the form.
                app.Tap(LocalizedStrings.RecordLocator + " icon");
                app.WaitFor("== RecordLocatorPage ==");
                app.Back();
                Assert.Contains("\"KX4T9Q\"", app.WaitFor("== RegisterUserPage =="));

                app.Tap(LocalizedStrings.Register);
                app.WaitFor("Welcome, Casey. Your account has been created");
                app.Answer(LocalizedStrings.OK);

                app.SignIn("casey.new@example.com", "Secret-2024");

                // Picking Canada from the country list is stored on the account as a two-letter
                // code.
                Assert.Equal("CA", app.Server.Store.FindByEmail("casey.new@example.com").WorkCountry);
            }
        }

        [Fact]
        public void DataTermsOpenFromTheLinkAndOnlyAnAcceptedAuditLetsTheRegistrationThrough()
        {
            using (var app = AppDriver.StartWithBackend(false))
            {
                app.Tap(LocalizedStrings.Register);
                app.Tap(LocalizedStrings.DataAcceptance_LinkLabel);
                // The terms page is loaded from the backend with the registration event's numeric
                // id in its query.
                Assert.Contains($"web page: {app.Server.BaseUrl}data/terms?event={(int)EventId.PPRegister}", app.WaitFor("GDPR"));
                app.Back();

                // After Back the register page is already open, so openPage is false.
                FillRegistration(app, "drew.new@example.com", "Drew", openPage: false);
                app.Tap(LocalizedStrings.Register);
                app.WaitFor(LocalizedStrings.DataAcceptance_MustApproveAlert);
                app.Answer(LocalizedStrings.OK);
                // Without acceptance the app stops before the backend, which records no audit.
                Assert.Empty(app.Server.Store.Audits);

                app.Toggle(LocalizedStrings.DataAcceptance_LinkLabel);
                app.Tap(LocalizedStrings.Register);
                app.WaitFor("Your account has been created");

                // Accepting records exactly one audit, for the registration event and the new
                // address, and creates the account.
                var audit = Assert.Single(app.Server.Store.Audits);
                Assert.Equal((int)EventId.PPRegister, audit.EventId);
                Assert.Equal("drew.new@example.com", audit.Email);
                Assert.NotNull(app.Server.Store.FindByEmail("drew.new@example.com"));
            }
        }

        [Fact]
        public void SignOutUnregistersThePushTokenAndTheNextStartShowsTheLoginPage()
        {
            using (var app = AppDriver.StartWithBackend(true))
            {
                // Signing in through StartWithBackend registered a token, so clearing it is
                // observable below.
                Assert.NotNull(app.Server.Store.FindByEmail(Alex).PushToken);

                app.Tap(LocalizedStrings.More);
                app.Tap(LocalizedStrings.SignOut);
                app.Answer(LocalizedStrings.Yes);
                app.WaitFor("== LoginPage ==");
                // By the time the login page shows, the server no longer holds a token for the
                // user.
                Assert.Null(app.Server.Store.FindByEmail(Alex).PushToken);

                // Restart reuses the same data folder, and the app still opens on the login page,
                // so no session survives sign-out.
                app.Restart();
                Assert.StartsWith("== LoginPage ==", app.Screen());
            }
        }

        [Fact]
        public void MasqueradeLinkShowsTheUsersTripUntilStoppedAndAFailedOneSaysWhy()
        {
            using (var app = AppDriver.StartWithBackend(false))
            {
                // A support account signs in, and the links below ask it to act as other users.
                app.SignIn("support@example.com", "Support-2024");

                // The link's result shows when My Trip appears again.
                app.Phone.Link("alretia-dash://masquerade?user=nobody@example.com");
                ReopenMyTrip(app);
                Assert.Contains("No user nobody@example.com.", app.WaitFor("Masquerade Failed"));
                app.Answer(LocalizedStrings.OK);

                // A known user's address succeeds, and that user's trip shows on My Trip.
                app.Phone.Link($"alretia-dash://masquerade?user={Alex}");
                ReopenMyTrip(app);
                app.WaitFor("New York (JFK) to Chicago (ORD)");

                app.Tap(LocalizedStrings.More);
                app.WaitFor("Masquerading as:");
                app.Tap("Stop Masquerading");
                Assert.DoesNotContain("Masquerading as:", app.Screen());
                app.Tap(LocalizedStrings.MyTrip);
                // After stopping, My Trip shows the signed-in account's own greeting without the
                // other user's trip.
                Assert.DoesNotContain("Chicago (ORD)", app.WaitFor("Hi Casey"));
            }
        }

        [Fact]
        public void PrivacyPolicyOpensThePolicyUrlInTheBrowser()
        {
            using (var app = AppDriver.StartWithBackend(true))
            {
                app.Tap(LocalizedStrings.More);
                app.Tap(LocalizedStrings.PrivacyPolicy);

                // The policy address opens outside the app, and the phone records it in Shown as a
                // [url] entry.
                Assert.Contains($"[url] {app.Server.BaseUrl}privacy", app.Shown);
            }
        }

        /// <summary>
        /// Fills every registration field with matching emails and matching passwords; pass false
        /// for openPage when the register page is already open.
        /// </summary>
        private static void FillRegistration(AppDriver app, string email, string firstName, bool openPage = true)
        {
            if (openPage)
            {
                app.Tap(LocalizedStrings.Register);
            }

            app.Type(LocalizedStrings.EmailAddress, email);
            app.Type(LocalizedStrings.ConfirmEmail, email);
            app.Type(LocalizedStrings.Password, "Secret-2024");
            app.Type(LocalizedStrings.ConfirmPassword, "Secret-2024");
            app.Type(LocalizedStrings.FirstName, firstName);
            app.Type(LocalizedStrings.LastName, "New");
            app.Type(LocalizedStrings.RecordLocator, "KX4T9Q");
            app.Tap(LocalizedStrings.CountryOfEmployment);
            app.Tap("Canada");
        }

        /// <summary>
        /// Leaves My Trip and comes back so that the page appears again.
        /// </summary>
        private static void ReopenMyTrip(AppDriver app)
        {
            app.Tap(LocalizedStrings.AllTrips);
            app.Tap(LocalizedStrings.MyTrip);
        }
    }
}
