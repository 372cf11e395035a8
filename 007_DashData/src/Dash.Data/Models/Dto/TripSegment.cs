/*
 * Maps a persisted trip segment whose JSON payload becomes cascaded SQLite-Net Extensions
 * relations: footer, tools, start, end, check-in and hotel amenities. Most members are [Ignore]d
 * getters recomputed on each read from those relations, the Parent trip, the collection above it
 * and the cached user in DataCache. Start and end strings become DateTime values that fall back to
 * DateTime.MinValue, and the display strings, the CellType layout and the check-in and
 * alternate-flight flags build on them. The connection getters walk sibling segments to chain
 * flights.
 */
using System;
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Enums;
using Dash.Data.Models.Interfaces;
using Dash.Util;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Xamarin.Essentials;
using Dash.Util.Helpers;

namespace Dash.Data.Models.Dto
{
    public class TripSegment : BaseSegment, ISegment
    {
        [ForeignKey(typeof(Trip))]
        public int TripId { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty(PropertyName = "footer")]
        public Footer[] SegmentFooter { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty(PropertyName = "tools")]
        [WatchIgnore]
        public SegmentTool[] SegmentTools { get; set; }
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        [JsonProperty(PropertyName = "start")]
        public SegmentStart SegmentStart { get; set; }
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        [JsonProperty(PropertyName = "end")]
        public SegmentEnd SegmentEnd { get; set; }
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        [JsonProperty(PropertyName = "checkIn")]
        [WatchIgnore]
        public Checkin SegmentCheckIn { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty(PropertyName = "hotelAmenities")]
        [WatchIgnore]
        public HotelAmenity[] HotelAmenities { get; set; }

        #region Getters

        [Ignore] public string StartDay => StartDateWithoutTimeZone.ToString("ddddddddddd");

        [Ignore] public string EndDay => EndDateWithoutTimeZone.ToString("ddddddddddd");

        [Ignore] public string StartFormattedDate => StartDateWithoutTimeZone.ToMediumDateString();

        [Ignore]
        private string StartFormattedDateAbbreviated => StartDateWithoutTimeZone.ToYearlessMediumDateString();

        [Ignore] public string StartTime => StartDateWithoutTimeZone.ToFormattedTimeString();

        [Ignore] public string EndTime => EndDateWithoutTimeZone.ToFormattedTimeString();

        /// <summary>
        /// A null start or a null Date gives DateTime.MinValue instead of a conversion.
        /// </summary>
        [Ignore] public DateTime StartDateUtc => SegmentStart?.Date?.ToUniversalDateTime() ?? DateTime.MinValue;

        [Ignore] public DateTime EndDateUtc => SegmentEnd?.Date?.ToUniversalDateTime() ?? DateTime.MinValue;

        /// <summary>
        /// Both ends must fall exactly on midnight. Because a missing date becomes
        /// DateTime.MinValue, which is midnight, a segment with neither date counts as all-day.
        /// </summary>
        [Ignore]
        public bool IsAllDay => StartDate.Hour == 0 && StartDate.Minute == 0 && EndDate.Hour == 0 && EndDate.Minute == 0;

        [Ignore]
        private string EndFormattedDateAbbreviated => EndDateWithoutTimeZone.ToYearlessMediumDateString();

        [Ignore] public string EndFormattedDate => EndDateWithoutTimeZone.ToMediumDateString();

        /// <summary>
        /// Non-flight segments show a yearless "start - end" range, while flights show only the
        /// full start date.
        /// </summary>
        [Ignore]
        public string FormattedDate => SegmentType != "flight"
            ? $"{StartFormattedDateAbbreviated} - {EndFormattedDateAbbreviated}"
            : StartFormattedDate;

        [Ignore] public DateTime StartDate => StartDateWithoutTimeZone;

