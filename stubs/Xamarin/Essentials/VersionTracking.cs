// Stand-in for Xamarin.Essentials.VersionTracking: the versions and builds the app has run as, kept in the app's data folder.
using System.Collections.Generic;
using System.Linq;
using Phone;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";
        const string BuildsKey = "VersionTracking.Builds";

        static readonly PhoneFile file = new PhoneFile("VersionTracking.json");
        static readonly object gate = new object();
        static string trackedIn;
        static List<string> versions = new List<string>();
        static List<string> builds = new List<string>();
        static bool firstEver, firstForVersion, firstForBuild;

        // Reads the history and records this launch; every start of the app calls it.
        public static void Track()
        {
            // Unlike Essentials, whose Track reads the history only once per process, each call
            // here records the launch again. A second call in the same run finds the version and
            // build already last, so all three first-launch flags turn false.
            lock (gate)
            {
                var hasVersions = file.TryGet(VersionsKey, out var storedVersions);
                var hasBuilds = file.TryGet(BuildsKey, out var storedBuilds);
                firstEver = !hasVersions || !hasBuilds;
                versions = Split(storedVersions);
                builds = Split(storedBuilds);

                var version = AppInfo.VersionString;
                var build = AppInfo.BuildString;
                firstForVersion = !versions.Contains(version) || versions.LastOrDefault() != version;
                firstForBuild = !builds.Contains(build) || builds.LastOrDefault() != build;
                if (firstForVersion)
                {
                    versions.Remove(version);
                    versions.Add(version);
                }
                if (firstForBuild)
                {
                    builds.Remove(build);
                    builds.Add(build);
                }
                file.Set(VersionsKey, string.Join("\n", versions));
                file.Set(BuildsKey, string.Join("\n", builds));
                trackedIn = PhoneState.AppDataDirectory;
            }
        }

        static void EnsureTracked()
        {
            lock (gate)
            {
                if (trackedIn != PhoneState.AppDataDirectory)
                    Track();
            }
        }

        static List<string> Split(string text) =>
            string.IsNullOrEmpty(text) ? new List<string>() : text.Split('\n').ToList();

        public static bool IsFirstLaunchEver { get { EnsureTracked(); return firstEver; } }

        public static bool IsFirstLaunchForCurrentVersion { get { EnsureTracked(); return firstForVersion; } }

        public static bool IsFirstLaunchForCurrentBuild { get { EnsureTracked(); return firstForBuild; } }

        public static string CurrentVersion => AppInfo.VersionString;

        public static IEnumerable<string> VersionHistory { get { EnsureTracked(); lock (gate) return versions.ToArray(); } }

        public static IEnumerable<string> BuildHistory { get { EnsureTracked(); lock (gate) return builds.ToArray(); } }
    }
}
