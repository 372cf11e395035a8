/*
 * Describes a support phone number attached to a User, with optional schedule fields that decide
 * whether it counts as active at a given local time. IsActive first checks whether any schedule
 * field is set at all; only then must both the day-of-week test and the time-window test pass.
 * SameAs matches numbers by localized title and number, not by the raw fields.
 */
using System;
using Dash.Util.Helpers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
	public class PhoneNumber : BaseDto
	{
        [ForeignKey(typeof(User))]
        public int UserDataId { get; set; }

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

		[JsonProperty("endTime")]
		public string EndTime { get; set; }

		[JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("international")]
        public bool International { get; set; }

		[JsonProperty("timezone")]
		public string Timezone { get; set; }

        [Ignore]
        public string LocalizedTitle => Localizer.Instance.Translate(Title);

        [Ignore]
        public string Hours { get; set; }

		/// <summary>
		/// A number with every schedule field blank is active at any time.
		/// </summary>
		public bool IsActive(DateTime localTime)
		{
            if (!ContainsTimeConstraints())
                return true;
			
            return IsActiveDay(localTime.DayOfWeek) && InActivePeriod(localTime);
		}

		/// <summary>
		/// A null argument never matches; otherwise only the localized title and the number are
		/// compared, so schedule fields, International and Timezone are ignored.
		/// </summary>
		public bool SameAs(PhoneNumber phoneNumber)
		{
			return phoneNumber != null && this.SameAs(phoneNumber.LocalizedTitle, phoneNumber.Number);
		}

	    /// <summary>
	    /// string.Equals is ordinal and case-sensitive, and two null values count as equal.
	    /// </summary>
	    private bool SameAs(string translatedTitle, string phoneNumber)
	    {
	        return string.Equals(translatedTitle, LocalizedTitle) && string.Equals(phoneNumber, Number);
	    }

		/// <summary>
		/// An empty DayOfWeek places no restriction. Otherwise the value must parse as a
		/// System.DayOfWeek name or number, case-sensitively: "Monday" matches only Mondays, while
		/// "monday" fails to parse and the day counts as inactive.
		/// </summary>
		private bool IsActiveDay(DayOfWeek dayToCheck)
		{
			if (string.IsNullOrEmpty(DayOfWeek))
				return true;
			
			DayOfWeek parsedDayOfWeek;
			return Enum.TryParse(DayOfWeek, out parsedDayOfWeek) 
				&& parsedDayOfWeek == dayToCheck;
		}

		/// <summary>
		/// Both bounds are inclusive and compared against the time of day only. With StartTime
		/// "08:00" and EndTime "17:00", 17:00:00 is active and 17:00:30 is not. A start later than
		/// the end matches no time of day.
		/// </summary>
		private bool InActivePeriod(DateTime localTime)
		{
            bool containsStartTimeRestriction = !string.IsNullOrEmpty(StartTime);
			bool containsEndTimeRestriction = !string.IsNullOrEmpty(EndTime);

			if (!containsStartTimeRestriction && !containsEndTimeRestriction)
				return true;
			
			TimeSpan parsedStartTime;
			// A missing or unparsable start falls back to midnight.
			if (!containsStartTimeRestriction || !TimeSpan.TryParse(StartTime, out parsedStartTime))
				parsedStartTime = TimeSpan.Zero;

			TimeSpan parsedEndTime;
			// A missing or unparsable end falls back to 23:59 (1439 minutes).
			if (!containsEndTimeRestriction || !TimeSpan.TryParse(EndTime, out parsedEndTime))
				parsedEndTime = TimeSpan.FromMinutes(1439);
			
			return localTime.TimeOfDay >= parsedStartTime
				&& localTime.TimeOfDay <= parsedEndTime;
		}

		/// <summary>
		/// Any non-blank schedule field, including Day or Month, moves IsActive from its
		/// unconditional true to the day and period checks.
		/// </summary>
		private bool ContainsTimeConstraints()
		{
			return !string.IsNullOrWhiteSpace(Day)
				|| !string.IsNullOrWhiteSpace(Month)
				|| !string.IsNullOrWhiteSpace(DayOfWeek) 
				|| !string.IsNullOrWhiteSpace(StartTime)
				|| !string.IsNullOrWhiteSpace(EndTime);
		}
    }
}
