/*
 * Read-only names of the storage folder and the calendar file.
 */
namespace Dash.Util.Configuration
{
    public interface IFileStorageSettings
    {
        string FolderName { get; }
        string CalendarFileName { get; }
    }
}
