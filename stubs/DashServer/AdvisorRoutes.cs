// Stand-in for the travel advisors' side of the Dash chat: list the sessions, join one, answer, end it (plain HTTP).
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    /// <summary>
    /// GET /advisor/sessions (?open=true) lists the sessions with what the users wrote; GET /advisor/sessions/{id} shows one;
    /// POST /advisor/join, /advisor/answer and /advisor/end take <c>session</c> (and <c>text</c>) from the query or a JSON body.
    /// </summary>
    public static class AdvisorRoutes
    {
        public static void Map(WebApplication app, ChatSessions chat)
        {
            var hub = app.Services.GetRequiredService<IHubContext<ChatHub>>();
            app.MapGet("/advisor/sessions", c => Write(c, 200, chat.ToJson(c.Request.Query["open"] == "true")));
            app.MapGet("/advisor/sessions/{id}", c =>
            {
                var session = Guid.TryParse(c.Request.RouteValues["id"]?.ToString(), out var id) ? chat.ToJson(id) : null;
                return session == null ? Write(c, 404, Message("No such session.")) : Write(c, 200, session);
            });
            app.MapPost("/advisor/join", c => Act(c, chat, hub, null));
            app.MapPost("/advisor/answer", c => Act(c, chat, hub, "answer"));
            app.MapPost("/advisor/end", c => Act(c, chat, hub, "end"));
        }

        private static JObject Message(string text) => new JObject { ["message"] = text };

        private static Task Write(HttpContext c, int status, JToken body) => Reply.With(status, body).WriteAsync(c, string.Empty);

        private static async Task Act(HttpContext c, ChatSessions chat, IHubContext<ChatHub> hub, string action)
        {
            JObject body = null;
            using (var reader = new StreamReader(c.Request.Body))
            {
                string text = await reader.ReadToEndAsync();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    try
                    {
                        body = DataStore.ParseJson(text) as JObject;
                    }
                    catch (JsonException)
                    {
                        await Write(c, 400, Message("The request body is not valid JSON."));
                        return;
                    }
                }
            }

            string sessionText = (string)c.Request.Query["session"] ?? (string)body?["session"] ?? (string)body?["sessionId"];
            string answer = (string)c.Request.Query["text"] ?? (string)body?["text"];
            if (!Guid.TryParse(sessionText, out var id))
            {
                await Write(c, 400, Message("session (the session id) is required."));
                return;
            }

            if (action == "answer" && string.IsNullOrWhiteSpace(answer))
            {
                await Write(c, 400, Message("text is required."));
                return;
            }

            string refusal = null;
            bool join = false;
            var connection = chat.With(id, s =>
            {
                if (s.State == ChatState.Ended)
                {
                    refusal = "The session has ended.";
                }
                else if (!s.Connected)
                {
                    refusal = "The user is not connected.";
                }
                else
                {
                    join = s.State == ChatState.Waiting && action != "end";
                    s.State = action == "end" ? ChatState.Ended : ChatState.Active;
                    if (action == "answer")
                    {
                        s.Lines.Add(new ChatLine { From = "advisor", Text = answer, At = DateTimeOffset.UtcNow });
                    }
                    else if (action == "end")
                    {
                        s.Lines.Add(new ChatLine { From = "system", Text = "The advisor ended the session.", At = DateTimeOffset.UtcNow });
                    }
                }

                return s.ConnectionId;
            });

            if (connection == null)
            {
                await Write(c, 404, Message("No such session."));
                return;
            }

            if (refusal != null)
            {
                await Write(c, 409, Message(refusal));
                return;
            }

            var client = hub.Clients.Client(connection);
            if (join)
            {
                await client.SendAsync(ChatHub.OnJoinSession);
            }

            if (action == "answer")
            {
                await client.SendAsync(ChatHub.OnIncomingMessage, new JObject { ["text"] = answer, ["timestamp"] = RelativeDates.FormatUtc(DateTimeOffset.UtcNow) });
            }
            else if (action == "end")
            {
                await client.SendAsync(ChatHub.OnLeaveSession);
            }

            await Write(c, 200, chat.ToJson(id));
        }
    }
}
