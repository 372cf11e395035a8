using System.Threading.Tasks;

namespace Dash.Util.Interfaces
{
    /// <summary>
    /// Interface containing logic for native code. IDevice specific to the Dash ecosystem until it is deemed
    /// general enough to be moved to a Xamarin platform agnostic repo such as DashLibrary.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Gets the device's unique id.
        /// </summary>
        /// <returns>The device id.</returns>
        string DeviceId { get; }

        /// <summary>
        /// Method to hide the keyboard.
        /// </summary>
        void HideKeyboard();

        /// <summary>
        /// Gets the operating system version.
        /// </summary>
        string OsVersion { get; }

        /// <summary>
        /// Gets the name of the app version.
        /// </summary>
        string AppVersionName { get; }

        /// <summary>
        /// Gets the app version number.
        /// </summary>
        string AppVersionNumber { get; }

        /// <summary>
        /// Gets the app identifier.
        /// </summary>
        string AppId { get; }

        /// <summary>
        /// Gets the Distribution.
        /// </summary>
        string Distribution { get; }

        /// <summary>
        /// Method to set the notification count
        /// </summary>
        /// <param name="count">Count.</param>
        void SetNotificationCount(int count);

        /// <summary>
        /// Is this device a simulator
        /// </summary>
        bool IsSimulator { get; }

        /// <summary>
        /// Gets the storage/directory base path
        /// </summary>
        string StorageDirectoryBasePath { get; }

        /// <summary>
        /// Gets the idiom.
        /// </summary>
        string Idiom { get; }

        /// <summary>
        /// Determines whether this instance is activity finishing.
        /// </summary>
        bool IsActivityFinishing();

        /// <summary>
        /// Kills the process.
        /// </summary>
        void KillProcess();

        /// <summary>
        /// Refresh the data on the watch
        /// </summary>
        Task RefreshWatchDataAsync();

        /// <summary>
        /// Finish the current Activity that the device is running on.
        /// </summary>
        void FinishActivity();

        /// <summary>
        /// Shows a toast on the device.
        /// </summary>
        void ShowToast(string message);
    }
}
