/*
 * Defines the three kinds of chat message shown in a conversation, all read through IChatMessage,
 * with Source telling them apart. OutgoingMessage is built locally and sent to the hub, while
 * IncomingMessage and EventMessage come from Newtonsoft deserialization of hub pushes or are
 * created locally for status notices.
 */
using System;
using Dash.Util;
using Newtonsoft.Json;

namespace Dash.Chat.Client
{
    public enum ChatMessageSource
    {
        Event,
        Outgoing,
        Incoming
    }
    public interface IChatMessage
    {
        
        string Text { get; }

        DateTime TimeStamp { get; }

        /// <summary>
        /// Source and Error are local display state and are left out of JSON.
        /// </summary>
        [JsonIgnore]
        ChatMessageSource Source { get; }

        [JsonIgnore]
        string Error { get; }
    }

    public class OutgoingMessage : Observable,IChatMessage
    {
        private string _error;

        public Guid Id { get; }

        public ChatClient Client { get; }

        public string Text { get; }

        public DateTime TimeStamp { get; }
        
        public Guid SessionId { get; }

        [JsonIgnore]
        public ChatMessageSource Source { get; }

        /// <summary>
        /// Unlike the other properties, Error can change after creation and raises a change
        /// notification through SetProperty.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get => _error;
            set => SetProperty(ref _error, value);
        }

        public OutgoingMessage(Guid id, ChatClient client, string text, DateTime timeStamp, Guid sessionId)
        {
            Id = id;
            Client = client;
            Text = text;
            TimeStamp = timeStamp;
            SessionId = sessionId;
            Source = ChatMessageSource.Outgoing;
        }

        /// <summary>
        /// Each call wraps the user in a new ChatClient with its own Id and stamps the message with
        /// a new Id and the current UTC time.
        /// </summary>
        public static OutgoingMessage Create(string text, Guid sessionId, ChatUser chatUser)
        {
            var client = ChatClient.Create(chatUser);
            return new OutgoingMessage(Guid.NewGuid(), client, text, DateTime.UtcNow, sessionId);
        }
    }

    public class IncomingMessage: IChatMessage
    {
        public string Text { get; }
        public DateTime TimeStamp { get; }

        public ChatMessageSource Source { get; }

        public string Error { get; }

        [JsonConstructor]
        public IncomingMessage(string text, DateTime timestamp)
        {
            Text = text;
            // Only relabels the Kind as UTC without shifting the clock value: a deserialized 10:00
            // with Unspecified kind stays 10:00, now marked UTC.
            TimeStamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
            Source = ChatMessageSource.Incoming;
            Error = string.Empty;
        }
    }

    public class EventMessage : IChatMessage
    {
        public string Text { get; }
        public DateTime TimeStamp { get; }

        public ChatMessageSource Source { get; }

        public string Error { get; }

        [JsonConstructor]
        public EventMessage(string text, DateTime timestamp)
        {
            Text = text;
            TimeStamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
            Source = ChatMessageSource.Event;
            Error = string.Empty;
        }

        /// <summary>
        /// For locally raised notices, stamped with the current UTC time.
        /// </summary>
        public EventMessage(string text) : this(text, DateTime.UtcNow) { }
    }
}
