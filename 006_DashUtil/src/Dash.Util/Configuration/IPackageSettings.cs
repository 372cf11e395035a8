/*
 * Read-only distribution value from the package section of configuration.
 */
namespace Dash.Util.Configuration
{
    public interface IPackageSettings
    {
        string Distribution { get; }
    }
}
