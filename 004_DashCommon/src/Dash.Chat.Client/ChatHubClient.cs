/*
 * Keeps one process-wide SignalR connection to the chat hub and tracks the current chat session on
 * top of it. Server pushes of event and incoming messages go straight to the callback given at
 * creation, while join, leave and connection-close notifications switch IsActiveSession and post a
 * local event message. Every outbound call goes through SendAsync, which starts or restarts the
 * connection lazily before sending. Ending or leaving a session replaces SessionId with a new
 * Guid, so the next session uses a fresh id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dash.Util;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using static Dash.Common.Localization.Resources.LocalizedStrings;

namespace Dash.Chat.Client
{
    public sealed class ChatHubClient : IAsyncDisposable
    {
        private readonly HubConnection _connection;
        /// <summary>
        /// Shared by every GetInstance caller until DisposeAsync clears it.
        /// </summary>
        private static ChatHubClient _instance;

        private readonly Action<IChatMessage> _addChatMessage;
        /// <summary>
        /// Task of the latest StartAsync call, so concurrent senders await the same start instead
        /// of starting the connection twice.
        /// </summary>
        private Task _start;
        private bool _disposedValue;

        public bool IsActiveSession { get; private set; }

        public Guid SessionId { get; private set; }

        /// <summary>
        /// Only the first call's url and callback are used; later calls return the existing
        /// instance and ignore their arguments.
        /// </summary>
        public static ChatHubClient GetInstance(string url, Action<IChatMessage> addChatMessage)
        {
            return _instance ?? (_instance = new ChatHubClient(url, addChatMessage));
        }

        private ChatHubClient(string url, Action<IChatMessage> addChatMessage)
        {
            // Gives the client a SessionId before any server call, since sleep, resume and end all
            // send it.
            ResetSession();
            _addChatMessage = addChatMessage;

            _connection = new HubConnectionBuilder()
                .WithUrl(url, HttpTransportType.ServerSentEvents | HttpTransportType.LongPolling)
                .AddNewtonsoftJsonProtocol()
                .Build();

            _connection.On<EventMessage>(ChatMethods.Client.OnEventMessage, ExecuteAddChatMessage);
            _connection.On<IncomingMessage>(ChatMethods.Client.OnIncomingMessage, ExecuteAddChatMessage);

            _connection.On(ChatMethods.Client.OnJoinSession, OnJoinSession);
            _connection.On(ChatMethods.Client.OnLeaveSession, OnLeaveSession);
            // A dropped connection is handled like a server-side leave, ending the local session.
            _connection.Closed += OnClosed;
        }

        private Task OnClosed(Exception arg)
        {
            OnLeaveSession();

            return Task.CompletedTask;
        }

        public async Task SendMessageAsync(OutgoingMessage message)
        {
            // Marked active before sending, so sleep and resume notices go out even if the server
            // has not yet signalled a join.
            IsActiveSession = true;
            await SendAsync(ChatMethods.Server.SendUserMessage, message);
        }

        public async Task OnSleepAsync()
        {
            if (IsActiveSession)
            {
                await SendAsync(ChatMethods.Server.OnSleep, SessionId);
            }
        }

        public async Task OnResumeAsync()
        {
            if (IsActiveSession)
            {
                await SendAsync(ChatMethods.Server.OnResume, SessionId);
            }
        }

        public async Task EndChatSessionAsync()
        {
            if (IsActiveSession)
            {
                var message = new EventMessage(ChatSessionEnded);
                ExecuteAddChatMessage(message);
            }

            // The end request is sent even when no session is active; afterwards the id is
            // replaced so later messages belong to a new session.
            await SendAsync(ChatMethods.Server.EndChatSession, SessionId);
            ResetSession();
        }

        private void ExecuteAddChatMessage(IChatMessage message)
        {
            _addChatMessage?.Invoke(message);
        }

        private void OnJoinSession()
        {
            IsActiveSession = true;
            // Shows the current SessionId, the same id that later sleep, resume and end calls send
            // to the server.
            var message = new EventMessage(String.Format(NewChatSession, SessionId));
            ExecuteAddChatMessage(message);
        }

        private void OnLeaveSession()
        {
            // Posts the ended notice only while a session is active, so repeated leave or close
            // events do not duplicate it.
            if (IsActiveSession)
            {
                var message = new EventMessage(ChatSessionEnded);
                ExecuteAddChatMessage(message);
            }

            ResetSession();
        }

        private void ResetSession()
        {
            IsActiveSession = false;
            SessionId = Guid.NewGuid();
        }

        private async Task SendAsync(string methodName, object parameter, CancellationToken cancellationToken = default)
        {
            await CheckConnection(cancellationToken);
            await _connection.SendAsync(methodName, parameter,cancellationToken);
        }

        private async Task CheckConnection(CancellationToken cancellationToken)
        {
            // Starts on first use and restarts after a disconnect, including after a failed start;
            // while connecting or connected the stored start task is awaited again, which returns
            // at once when it has already completed.
            if (_start == null || _connection.State == HubConnectionState.Disconnected)
            {
                _start = _connection.StartAsync(cancellationToken);
            }

            await _start;
        }

        private async ValueTask DisposeAsync(bool disposing)
        {
            IsActiveSession = false;
            // Clearing the singleton lets the next GetInstance build a fresh connection.
            if(this == _instance)
                _instance = null;

            if (!_disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        if (_connection != null) await _connection.DisposeAsync();
                    }
                    catch (Exception ex)
                    {
                        // Errors while disposing the connection are reported in the background
                        // instead of being thrown to the caller.
                        ExceptionHandler.Instance.SendInBackground(ex);
                    }
                }

                _disposedValue = true;
            }
        }

        public ValueTask DisposeAsync()
        {
            return DisposeAsync(true);
        }

        #region Nested type: ChatMethods

        private static class ChatMethods
        {
            internal static class Client
            {
                public const string OnEventMessage = "OnEventMessage";
                public const string OnIncomingMessage = "OnIncomingMessage";
                public const string OnJoinSession = "OnJoinSession";
                public const string OnLeaveSession = "OnLeaveSession";
            }

            internal static class Server
            {
                internal const string SendUserMessage = "SendUserMessage";
                internal const string EndChatSession = "EndChatSession";
                internal const string OnSleep = "OnSleep";
                internal const string OnResume = "OnResume";
            }
        }
        #endregion
    }
}
