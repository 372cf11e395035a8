/*
 * Immutable app configuration that Json.NET builds through the [JsonConstructor] constructors, so
 * it needs no public setters. The root object exposes three groups (package, URLs and file
 * storage) only through their interfaces. Each nested class fills its properties from constructor
 * parameters, which Json.NET matches to JSON property names.
 */
using Newtonsoft.Json;

namespace Dash.Util.Configuration
{
    public sealed class AppSettings : IAppSettings
    {
        public IPackageSettings Package { get; }
        public IUrlsSettings Urls { get; }
        public IFileStorageSettings FileStorage { get; }

        /// <summary>
        /// Json.NET can call this constructor even though it is internal. The parameters use the
        /// concrete nested classes, which tells the serializer what to create for properties
        /// declared as interfaces.
        /// </summary>
        [JsonConstructor]
        internal AppSettings(PackageSettings package, UrlsSettings urls, FileStorageSettings fileStorage)
        {
            Package = package;
            Urls = urls;
            FileStorage = fileStorage;
        }

        internal class PackageSettings : IPackageSettings
        {
            public string Distribution { get; }

            [JsonConstructor]
            public PackageSettings(string distribution)
            {
                Distribution = distribution;
            }
        }

        internal class UrlsSettings : IUrlsSettings
        {
            public string ServerBaseUrl { get; }
            public string PrivacyPolicy { get; }
            public string TwitterFeed { get; }
            public string ChatServer { get; }
            public string GoogleMaps { get; }

            /// <summary>
            /// googleMaps has a default value, so when the JSON has no such property, GoogleMaps is
            /// null rather than failing deserialization.
            /// </summary>
            [JsonConstructor]
            public UrlsSettings(
                string serverBaseUrl, 
                string privacyPolicy, 
                string twitterFeed, 
                string chatServer,
                string googleMaps = null)
            {
                ServerBaseUrl = serverBaseUrl;
                PrivacyPolicy = privacyPolicy;
                TwitterFeed = twitterFeed;
                ChatServer = chatServer;
                GoogleMaps = googleMaps;
            }
        }

        public sealed class FileStorageSettings : IFileStorageSettings
        {
            public string FolderName { get; }
            public string CalendarFileName { get; }

            [JsonConstructor]
            public FileStorageSettings(string folderName, string calendarFileName)
            {
                FolderName = folderName;
                CalendarFileName = calendarFileName;
            }
        }
    }
}
