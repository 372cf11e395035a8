/*
 * A flight leg read from JSON, stored with its vendors, airports and seat availability as cascaded
 * child rows. Date strings are parsed on first use into cached offsets for display. Travel time
 * and seat text are built on demand, and any exception they hit is sent through ExceptionHandler
 * while a fallback is returned instead. Parent links the leg to its FlightCollection but is
 * neither stored nor serialized, so TravelTime works only once Parent is assigned.
 */
using System;
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Util;
using Dash.Util.Helpers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using static Dash.Common.Localization.Resources.LocalizedStrings;

namespace Dash.Data.Models.Dto
{
    public class Flight : BaseDto
    {
        [ForeignKey(typeof(FlightCollection))]
        public int FlightCollectionId { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All), JsonProperty("marketingVendor")]
        public MarketingVendor MarketingVendor { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All), JsonProperty("operatingVendor")]
        public OperatingVendor OperatingVendor { get; set; }

        [JsonProperty("flightNumber")]
        public string FlightNumber { get; set; }

        [JsonProperty("startDateTime")]
        public string StartDateTime { get; set; }

        [JsonProperty("startDateTimeUTC")]
        public string StartDateTimeUtc { get; set; }

        [JsonProperty("endDateTime")]
        public string EndDateTime { get; set; }

        [JsonProperty("endDateTimeUTC")]
        public string EndDateTimeUtc { get; set; }

        [JsonProperty("dayChange")]
        public int DayChange { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All), JsonProperty("startAirport")]
        public StartAirport StartAirport { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All), JsonProperty("endAirport")]
        public EndAirport EndAirport { get; set; }

        [JsonProperty("hasConnectingFlight")]
        public bool HasConnectingFlight { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }

        [JsonProperty("layoverDuration")]
        public int LayoverDuration { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All), JsonProperty("availability")]
        public Availability[] Availability { get; set; }

        #region Pure Properties
        
        /// <summary>
        /// Each getter pair shares one cache, and whichever start or end getter runs first fills
        /// it. The time getters store the parsed DateTime, which implicit conversion turns back
        /// into an offset in the local zone. The date getters store the parsed offset unchanged.
        /// Both later read .DateTime, which gives the same clock time as the source string either
        /// way.
        /// </summary>
        private DateTimeOffset? _startDateTimeOffset;
        private DateTimeOffset? _endDateTimeOffset;
        /// <summary>
        /// A null or empty value means the text is not built yet, so a failed build is tried again
        /// on the next read.
        /// </summary>
        private string _seat;

        [Ignore]
        public string StartTimeFormatted
        {
            get
            {
                // A null or malformed StartDateTime makes Parse throw, and this getter does not
                // catch it.
                if (!(_startDateTimeOffset is DateTimeOffset))
                    _startDateTimeOffset = DateTimeOffset.Parse(StartDateTime).DateTime;

                return _startDateTimeOffset?.DateTime.ToFormattedTimeString();
            }
        }

        [Ignore]
        public string StartDateFormatted
        {
            get
            {
                if (!(_startDateTimeOffset is DateTimeOffset))
                    _startDateTimeOffset = DateTimeOffset.Parse(StartDateTime);

                return _startDateTimeOffset?.DateTime.ToMediumDateString();
            }
        }

        [Ignore]
        public string EndDateFormatted
        {
            get
            {
                if (!(_endDateTimeOffset is DateTimeOffset))
                    _endDateTimeOffset = DateTimeOffset.Parse(EndDateTime);

                return _endDateTimeOffset?.DateTime.ToMediumDateString();
            }
        }

        [Ignore]
        public string EndTimeFormatted
        {
            get
            {
                if (!(_endDateTimeOffset is DateTimeOffset))
                    _endDateTimeOffset = DateTimeOffset.Parse(EndDateTime).DateTime;

                return _endDateTimeOffset?.DateTime.ToFormattedTimeString();
            }
        }
        
        /// <summary>
        /// The value uses the parent collection's Duration in minutes, not this leg's own Duration.
        /// For 1500 minutes TotalHours is 25, so the hour part shows 25, and Minutes is 0, so only
        /// the hour part is shown. For 135 minutes it gives 2 hours and 15 minutes, joined by a
        /// space. A null Parent throws inside the try, is logged, and yields an empty string.
        /// </summary>
        public string TravelTime
        {
            get
            {
                try
                {
                    var time = TimeSpan.FromMinutes(Parent.Duration);
                    var hours = string.Format(LocalizedStrings.HourShorthandFormat, (int) time.TotalHours);
                    var minutes = string.Format(LocalizedStrings.MinuteShorthandFormat, time.Minutes);
                    string singleSeat;

                    if (time.Minutes <= 0)
                        singleSeat = $"{hours}";
                    else
                        singleSeat = $"{hours} {minutes}";

                    return singleSeat;
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// With no operating vendor the null description concatenates as empty, and Trim removes
        /// the leading space, leaving just the flight number.
        /// </summary>
        [Ignore] public string FlightTitle => (OperatingVendor?.Description + " " + FlightNumber).Trim();

        /// <summary>
        /// Unlike FlightTitle, this throws NullReferenceException if either airport is null.
        /// </summary>
        [Ignore] public string FlightTitleDetail => StartAirport.Code + " - " + EndAirport.Code;

        /// <summary>
        /// Each availability class becomes its seat count followed by the translated class name.
        /// TrimEnd means a blank translation leaves just the number. Two classes with 3 and 5 seats
        /// give "3 A, 5 B" for translated names A and B. An empty array gives the NA string. A null
        /// Availability throws, is logged, and returns null because _seat stays unset.
        /// </summary>
        public string Seats
        {
            get
            {
                if (!string.IsNullOrEmpty(_seat))
                    return _seat;

                try
                {
                    var result = Availability.Select(s => $"{s.AvailableSeats} {Localizer.Instance.Translate(s.ClassDescription)}".TrimEnd()).ToArray();

                    // Once this is non-empty, later reads return it even if Availability changes.
                    _seat = result.Length == 0 ? LocalizedStrings.NA : string.Join(", ", result);
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                }

                return _seat;
            }
        }

        [Ignore]
        public FlightCollection Parent { get; set; }

        #endregion
    }

    public class MarketingVendor : BaseDto
    {
        /// <summary>
        /// The attribute, not the property name, decides the target: this holds the owning Flight's
        /// key.
        /// </summary>
        [ForeignKey(typeof(Flight))]
        public int FlightCollectionId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    public class OperatingVendor : BaseDto
    {
        [ForeignKey(typeof(Flight))]
        public int FlightId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// The start and end airports have the same shape but separate classes. That gives each its own
    /// table and its own one-to-one link from Flight.
    /// </summary>
    public class StartAirport : BaseDto
    {
        [ForeignKey(typeof(Flight))]
        public int FlightId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("airport")]
        public string Airport { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }
    }

    public class EndAirport : BaseDto
    {
        [ForeignKey(typeof(Flight))]
        public int FlightId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("airport")]
        public string Airport { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }
    }

    /// <summary>
    /// Each row is one class of service with its seat count, tied to a Flight.
    /// </summary>
    public class Availability : BaseDto
    {
        [ForeignKey(typeof(Flight))]
        public int FlightId { get; set; }

        [JsonProperty("classDescription")]
        public string ClassDescription { get; set; }

        [JsonProperty("availableSeats")]
        public int AvailableSeats { get; set; }
    }
}
