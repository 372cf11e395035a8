/*
 * Checks the chat payload types against the JSON the SignalR hub protocol reads and writes. An
 * outgoing message is serialized and inspected as a JObject, and an incoming one is parsed from a
 * literal string.
 */
using System;
using Dash.Chat.Client;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dash.Tests.Chat
{
    // The hub's payloads, written and read with the settings of the client's protocol (AddNewtonsoftJsonProtocol).
    public class ChatMessageTests
    {
        /// <summary>
        /// A fresh options object gives the protocol's default payload settings. Their camel-case
        /// contract resolver is why the assertions look up keys such as "sessionId" rather than
        /// "SessionId".
        /// </summary>
        private static readonly JsonSerializerSettings HubSettings = new NewtonsoftJsonHubProtocolOptions().PayloadSerializerSettings;

        [Fact]
        public void AnOutgoingMessageCarriesTheSessionAndTheUserButNoScreenState()
        {
            var session = Guid.NewGuid();
            var user = new ChatUser("Jane", "Doe", "jane@example.com", "ACME", new[] { "T1" }, "MyTrip", "device-1");

            var json = JObject.Parse(JsonConvert.SerializeObject(OutgoingMessage.Create("Hello", session, user), HubSettings));

            Assert.Equal("Hello", (string)json["text"]);
            Assert.Equal(session, (Guid)json["sessionId"]);
            Assert.Equal("phone", (string)json["client"]["type"]);
            Assert.Equal("user", (string)json["client"]["role"]);
            Assert.Equal("jane@example.com", (string)json["client"]["user"]["email"]);
            // A missing key gives C# null from the JObject indexer, but a key written with a null
            // value gives a JValue. So these two asserts require source and error to be left out
            // of the JSON entirely.
            Assert.Null(json["source"]);
            Assert.Null(json["error"]);
        }

        [Fact]
        public void AnIncomingMessageTimeIsTakenAsUtc()
        {
            // The timestamp has no offset and no Z. So the Utc kind the test expects, with 14:30
            // left unchanged, has to come from the message type's own handling rather than from
            // the string.
            var message = JsonConvert.DeserializeObject<IncomingMessage>("{\"text\":\"Hi\",\"timestamp\":\"2024-03-05T14:30:00\"}", HubSettings);

            Assert.Equal("Hi", message.Text);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), message.TimeStamp);
            Assert.Equal(DateTimeKind.Utc, message.TimeStamp.Kind);
            // Source is not in the JSON, so Incoming is what a deserialized message gets by
            // itself.
            Assert.Equal(ChatMessageSource.Incoming, message.Source);
        }
    }
}
