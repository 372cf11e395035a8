// Stand-in for the Dash chat backend: the chat sessions, what the users wrote and what the advisors answered.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public enum ChatState { Waiting, Active, Ended }

    public sealed class ChatLine
    {
        public string From;
        public string Text;
        public DateTimeOffset At;
    }

    public sealed class ChatSession
    {
        public Guid Id;
        public string ConnectionId;
        public bool Connected;
        public JObject User = new JObject();
        public ChatState State = ChatState.Waiting;
        public bool Asleep;
        public DateTimeOffset Started;
        public List<ChatLine> Lines = new List<ChatLine>();
    }

    public sealed class ChatSessions
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Guid, ChatSession> _sessions = new Dictionary<Guid, ChatSession>();

        /// <summary>Raised (outside the lock) after a user's message has been stored.</summary>
        public event Action<ChatSession, ChatLine> UserWrote;

        public void UserMessage(string connectionId, JObject message)
        {
            if (message == null || !Guid.TryParse((string)message["sessionId"], out var id))
            {
                throw new ArgumentException("A message needs a sessionId.");
            }

            ChatSession session;
            ChatLine line;
            lock (_sync)
            {
                if (!_sessions.TryGetValue(id, out session) || session.State == ChatState.Ended)
                {
                    session = new ChatSession { Id = id, Started = DateTimeOffset.UtcNow };
                    _sessions[id] = session;
                }

                session.ConnectionId = connectionId;
                session.Connected = true;
                if (message["client"]?["user"] is JObject user)
                {
                    session.User = (JObject)user.DeepClone();
                }

                line = new ChatLine { From = "user", Text = (string)message["text"] ?? string.Empty, At = DateTimeOffset.UtcNow };
                session.Lines.Add(line);
            }

            UserWrote?.Invoke(session, line);
        }

        public void UserEnded(Guid sessionId) => Update(sessionId, s =>
        {
            s.State = ChatState.Ended;
            s.Lines.Add(new ChatLine { From = "system", Text = "The user ended the session.", At = DateTimeOffset.UtcNow });
        });

        public void Presence(Guid sessionId, bool asleep) => Update(sessionId, s => s.Asleep = asleep);

        public void Disconnected(string connectionId)
        {
            lock (_sync)
            {
                foreach (var s in _sessions.Values.Where(s => s.ConnectionId == connectionId))
                {
                    s.Connected = false;
                }
            }
        }

        private void Update(Guid sessionId, Action<ChatSession> change)
        {
            lock (_sync)
            {
                if (_sessions.TryGetValue(sessionId, out var session))
                {
                    change(session);
                }
            }
        }

        /// <summary>Runs <paramref name="change"/> on the session under the lock; null when there is no such session.</summary>
        public T With<T>(Guid sessionId, Func<ChatSession, T> change) where T : class
        {
            lock (_sync)
            {
                return _sessions.TryGetValue(sessionId, out var session) ? change(session) : null;
            }
        }

        public JArray ToJson(bool onlyOpen)
        {
            lock (_sync)
            {
                return new JArray(_sessions.Values
                    .Where(s => !onlyOpen || s.State != ChatState.Ended)
                    .OrderBy(s => s.Started)
                    .Select(ToJson));
            }
        }

        public JObject ToJson(Guid id)
        {
            lock (_sync)
            {
                return _sessions.TryGetValue(id, out var s) ? ToJson(s) : null;
            }
        }

        private static JObject ToJson(ChatSession s) => new JObject
        {
            ["sessionId"] = s.Id.ToString("D"),
            ["state"] = s.State.ToString().ToLowerInvariant(),
            ["connected"] = s.Connected,
            ["asleep"] = s.Asleep,
            ["started"] = RelativeDates.FormatUtc(s.Started),
            ["user"] = s.User.DeepClone(),
            ["messages"] = new JArray(s.Lines.Select(l => new JObject
            {
                ["from"] = l.From,
                ["text"] = l.Text,
                ["at"] = RelativeDates.FormatUtc(l.At)
            }))
        };
    }
}
