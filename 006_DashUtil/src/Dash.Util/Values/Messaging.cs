/*
 * String keys for data-refresh messaging: a handler name, an updated marker and an updated-client
 * message.
 */
namespace Dash.Util.Values
{
    public static class Messaging
    {
        public const string UpdatedMessageHandler = "OnDataRefresh";
        public const string UpdatedMessageUpdated = "Updated";
        public const string UpdatedClientMessage = "UpdatedClient";
    }
}
