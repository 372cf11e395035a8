using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dash.Chat.Client;
using Newtonsoft.Json.Linq;
using Xunit;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Server
{
    // The app's ChatHubClient against the stand-in's chat hub, with an advisor answering over plain HTTP.
    [Collection(TestData.Name)]
    public sealed class ChatHubTests : IDisposable
    {
        private readonly SampleBackend _backend = new SampleBackend();

        public void Dispose() => _backend.Dispose();

        [Fact]
        public async Task AnAdvisorJoinsTheUsersSessionAndAnswers()
        {
            var shown = new List<IChatMessage>();
            var answered = new TaskCompletionSource<IChatMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            var received = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _backend.Server.Chat.UserWrote += (session, line) => received.TrySetResult(true);
            var chat = ChatHubClient.GetInstance(_backend.Server.ChatHubUrl, message =>
            {
                lock (shown)
                {
                    shown.Add(message);
                }

                if (message.Source == ChatMessageSource.Incoming)
                {
                    answered.TrySetResult(message);
                }
            });

            try
            {
                var user = new ChatUser("Alex", "Morgan", "alex.morgan@example.com", "EXAMPLE", new[] { "KX4T9Q" }, "MyTrip", "device-1");
                await chat.SendMessageAsync(OutgoingMessage.Create("Can I take an earlier flight?", chat.SessionId, user));
                await received.Task.WaitAsync(TimeSpan.FromSeconds(10));

                using var http = new HttpClient();
                var reply = await http.PostAsync($"{_backend.Server.BaseUrl}advisor/answer?session={chat.SessionId}&text=Yes%2C%20UA%20455%20has%20seats.", null);
                var answer = await answered.Task.WaitAsync(TimeSpan.FromSeconds(10));
                var session = JObject.Parse(await http.GetStringAsync($"{_backend.Server.BaseUrl}advisor/sessions/{chat.SessionId}"));

                Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
                Assert.Equal("Yes, UA 455 has seats.", answer.Text);
                Assert.True(chat.IsActiveSession);
                Assert.Contains(shown, m => m.Source == ChatMessageSource.Event);
                Assert.Equal("alex.morgan@example.com", (string)session["user"]["email"]);
                Assert.Equal(new[] { "user", "advisor" }, session["messages"].Select(m => (string)m["from"]));
            }
            finally
            {
                await chat.DisposeAsync();
            }
        }
    }
}
