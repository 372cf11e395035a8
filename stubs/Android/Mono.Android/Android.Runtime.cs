// Stand-in for Android.Runtime of Mono.Android (not served here), plus what the Android build tools would
// have baked into the app: its package name (AndroidManifest.xml), its resource ids (the app's Resource class)
// and its resource files (Resources/ beside the app's assembly).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    // An exception nothing in the app caught (on the main thread, in a service): the runtime hands it to these
    // handlers (crash reporters) before the app dies. The phone (stubs/AndroidHost) calls Raise when that happens.
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        public static void Raise(Exception exception) =>
            UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    // The installed app as the phone sees it: found from the app's Application or Activity subclass, or else
    // from the loaded assembly that carries a generated Resource class.
    internal static class AppPackage
    {
        static Assembly appAssembly;
        static string packageName;
        static readonly Dictionary<string, Dictionary<string, string>> strings = new Dictionary<string, Dictionary<string, string>>();

        internal static void Seen(Type type)
        {
            if (appAssembly == null && type.Assembly != typeof(AppPackage).Assembly && FindResourceClass(type.Assembly) != null)
                appAssembly = type.Assembly;
        }

        internal static Assembly Assembly
        {
            get
            {
                if (appAssembly == null)
                {
                    appAssembly = AppDomain.CurrentDomain.GetAssemblies()
                        .Where(a => a != typeof(AppPackage).Assembly && !a.IsDynamic)
                        .FirstOrDefault(a => FindResourceClass(a) != null);
                }
                return appAssembly;
            }
        }

        internal static string Directory
        {
            get
            {
                var location = Assembly?.Location;
                return string.IsNullOrEmpty(location) ? AppContext.BaseDirectory : System.IO.Path.GetDirectoryName(location);
            }
        }

        internal static string PackageName
        {
            get
            {
                if (packageName == null)
                {
                    var manifest = System.IO.Path.Combine(Directory, "AndroidManifest.xml");
                    if (File.Exists(manifest))
                        packageName = (string)XDocument.Load(manifest).Root?.Attribute("package");
                    if (string.IsNullOrEmpty(packageName))
                        packageName = Assembly?.GetName().Name?.ToLowerInvariant() ?? "app";
                }
                return packageName;
            }
        }

        static Type FindResourceClass(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.FirstOrDefault(t => t.Name == "Resource" && !t.IsNested
                && t.GetNestedType("Drawable") != null && t.GetNestedType("Layout") != null);
        }

        static Type ResourceKind(string kind)
        {
            var resource = Assembly == null ? null : FindResourceClass(Assembly);
            if (resource == null || string.IsNullOrEmpty(kind))
                return null;
            return resource.GetNestedTypes().FirstOrDefault(t => string.Equals(t.Name, kind, StringComparison.OrdinalIgnoreCase));
        }

        // The id of a resource, as Resources.GetIdentifier answers: 0 when there is none.
        internal static int GetId(string kind, string name)
        {
            var field = ResourceKind(kind)?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field?.GetValue(null) is int id ? id : 0;
        }

        internal static string GetName(string kind, int id)
        {
            var fields = ResourceKind(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static);
            return fields?.FirstOrDefault(f => f.GetValue(null) is int value && value == id)?.Name;
        }

        internal static string ResourceFile(string folder, string name, string extension)
        {
            var path = System.IO.Path.Combine(Directory, "Resources", folder, name + extension);
            return File.Exists(path) ? path : null;
        }

        // "@string/name" resolves through Resources/values/strings.xml; anything else is itself.
        internal static string ResolveText(string value)
        {
            if (value == null || !value.StartsWith("@string/", StringComparison.Ordinal))
                return value;
            var name = value.Substring("@string/".Length);
            lock (strings)
            {
                if (!strings.TryGetValue("values", out var table))
                {
                    table = new Dictionary<string, string>();
                    var file = ResourceFile("values", "strings", ".xml");
                    if (file != null)
                    {
                        foreach (var element in XDocument.Load(file).Root.Elements("string"))
                            table[(string)element.Attribute("name")] = element.Value;
                    }
                    strings["values"] = table;
                }
                return table.TryGetValue(name, out var text) ? text : value;
            }
        }
    }
}
