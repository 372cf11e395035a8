/*
 * Read-only service and page URLs from configuration; GoogleMaps may be null when absent.
 */
namespace Dash.Util.Configuration
{
    public interface IUrlsSettings
    {
        string ServerBaseUrl { get; }
        string PrivacyPolicy { get; }
        string TwitterFeed { get; }
        string ChatServer { get; }
        string GoogleMaps { get; }
    }
}
