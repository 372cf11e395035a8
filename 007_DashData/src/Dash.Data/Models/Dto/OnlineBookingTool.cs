/*
 * Describes a booking tool attached to a User: its name, web and app links, display styling and
 * SSO flag, filled from JSON and stored through SQLite. LocalizedTitle is computed from Name each
 * time it is read and is not stored.
 */
using Dash.Data.Models.Interfaces;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Dash.Util;
using Dash.Util.Helpers;

namespace Dash.Data.Models.Dto
{
    public class OnlineBookingTool : BaseDto, ILaunchable
    {
        [ForeignKey(typeof(User))]
        public int UserDataId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

		[JsonProperty("icon")]
		public string Icon { get; set; }

		[JsonProperty("backgroundColor")]
		public string BackgroundColor { get; set; }

		[JsonProperty("appId")]
		public string AppId { get; set; }

		[JsonProperty("appUrl")]
		public string AppUrl { get; set; }

        [JsonProperty("ssoEnabled")]
        public bool SsoEnabled { get; set; }

        [WatchIgnore]
        [JsonProperty("javascript")]
        public string Javascript { get; set; }

        [Ignore]
        public string LocalizedTitle => Localizer.Instance.Translate(Name);

		/// <summary>
		/// MemberwiseClone makes a shallow copy, but the fields declared here are only strings,
		/// bools and an int, so none of them is shared as mutable state with the source.
		/// </summary>
		public OnlineBookingTool Clone()
        {
            return MemberwiseClone() as OnlineBookingTool;
        }
    }
}
