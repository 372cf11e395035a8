/*
 * Per-platform settings, exposing the API keys held by PlatformSettings.Instance.
 */
namespace Dash.Util.Configuration
{
    public interface IPlatformSettings
    {
        IApiKeys ApiKeys { get; }
    }
}
