/*
 * Drives one chat from start to finish. The app sends a message, the advisor answers by an HTTP
 * POST to the backend, and the backend's chat hub is then checked as the phone sleeps, resumes,
 * ends the session and signs out. Each hub check reads the single session from the server's chat
 * JSON and polls until a condition holds.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Dash.Common.Localization.Resources;
using Dash.Tests.Host;
using Newtonsoft.Json.Linq;
using Xunit;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Jobs
{
    // Chatting with the travel advisor over the stand-in backend's hub; the advisor answers through its HTTP side.
    [Collection(TestData.Name)]
    public sealed class ChatJobTests
    {
        [Fact]
        public void TheAdvisorGetsTheMessageAndAnswersAndTheHubFollowsSleepEndAndSignOut()
        {
            using (var app = AppDriver.StartWithBackend(false))
            using (var http = new HttpClient())
            {
                // Returns null until the hub has a session. SingleOrDefault throws if more than
                // one exists, so this test relies on exactly one chat session on the server.
                JObject Session() => (JObject)app.Server.Chat.ToJson(false).SingleOrDefault();
                // Polls for up to 15000 ms. A null session fails the pattern match, so a missing
                // session counts as not yet seen instead of throwing inside the lambda, and the
                // failure message prints the last session JSON.
                void Until(Func<JObject, bool> test) =>
                    Assert.True(SpinWait.SpinUntil(() => Session() is JObject s && test(s), 15000), "The hub never saw it: " + Session());

                // The chat is offered while the advisor's Primary line is open (the sample's After Hours line replaces it
                // from 6 PM in Chicago), once the user's trips are loaded: Alex has the Primary line only.
                lock (app.Server.Store.Sync)
                {
                    // Written under Store.Sync, the same lock the other tests take before touching
                    // the store's objects, and done before SignIn so the profile is in place when
                    // the app loads it.
                    app.Server.Store.FindByEmail("alex.morgan@example.com").Profile["phoneNumbers"] = JArray.FromObject(new[]
                    {
                        new { number = "+1 800 555 0100", title = "Primary", dayOfWeek = "", timezone = "America/Chicago" },
                    });
                }

                app.SignIn();
                app.WaitFor(string.Format(LocalizedStrings.HiTravelerFormat, "Alex"));
                app.Tap(LocalizedStrings.More);
                app.Tap(LocalizedStrings.TravelAdvisorChat);
                app.WaitFor("== ChatPage ==");
                app.Type(LocalizedStrings.Message, "Can I fly home on Friday instead?");
                app.Tap(LocalizedStrings.Send);
                Until(s => (string)s["messages"].Last?["text"] == "Can I fly home on Friday instead?");

                // The session id read from the hub's JSON routes the answer to this chat. The text
                // is URI-escaped because it holds spaces and a comma.
                var answer = $"{app.Server.BaseUrl}advisor/answer?session={Session()["sessionId"]}&text={Uri.EscapeDataString("Yes, on the 5 PM flight.")}";
                // Blocks on Result. EnsureSuccessStatusCode throws on a non-success reply, which
                // fails the test before it waits for the answer on the phone.
                http.PostAsync(answer, null).Result.EnsureSuccessStatusCode();
                app.WaitFor("Yes, on the 5 PM flight.");

                app.Phone.Sleep();
                // Sleep and resume are each confirmed on the hub before the next step, so the
                // asleep flag has to flip both ways.
                Until(s => (bool)s["asleep"]);
                app.Phone.Resume();
                Until(s => !(bool)s["asleep"]);

                app.Tap(LocalizedStrings.Options);
                app.Answer(LocalizedStrings.Chat_EndChatSession);
                app.Answer(LocalizedStrings.Yes);
                Until(s => (string)s["state"] == "ended");

                app.Back();
                app.Tap(LocalizedStrings.SignOut);
                app.Answer(LocalizedStrings.Yes);
                app.WaitFor("== LoginPage ==");
                // The ended session is still listed by the hub after sign-out, which is why
                // Session() can still read its connected flag here.
                Until(s => !(bool)s["connected"]);
            }
        }
    }
}
