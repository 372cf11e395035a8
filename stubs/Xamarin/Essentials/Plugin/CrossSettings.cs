// Stand-in for Xam.Plugins.Settings (Plugin.Settings.CrossSettings): settings kept in a JSON file in the app's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using Phone;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly ISettings current = new FileSettings();

        public static ISettings Current => current;

        // One file per settings file name, like Android's shared preferences.
        sealed class FileSettings : ISettings
        {
            readonly Dictionary<string, PhoneFile> files = new Dictionary<string, PhoneFile>();

            PhoneFile File(string fileName)
            {
                var name = string.IsNullOrEmpty(fileName) ? "Settings.json" : "Settings." + fileName + ".json";
                lock (files)
                {
                    if (!files.TryGetValue(name, out var file))
                        files[name] = file = new PhoneFile(name);
                    return file;
                }
            }

            T Get<T>(string key, T defaultValue, string fileName, Func<string, T> parse)
            {
                if (!File(fileName).TryGet(key, out var text) || text == null)
                    return defaultValue;
                try { return parse(text); }
                catch (FormatException) { return defaultValue; }
                catch (OverflowException) { return defaultValue; }
            }

            public string GetValueOrDefault(string key, string defaultValue, string fileName = null) =>
                Get(key, defaultValue, fileName, s => s);

            public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) =>
                Get(key, defaultValue, fileName, bool.Parse);

            public int GetValueOrDefault(string key, int defaultValue, string fileName = null) =>
                Get(key, defaultValue, fileName, s => int.Parse(s, CultureInfo.InvariantCulture));

            public long GetValueOrDefault(string key, long defaultValue, string fileName = null) =>
                Get(key, defaultValue, fileName, s => long.Parse(s, CultureInfo.InvariantCulture));

            // Dates are kept as UTC ticks, as the plugin does.
            public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) =>
                Get(key, defaultValue, fileName, s => new DateTime(long.Parse(s, CultureInfo.InvariantCulture), DateTimeKind.Utc));

            // A null string removes the key.
            public bool AddOrUpdateValue(string key, string value, string fileName = null) =>
                value == null ? File(fileName).Remove(key) : File(fileName).Set(key, value);

            public bool AddOrUpdateValue(string key, bool value, string fileName = null) =>
                File(fileName).Set(key, value.ToString());

            public bool AddOrUpdateValue(string key, int value, string fileName = null) =>
                File(fileName).Set(key, value.ToString(CultureInfo.InvariantCulture));

            public bool AddOrUpdateValue(string key, long value, string fileName = null) =>
                File(fileName).Set(key, value.ToString(CultureInfo.InvariantCulture));

            public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) =>
                File(fileName).Set(key, value.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));

            public void Remove(string key, string fileName = null) => File(fileName).Remove(key);
        }
    }
}
