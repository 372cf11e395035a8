/*
 * Describes the sender attached to each outgoing chat message: a fresh random Id per instance, a
 * fixed Type and Role, and the wrapped user.
 */
using System;

namespace Dash.Chat.Client
{
    public class ChatClient
    {
        public Guid Id { get; }
        public string Type { get; }

        public string Role { get; }
        
        public ChatUser User { get; }

        private ChatClient(ChatUser user)
        {
            Id = Guid.NewGuid();
            Type = "phone";
            Role = "user";
            User = user;
        }

        internal static ChatClient Create(ChatUser user)
        {
            return new ChatClient(user);
        }
    }
}
