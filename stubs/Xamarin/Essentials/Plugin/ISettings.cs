// Stand-in for Xam.Plugins.Settings (Plugin.Settings.Abstractions.ISettings): the app's persistent key/value settings.
using System;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// The plugin's interface also has Clear, Contains and overloads for more value types, such as
    /// double; this stub declares only these.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);

        // Each returns true when the stored value changed.
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);

        void Remove(string key, string fileName = null);
    }
}
