/*
 * Describes something the app can open: a name, an app URL and app id, a web URL and optional
 * JavaScript, plus a title translated from the name.
 */
using System.Diagnostics.CodeAnalysis;
using Dash.Data.Models.Interfaces;
using Dash.Util.Helpers;

namespace Dash.Data.Models
{
    public class Launchable : ILaunchable
    {
        public string AppUrl { get; }
        public string AppId { get; }
        public string Url { get; }
        public string Javascript { get; }
        public string Name { get; }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public string LocalizedTitle => Localizer.Instance.Translate(Name);

        public Launchable(string name, string appUrl,string appId, string url, string javascript = null)
        {
            Name = name;
            AppUrl = appUrl;
            AppId = appId;
            Url = url;
            Javascript = javascript;
        }
    }
}
