/*
 * Models one itinerary option as an ordered array of flight segments plus a total duration in
 * minutes. It is stored through SQLite with its segments cascaded and is linked back to a
 * FlightResponse. The display properties derive stop counts, travel time, carrier and seat text,
 * and start and end times from the segment array. Each getter catches any exception, passes it to
 * ExceptionHandler.Instance.SendInBackground and falls back to false or an empty string, so a null
 * Flights array yields a default value instead of an error.
 */
using System;
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Dash.Util;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class FlightCollection : BaseDto, IFlight
    {
        /// <summary>
        /// Links each collection row to its parent FlightResponse for the one-to-many relationship
        /// declared on that class.
        /// </summary>
        [ForeignKey(typeof(FlightResponse))]
        public int FlightResponseId { get; set; }
        [JsonProperty("flights")]
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public Flight[] Flights { get; set; }
        /// <summary>
        /// Total travel time in minutes, which TravelTime formats.
        /// </summary>
        [JsonProperty("duration")]
        public int Duration { get; set; }

        public bool HasFlightConnection
        {
            get
            {
                try
                {
                    // Decided by the first segment alone; an empty array gives false.
                    return Flights.FirstOrDefault()?.HasConnectingFlight ?? false;
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                }
                return false;
            }
        }

        public string FlightConnectionTitle
        {
            get
            {
                try
                {
                    if (HasFlightConnection)
                    {
                        // Every segment but the last ends at a stop. For example, three segments
                        // ending at X, Y and Z give stopsCount 2, and the list shows the end
                        // airport codes X/Y.
                        var stopsCount = Flights.Length - 1;
                        string plural = stopsCount == 1 ? LocalizedStrings.Stop : LocalizedStrings.Stops;
                        return $"{stopsCount} {plural} ({String.Join("/", Flights.Take(stopsCount).Select(f => f.EndAirport.Code))})";
                    }
                    else
                    {
                        return LocalizedStrings.Nonstop;
                    }

                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                }
                return String.Empty;
            }
        }

        public string TravelTime
        {
            get
            {
                try
                {
                    // Hours come from TotalHours, so whole days fold into the hours: 1500 minutes
                    // gives 25 hours and 0 minutes, so only the hours text is returned. 135
                    // minutes gives 2 hours and 15 minutes, joined by a space.
                    var time = TimeSpan.FromMinutes(Duration);
                    var hours = String.Format(LocalizedStrings.HourShorthandFormat, (int)time.TotalHours);
                    var minutes = String.Format(LocalizedStrings.MinuteShorthandFormat, time.Minutes);
                    return time.Minutes <= 0 ? hours ?? "" : $"{hours} {minutes}";
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                }
                return String.Empty;
            }
        }

        public string AirlineSeatsDescription
        {
            get
            {
                try
                {
                    var firstFlight = Flights.FirstOrDefault();
                    if (firstFlight != null)
                    {
                        // If any segment is sold under a different marketing vendor code, the
                        // carrier text switches to the Multiple label. The seat text always comes
                        // from the first segment.
                        var multiple = Flights.Any(x => x.MarketingVendor.Code != firstFlight.MarketingVendor.Code);
                        return $"{(multiple ? LocalizedStrings.Multiple : firstFlight.MarketingVendor.Description)} - {firstFlight.Seats}";
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// [Ignore] keeps this computed value out of the SQLite table.
        /// </summary>
        [Ignore]
        public string StartTimeFormatted
        {
            get
            {
                try
                {
                    // An empty array returns null here, not the empty string of the catch path.
                    return Flights.FirstOrDefault()?.StartTimeFormatted;
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                }
                return String.Empty;
            }
        }

        [Ignore]
        public string EndTimeFormatted
        {
            get
            {
                try
                {
                    // Last throws on an empty array, so that case ends in the catch and returns an
                    // empty string.
                    return Flights.Last().EndTimeFormatted;
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                }
                return String.Empty;
            }
        }

    }
}
