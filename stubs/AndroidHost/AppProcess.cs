// Stand-in for the phone: the app's process. Android starts every run of an app in a new process, so its statics
// (settings, caches, singletons) start empty; here each run loads the app's assemblies into a new load context.
// Framework assemblies are shared; the app's own and its packages are loaded again from the host's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;

namespace AndroidHost
{
    internal sealed class AppProcess : AssemblyLoadContext
    {
        static int count;
        static readonly Lazy<Dictionary<string, string>> platform = new Lazy<Dictionary<string, string>>(PlatformAssemblies);

        readonly string folder;

        public AppProcess(string folder)
            : base("Dash process " + Interlocked.Increment(ref count))
        {
            this.folder = folder;
        }

        protected override Assembly Load(AssemblyName name)
        {
            var path = Path.Combine(folder, name.Name + ".dll");
            if (!File.Exists(path))
                return null;
            // The runtime's own assemblies stay shared, so that the types crossing to the host (strings, delegates,
            // HTTP diagnostics) are one type on both sides.
            if (name.Name.StartsWith("System.", StringComparison.Ordinal) || name.Name == "netstandard" || name.Name == "mscorlib")
                return null;
            if (platform.Value.TryGetValue(name.Name, out var trusted) &&
                !string.Equals(Path.GetDirectoryName(trusted), folder.TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal))
                return null;
            return LoadFromAssemblyPath(path);
        }

        static Dictionary<string, string> PlatformAssemblies()
        {
            var list = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string ?? string.Empty;
            return list.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
                .GroupBy(p => Path.GetFileNameWithoutExtension(p))
                .ToDictionary(g => g.Key, g => g.First());
        }
    }
}
