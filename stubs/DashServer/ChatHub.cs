// Stand-in for the Dash chat hub (SignalR): the methods the app's ChatHubClient invokes.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public sealed class ChatHub : Hub
    {
        public const string OnIncomingMessage = "OnIncomingMessage";
        public const string OnJoinSession = "OnJoinSession";
        public const string OnLeaveSession = "OnLeaveSession";

        private readonly ChatSessions _sessions;

        public ChatHub(ChatSessions sessions)
        {
            _sessions = sessions;
        }

        public void SendUserMessage(JObject message) => _sessions.UserMessage(Context.ConnectionId, message);

        public void EndChatSession(Guid sessionId) => _sessions.UserEnded(sessionId);

        public void OnSleep(Guid sessionId) => _sessions.Presence(sessionId, true);

        public void OnResume(Guid sessionId) => _sessions.Presence(sessionId, false);

        public override Task OnDisconnectedAsync(Exception exception)
        {
            _sessions.Disconnected(Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }
    }
}
