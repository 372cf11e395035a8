/*
 * Holds an alert tied to a User row through UserDataId; NoAlerts is one shared instance with no
 * fields set.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class Alert : BaseAlert
    {
		public Alert()
        {
        }

        [ForeignKey(typeof(User))]
        public int UserDataId { get; set; }

        [JsonIgnore]
		public static Alert NoAlerts { get; } = new Alert();
	}
}
