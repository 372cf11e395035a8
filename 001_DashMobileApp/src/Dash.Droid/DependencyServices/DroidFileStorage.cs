using System.IO;
using Dash.Forms.DependencyServices;

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// Reads the files shipped in the app's Assets folder (appSettings.json, platformSettings.json…).
    /// </summary>
    public class DroidFileStorage : IFileStorage
    {
        /// <summary>
        /// The filename is relative to the Assets folder. Assets.Open throws when there is no such
        /// asset.
        /// </summary>
        public string ReadAsString(string filename)
        {
            using (var stream = Android.App.Application.Context.Assets.Open(filename))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
