/*
 * Represents a trip row in a TripCollection whose start, end, segments and tools are read from
 * JSON and saved and loaded as cascaded children. The computed properties, which are not stored,
 * build display text and image names from those children. Dates come from the start and end dates
 * with the time zone dropped, and icon choices scan segment types in a fixed priority order.
 * Segments and Tools expose the typed arrays as interface or base types and return an empty array
 * instead of null.
 */
using System;
using System.Linq;
using Dash.Util;
using Dash.Util.Helpers;
using Dash.Data.Models.Interfaces;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class Trip : BaseTrip, ITrip
    {
        [ForeignKey(typeof(TripCollection))]
		public int CollectionId { get; set; }

		[OneToOne(CascadeOperations = CascadeOperation.All)]
		[JsonProperty("start")]
		public TripStart TripStart { get; set; }

		[OneToOne(CascadeOperations = CascadeOperation.All)]
		[JsonProperty("end")]
        public TripEnd TripEnd { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("segments")]
		public TripSegment[] TripSegments { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("tools")]
		public TripTool[] TripTools { get; set; }

		#region Computed Properties

        /// <summary>
        /// Shows a single date when start and end format the same, and otherwise a "start - end"
        /// range. A missing date becomes DateTime.MinValue and is formatted like any other date.
        /// </summary>
        [Ignore]
		public string FormattedDate 
        {
            get 
            {
                string startDate = StartDateWithoutTimeZone.ToMediumDateString();
                string endDate = EndDateWithoutTimeZone.ToMediumDateString();

                if(!startDate.Equals(endDate))
                    return startDate + " - " + endDate;

                return startDate;
            }
        }

        /// <summary>
        /// Checks run in order: personal trips first, then international ones, then segment types
        /// by priority flight, rail, hotel, car rental, limo. Segments of none of those types take
        /// the first segment's own icon, and a trip with no segments gets the flight icon.
        /// </summary>
        [Ignore]
		public string Icon
		{
			get
			{
				if (IsPersonal)
				{
					return "im_worlmate_glyph.png";
				}

				if (International)
				{
					return "ic_travelitems_airport.png";
				}

				if (TripSegments != null && TripSegments.Length > 0)
				{
				    if (TripSegments != null && TripSegments.Length > 0)
				    {
				        if (TripSegments.Any(s => s.SegmentType == "flight"))
				        {
				            return "ic_travelitems_flight.png";
				        }
				        if (TripSegments.Any(s => s.SegmentType == "rail"))
				        {
				            return "ic_travelitems_train.png";
				        }
				        if (TripSegments.Any(s => s.SegmentType == "hotel"))
				        {
				            return "ic_travelitems_hotel.png";
				        }
				        if (TripSegments.Any(s => s.SegmentType == "car_rental"))
				        {
				            return "ic_travelitems_carrental.png";
				        }
				        if (TripSegments.Any(s => s.SegmentType == "limo"))
				        {
				            return "ic_travelitems_limo.png";
				        }
				    }

				    return TripSegments[0].Icon;
				}

				return "ic_travelitems_flight.png";
			}
		}

        [Ignore]
		public DateTime StartDate => StartDateWithoutTimeZone;

        [Ignore]
        public BaseStart Start => TripStart;

        [Ignore]
        public BaseEnd End => TripEnd;

        /// <summary>
        /// Null arrays become empty ones, so callers can enumerate without a null check; each read
        /// builds a new array.
        /// </summary>
        [Ignore]
		public ISegment[] Segments => TripSegments?.Cast<ISegment>().ToArray() ?? new ISegment[0];

        [Ignore]
		public BaseTool[] Tools => TripTools?.Cast<BaseTool>().ToArray() ?? new BaseTool[0];

        /// <summary>
        /// Missing city codes become empty text, and Trim drops only the outer spaces, so with no
        /// start or end the result ends in " -".
        /// </summary>
        [Ignore]
        public string TripTitlePlusDate => (StartDate.ToShortDateString() + " " + Start?.CityCode + " - " + End?.CityCode).Trim();

		#endregion

		/// <summary>
		/// Only personal trips whose parent collection's UserId equals the given token can be
		/// deleted; a trip with no parent cannot.
		/// </summary>
		public bool CanUserDelete(string userToken)
        {
            return IsPersonal && Parent != null && Parent.UserId == userToken;
        }

        /// <summary>
        /// Falls back to DateTime.MinValue when TripStart or its Date is null.
        /// </summary>
        private DateTime StartDateWithoutTimeZone => TripStart?.Date?.DateTimeWithoutTimeZone() ?? DateTime.MinValue;

        private DateTime EndDateWithoutTimeZone => TripEnd?.Date?.DateTimeWithoutTimeZone() ?? DateTime.MinValue;

        /// <summary>
        /// Uses the same segment-type priority as Icon, but it does not check IsPersonal.
        /// International trips, trips with no segments and trips with no recognised segment type
        /// all get the airport image.
        /// </summary>
        [Ignore]
        public string HeroIcon
        {
            get
            {
                if (TripSegments == null || TripSegments.Length == 0)
                    return "im_airport_mondo.png";

                if (International)
                    return "im_airport_mondo.png";
                
                if (TripSegments.Any(s => s.SegmentType == "flight"))
                {
                    return "im_hero_flights.png";
                }
                if (TripSegments.Any(s => s.SegmentType == "rail"))
                {
                    return "im_hero_train.png";
                }
                if (TripSegments.Any(s => s.SegmentType == "hotel"))
                {
                    return "im_hero_hotel.png";
                }
                if (TripSegments.Any(s => s.SegmentType == "car_rental"))
                {
                    return "im_hero_car.png";
                }
                if (TripSegments.Any(s => s.SegmentType == "limo"))
                {
                    return "im_hero_limo.png";
                }

                return "im_airport_mondo.png";
            }
        }
    }
}
