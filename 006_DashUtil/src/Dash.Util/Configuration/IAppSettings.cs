/*
 * Read-only root of app configuration: package, URL and file-storage settings.
 */
namespace Dash.Util.Configuration
{
    public interface IAppSettings
    {
        IPackageSettings Package { get; }
        IUrlsSettings Urls { get; }
        IFileStorageSettings FileStorage { get; }
    }
}
