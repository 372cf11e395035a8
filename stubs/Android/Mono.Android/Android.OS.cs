// Stand-in for Android.OS and Android.Net of Mono.Android (not served here): bundles, the build version
// (a modern API level), the process and the external storage folder (inside the phone's data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Phone;

namespace Android.OS
{
    public interface IBinder
    {
    }

    public interface IParcelable
    {
    }

    internal sealed class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
                PutAll(other);
        }

        public int Size() => values.Count;

        public bool IsEmpty => values.Count == 0;

        public bool ContainsKey(string key) => values.ContainsKey(key);

        /// <summary>
        /// This returns a snapshot list, so changing it leaves the bundle alone, whereas Android
        /// returns the map's live key set, where removing a key removes it from the bundle.
        /// </summary>
        public ICollection<string> KeySet() => values.Keys.ToList();

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void PutAll(Bundle other)
        {
            foreach (var pair in other.values)
                values[pair.Key] = pair.Value;
        }

        public void Remove(string key) => values.Remove(key);

        public string GetString(string key) => Get(key) as string;

        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;

        public bool GetBoolean(string key) => GetBoolean(key, false);

        public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool value ? value : defaultValue;

        public long GetLong(string key, long defaultValue = 0) => Get(key) is long value ? value : defaultValue;

        public void PutString(string key, string value) => values[key] = value;

        public void PutBoolean(string key, bool value) => values[key] = value;

        public void PutLong(string key, long value) => values[key] = value;

        public void PutDouble(string key, double value) => values[key] = value;

        public void PutStringArray(string key, string[] value) => values[key] = value;

        public void PutParcelableArrayList(string key, IList<IParcelable> value) => values[key] = value;

        public override string ToString() =>
            "Bundle[{" + string.Join(", ", values.Select(p => p.Key + "=" + Show(p.Value))) + "}]";

        static string Show(object value) => value is System.Collections.IEnumerable list && !(value is string)
            ? "[" + string.Join(", ", list.Cast<object>()) + "]"
            : value?.ToString() ?? "null";
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This is fixed at API 33, so code that branches on SdkInt only ever takes the branch
            /// for level 33 and above.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Process
    {
        static readonly int pid = System.Environment.ProcessId;

        public static int MyPid() => pid;

        // The phone would end the app here; the console keeps running and shows that it happened.
        public static void KillProcess(int pid) => PhoneScreen.Show("log", $"process {pid} killed");
    }

    public static class Environment
    {
        // The phone's shared storage, kept inside its data folder so that it lasts between runs.
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = Path.Combine(PhoneState.AppDataDirectory, "sdcard");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            // A null string becomes an empty Uri here, whereas Android's Uri.Parse throws.
            this.text = text ?? "";
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme
        {
            get
            {
                var colon = text.IndexOf(':');
                return colon > 0 ? text.Substring(0, colon) : null;
            }
        }

        public string SchemeSpecificPart => Scheme == null ? text : text.Substring(Scheme.Length + 1);

        public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.Host : null;

        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.AbsolutePath : null;

        public override string ToString() => text;

        public override bool Equals(object obj) => obj is Uri other && other.text == text;

        public override int GetHashCode() => text.GetHashCode();
    }
}
