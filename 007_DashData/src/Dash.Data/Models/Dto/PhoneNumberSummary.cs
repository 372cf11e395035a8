/*
 * Holds a phone number row attached to a UserSummary through UserSummaryDataId. It reads the same
 * JSON number, title and schedule fields as PhoneNumber but has no timezone, no localized title
 * and no active-time logic.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using System;

namespace Dash.Data.Models.Dto
{
    public class PhoneNumberSummary : BaseDto
    {
        [ForeignKey(typeof(UserSummary))]
        public int UserSummaryDataId { get; set; }

		[JsonProperty("number")]
		public string Number { get; set; }
        
        [JsonProperty("day")]
		public string Day { get; set; }
        
        [JsonProperty("month")]
		public string Month { get; set; }
        
        [JsonProperty("dayOfWeek")]
		public string DayOfWeek { get; set; }
        
        [JsonProperty("startTime")]
		public string StartTime { get; set; }

		[JsonProperty("title")]
        public string Title { get; set; }
        
        [JsonProperty("endTime")]
		public string EndTime { get; set; }

		[JsonProperty("international")]
        public bool International { get; set; }
	}
}