        /// <summary>
        /// Parses the start string with Convert.ToDateTime and is used only by the check-in time
        /// limits. A parse failure is reported in the background and turned into DateTime.MinValue,
        /// so callers never see the exception.
        /// </summary>
        [Ignore]
        private DateTime StartDateWithTimeZone
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(SegmentStart?.Date)
                        ? DateTime.MinValue
                        : Convert.ToDateTime(SegmentStart.Date);
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                    return DateTime.MinValue;
                }
            }
        }

        [Ignore] public DateTime EndDate => EndDateWithoutTimeZone;

        [Ignore]
        public string CityAndState
        {
            get
            {
                // Stays empty until weather data arrives, which is why the WeatherData setter also
                // raises a change for this property. Example: "Austin" with "TX" gives "Austin,
                // TX", and an empty state gives just "Austin".
                if (WeatherData == null)
                {
                    return string.Empty;
                }

                return SegmentEnd != null
                    ? SegmentEnd.City + (string.IsNullOrEmpty(SegmentEnd.State) ? string.Empty : $", {SegmentEnd.State}")
                    : string.Empty;
            }
        }

        [Ignore] public BaseAlert Alert { get; set; }

        [Ignore]
        private bool HasAlert => Alert != null;


        /// <summary>
        /// Flights, hotels, car rentals, lone segments and first segments can be large, while every
        /// other segment is Small. Within that group an alert wins first, then weather, a visible
        /// check-in or alternate flights give Big. Example: a rail segment at Position 2 of 3 is
        /// Small even with weather.
        /// </summary>
        [Ignore]
        public int CellType
        {
            get
            {
                if (SegmentType == "flight" || SegmentType == "hotel" ||
                    SegmentType == "car_rental" || BrothersCount == 1 || Position == 1)
                {
                    var hasWeather = WeatherData != null && !string.IsNullOrEmpty(WeatherData.Icon);
                    if (HasAlert)
                        return (int) CellTypeEnum.FlightWithAlert;
                    if (hasWeather && (BrothersCount == 1 || Position == 1 || SegmentType == "flight"))
                        return (int) CellTypeEnum.Big;
                    return CheckInVisibility || AlternateFlightsVisibility || hasWeather
                        ? (int) CellTypeEnum.Big
                        : (int) CellTypeEnum.Small;
                }

                return (int) CellTypeEnum.Small;
            }
        }

        [Ignore]
        public string CellBackground
        {
            get
            {
                // Small, Big and any other value, which is the alert layout, each map to one
                // base-class picker that reads BrothersCount and Position.
                if (CellType == (int) CellTypeEnum.Small)
                    return GetSmallCellType();

                return CellType == (int) CellTypeEnum.Big ? GetBigCellType() : GetFlightAlertCellType();
            }
        }

        [Ignore]
        public string HeroIcon
        {
            get
            {
                // An international trip overrides the per-type hero image.
                if (Parent != null && Parent?.International == true)
                    return "im_airport_mondo.png";

                switch (SegmentType)
                {
                    case "flight":
                        return "im_hero_flights.png";
                    case "rail":
                        return "im_hero_train.png";
                    case "hotel":
                        return "im_hero_hotel.png";
                    case "car_rental":
                        return "im_hero_car.png";
                    case "limo":
                        return "im_hero_limo.png";
                    default:
                        return "im_airport_mondo.png";
                }
            }
        }

        private Weather _weatherData;

        [Ignore]
        public Weather WeatherData
        {
            get { return _weatherData; }
            // After storing the value, raises changes for Weather, WeatherIcon and CityAndState,
            // since each is derived from WeatherData and bound views would otherwise keep stale
            // text.
            set
            {
                SetProperty(ref _weatherData, value);
                OnPropertyChanged(nameof(Weather));
                OnPropertyChanged("WeatherIcon");
                OnPropertyChanged(nameof(CityAndState));
            }
        }

        [Ignore]
        public string Weather => WeatherData == null ? string.Empty : WeatherData.GetFormattedTemperatures(Localizer.Instance.CachedCulture);

        [Ignore]
        public string WeatherIcon => WeatherData == null ? string.Empty : WeatherData.WeatherIcon;

        [Ignore]
        public BaseStart Start => SegmentStart;

        [Ignore]
        public BaseEnd End => SegmentEnd;

        /// <summary>
        /// Builds a new array on each read and returns an empty one instead of null, so callers can
        /// iterate without checks.
        /// </summary>
        [Ignore]
        public BaseFooter[] Footer => SegmentFooter?.Cast<BaseFooter>().ToArray() ?? new BaseFooter[0];

        [Ignore]
        [WatchIgnore]
        public BaseTool[] Tools => SegmentTools?.Cast<BaseTool>().ToArray() ?? new BaseTool[0];

        [Ignore]
        [WatchIgnore]
        public BaseCheckin CheckIn => SegmentCheckIn;

        /// <summary>
        /// Offered only for flights on non-personal trips whose start is less than two hours in the
        /// past or still ahead. Example: a flight that left 3 hours ago gives -3 hours, which is at
        /// most -2, so it is hidden.
        /// </summary>
        [Ignore]
        [WatchIgnore]
        public bool AlternateFlightsVisibility
        {
            get
            {
                if (SegmentType != "flight")
                {
                    return false;
                }

                if (Parent != null && Parent.IsPersonal)
                {
                    return false;
                }

                if ((StartDate.ToUniversalTime() - DateTime.UtcNow).TotalHours <= -2)
                {
                    return false;
                }

                // With no collection or an empty UserId, the trip is treated as the current
                // user's; otherwise the id must equal the cached user's id.
                var isCurrentUser = !string.IsNullOrEmpty(Parent?.Parent?.UserId)
                    ? string.Equals(Parent.Parent.UserId, DataCache.Instance.User?.UserId)
                    : true;

                // Reached only when the id is set and differs, so Parent.Parent is non-null here.
                // A match against any arranged user summary also makes the option visible.
                var isCurrentUserCompanion = !isCurrentUser
                   && DataCache.Instance.ArrangedUserSummaries?.UserSummary != null
                   && DataCache.Instance.ArrangedUserSummaries.UserSummary.Any(summary =>
                       string.Equals(Parent.Parent.UserId, summary.UserId));

                return isCurrentUser || isCurrentUserCompanion;
            }
        }

        /// <summary>
        /// Converts the start string through DateTimeWithoutTimeZone. A null start, a null Date or
        /// a conversion error all give DateTime.MinValue, and errors are reported in the
        /// background.
        /// </summary>
        private DateTime StartDateWithoutTimeZone
        {
            get
            {
                try
                {
                    var dateTime = SegmentStart?.Date?.DateTimeWithoutTimeZone();
                    return dateTime ?? DateTime.MinValue;
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                    return DateTime.MinValue;
                }
            }
        }

        private DateTime EndDateWithoutTimeZone
        {
            get
            {
                try
                {
                    var dateTime = SegmentEnd?.Date?.DateTimeWithoutTimeZone();
                    return dateTime ?? DateTime.MinValue;
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Requires a flight or hotel with a non-blank check-in URL. When the trip sits in a
        /// collection, its UserId must equal the cached user's, and two nulls count as equal.
        /// </summary>
        [Ignore]
        public bool CheckInVisibility
        {
            get
            {
                if (SegmentType != "flight" && SegmentType != "hotel")
                {
                    return false;
                }

                if (SegmentCheckIn == null || string.IsNullOrWhiteSpace(SegmentCheckIn.Url))
                {
                    return false;
                }

                var currentUser = Parent?.Parent;

                if (currentUser != null)
                {
                    if (!string.Equals(Parent.Parent.UserId, DataCache.Instance.User?.UserId))
                    {
                        return false;
                    }
                }

                // Flights lose check-in two hours after departure, and hotels lose it one full day
                // after the start. Example: a hotel that started 30 hours ago gives -1.25 days,
                // which is below -1, so check-in is hidden.
                if ((StartDateWithTimeZone.ToUniversalTime() - DateTime.UtcNow).TotalHours <= -2 &&
                    SegmentType == "flight")
                {
                    return false;
                }

                if ((StartDateWithTimeZone.ToUniversalTime() - DateTime.UtcNow).TotalDays < -1 &&
                    SegmentType == "hotel")
                {
                    return false;
                }

                return true;
            }
        }

        public bool HasConnectionFlight => ConnectionSegment != null;

        /// <summary>
        /// Finds the next leg: the first later flight whose departure code equals this segment's
        /// arrival code and whose arrival is not back at this segment's origin. Example: JFK-ORD at
        /// Position 1 links to ORD-SFO at Position 2, but not to ORD-JFK. No parent, no flights, or
        /// any exception, such as a missing Start or End, gives null.
        /// </summary>
        public ISegment ConnectionSegment
        {
            get
            {
                try
                {
                    if (Parent == null)
                        return null;

                    return Parent.Segments.All(s => s.SegmentType != "flight")
                        ? null
                        : Parent.Segments.FirstOrDefault(s =>
                            s.Start.CityCode == End.CityCode &&
                            s.Position > Position &&
                            s.End.CityCode != Start.CityCode &&
                            s.SegmentType == "flight");
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts legs along the chain by recursion. For JFK-ORD-SFO made of TripSegments, the
        /// first leg gives 1 + (1 + 0) = 2.
        /// </summary>
        public int FlightCounter => 1 + (ConnectionSegment?.FlightCounter ?? 0);

        /// <summary>
        /// Each step defers to the connection's own EndCityCode. With no connection it returns this
        /// segment's SegmentEnd.City, a city name rather than a code, or an empty string.
        /// </summary>
        public string EndCityCode => ConnectionSegment?.EndCityCode ?? this.SegmentEnd?.City ?? string.Empty;

        #endregion
    }
}
