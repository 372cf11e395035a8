// Stand-in helper (Xamarin.Essentials / Plugin.Settings): a small key/value file in the app's data folder,
// so that settings and version history last between runs of the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Phone
{
    internal sealed class PhoneFile
    {
        readonly string fileName;
        readonly object gate = new object();
        string loadedFrom;
        Dictionary<string, string> values = new Dictionary<string, string>();

        public PhoneFile(string fileName) => this.fileName = fileName;

        // The file follows PhoneState.AppDataDirectory: a new data folder is a new phone.
        Dictionary<string, string> Values
        {
            get
            {
                var path = Path.Combine(PhoneState.AppDataDirectory, fileName);
                if (path != loadedFrom)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(path))
                    {
                        var text = File.ReadAllText(path);
                        if (!string.IsNullOrWhiteSpace(text))
                            values = JsonSerializer.Deserialize<Dictionary<string, string>>(text) ?? new Dictionary<string, string>();
                    }
                    loadedFrom = path;
                }
                return values;
            }
        }

        public bool TryGet(string key, out string value)
        {
            lock (gate) return Values.TryGetValue(key ?? string.Empty, out value);
        }

        // Returns true when the stored value changed.
        public bool Set(string key, string value)
        {
            lock (gate)
            {
                var map = Values;
                key = key ?? string.Empty;
                if (map.TryGetValue(key, out var old) && old == value)
                    return false;
                map[key] = value;
                Save();
                return true;
            }
        }

        public bool Remove(string key)
        {
            lock (gate)
            {
                if (!Values.Remove(key ?? string.Empty))
                    return false;
                Save();
                return true;
            }
        }

        void Save()
        {
            var tmp = loadedFrom + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, loadedFrom, true);
        }
    }
}
