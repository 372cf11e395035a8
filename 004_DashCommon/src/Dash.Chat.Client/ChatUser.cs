/*
 * Holds the immutable profile details sent with each chat message through ChatClient.
 */
namespace Dash.Chat.Client
{
    public class ChatUser
    {
        public string FirstName { get; }
        public string LastName { get; }
        public string Email { get; }
        public string Rollup { get; }
        public string[] CurrentTrips { get; }
        public string ParentPage { get; }
        public string DeviceId { get; }

        public ChatUser(string firstName, string lastName, string email, string rollup, string[] currentTrips, string parentPage, string deviceId)
        {
            // Null text fields become empty strings, but CurrentTrips is stored exactly as given
            // and may be null.
            FirstName = firstName ?? string.Empty;
            LastName = lastName ?? string.Empty;
            Email = email ?? string.Empty;
            Rollup = rollup ?? string.Empty;
            CurrentTrips = currentTrips;
            ParentPage = parentPage ?? string.Empty;
            DeviceId = deviceId ?? string.Empty;
        }
    }
}
