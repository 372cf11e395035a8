/*
 * Shapes one leg of the current trip for both storage and display. SQLite-Net-Extensions
 * attributes persist the start, end, footer, tool, check-in and amenity children together with the
 * segment, while the many [SQLite.Ignore] members derive UI values from them each time they are
 * read. Dates come from SegmentStart and SegmentEnd and fall back to DateTime.MinValue when a
 * child or its date is missing or fails to convert. CellType, CellBackground, CheckInVisibility
 * and AlternateFlightsVisibility combine the segment type, Position, BrothersCount, WeatherData,
 * Alert and the owning trip to decide how the cell looks. ConnectionSegment searches the parent's
 * other segments to chain connecting flights.
 */
using System;
using System.Linq;
using Dash.Data.Models.Enums;
using Dash.Data.Models.Interfaces;
using Dash.Util;
using Dash.Util.Helpers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class CurrentTripSegment : BaseSegment, ISegment
    {
        /// <summary>
        /// Links rows to their CurrentTrip. CascadeOperation.All on the relations below makes the
        /// children load and save together with this row.
        /// </summary>
        [ForeignKey(typeof(CurrentTrip))]
        public int TripId { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("footer")]
        public CurrentFooter[] SegmentFooter { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("tools")]
        [WatchIgnore]
        public CurrentSegmentTool[] SegmentTools { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("start")]
        public CurrentSegmentStart SegmentStart { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("end")]
        public CurrentSegmentEnd SegmentEnd { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("checkIn")]
        [WatchIgnore]
        public CurrentCheckin SegmentCheckIn { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("hotelAmenities")]
        [WatchIgnore]
        public HotelAmenity[] HotelAmenities { get; set; }
        
        #region Ignore Properties

        [SQLite.Ignore] public string StartDay => StartDateWithoutTimeZone.ToString("ddddddddddd");
        [SQLite.Ignore] public string EndDay => EndDateWithoutTimeZone.ToString("ddddddddddd");
        [SQLite.Ignore] public string StartFormattedDate => StartDateWithoutTimeZone.ToMediumDateString();
        [SQLite.Ignore] string StartFormattedDateAbbreviated => StartDateWithoutTimeZone.ToYearlessMediumDateString();
        [SQLite.Ignore] public string StartTime => StartDateWithoutTimeZone.ToFormattedTimeString();

        [SQLite.Ignore] public string EndTime => EndDateWithoutTimeZone.ToFormattedTimeString();
        [SQLite.Ignore] public string EndFormattedDate => EndDateWithoutTimeZone.ToMediumDateString();
        [SQLite.Ignore] string EndFormattedDateAbbreviated => EndDateWithoutTimeZone.ToYearlessMediumDateString();
        /// <summary>
        /// Flights show a single medium date. Every other type shows an abbreviated start–end range
        /// built from the private date properties.
        /// </summary>
        [SQLite.Ignore] public string FormattedDate => SegmentType == "flight" ? StartFormattedDate : $"{StartFormattedDateAbbreviated} - {EndFormattedDateAbbreviated}";
        [SQLite.Ignore] public DateTime StartDate => StartDateWithoutTimeZone;

        /// <summary>
        /// Parses SegmentStart.Date with Convert.ToDateTime rather than the time-zone-stripping
        /// helper. Only CheckInVisibility reads it.
        /// </summary>
        [SQLite.Ignore] DateTime StartDateWithTimeZone
        {
            get
            {
                try
                {
                    return SegmentStart == null ? DateTime.MinValue : Convert.ToDateTime(SegmentStart.Date);
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.SendInBackground(e);
                    return DateTime.MinValue;
                }
            }
        }

        [SQLite.Ignore] public DateTime EndDate => EndDateWithoutTimeZone;

        [SQLite.Ignore] public DateTime StartDateUtc => SegmentStart?.Date?.ToUniversalDateTime() ?? DateTime.MinValue;
        [SQLite.Ignore] public DateTime EndDateUtc => SegmentEnd?.Date?.ToUniversalDateTime() ?? DateTime.MinValue;
        /// <summary>
        /// A segment with no start or end date counts as all-day, because both fall back to
        /// DateTime.MinValue, which is midnight.
        /// </summary>
        [SQLite.Ignore] public bool IsAllDay => StartDate.Hour == 0 && StartDate.Minute == 0 && EndDate.Hour == 0 && EndDate.Minute == 0;
        /// <summary>
        /// Empty until weather is loaded. Otherwise it is the end city, plus ", State" when a state
        /// exists: City "X" with State "Y" gives "X, Y", and with no state just "X".
        /// </summary>
        [SQLite.Ignore] public string CityAndState => WeatherData == null ? string.Empty : SegmentEnd?.City + (string.IsNullOrEmpty(SegmentEnd?.State) ? string.Empty : $", {SegmentEnd.State}");
        [SQLite.Ignore] public BaseAlert Alert { get; set; }
        [SQLite.Ignore] bool HasAlert => Alert != null;

        [SQLite.Ignore]
        public int CellType
        {
            get
            {
                // The early Small result needs every condition at once: a type other than flight,
                // hotel or car rental, BrothersCount not 1 and Position not 1. For example, a limo
                // at Position 2 with BrothersCount 3 is Small whatever its weather or alert.
                if (SegmentType != "flight" && SegmentType != "hotel" && SegmentType != "car_rental" && BrothersCount != 1 && Position != 1)
                    return (int) CellTypeEnum.Small;
                var didFindWeatherData = WeatherData != null && !string.IsNullOrEmpty(WeatherData.Icon);
                // An alert outranks weather, so any alerted segment that gets past the first test
                // becomes FlightWithAlert.
                if (HasAlert)
                    return (int) CellTypeEnum.FlightWithAlert;
                if (didFindWeatherData && (BrothersCount == 1 || Position == 1 || SegmentType == "flight"))
                    return (int) CellTypeEnum.Big;
                // Without weather, a cell stays Big only when check-in or alternate flights are
                // offered.
                return !CheckInVisibility && !AlternateFlightsVisibility && !didFindWeatherData ? (int) CellTypeEnum.Small : (int) CellTypeEnum.Big;
            }
        }

        /// <summary>
        /// Maps the cell type to a background through the base-class helpers. Any type other than
        /// Small or Big gets the alert background.
        /// </summary>
        [SQLite.Ignore] public string CellBackground => CellType == (int) CellTypeEnum.Small ? GetSmallCellType() : CellType == (int) CellTypeEnum.Big ? GetBigCellType() : GetAlertCellType();

        [SQLite.Ignore]
        public string HeroIcon
        {
            get
            {
                // An international parent trip overrides the per-type artwork.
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

        Weather _weatherData;
        [SQLite.Ignore]
        public Weather WeatherData
        {
            get => _weatherData;
            // Along with its own change, raises PropertyChanged for the three display properties
            // computed from weather, so their bindings refresh.
            set
            {
                SetProperty(ref _weatherData, value);
                OnPropertyChanged(nameof(Weather));
                OnPropertyChanged(nameof(WeatherIcon));
                OnPropertyChanged(nameof(CityAndState));
            }
        }
        
        [SQLite.Ignore] public string Weather => WeatherData == null ? string.Empty : WeatherData.GetFormattedTemperatures(Localizer.Instance.CachedCulture);
        [SQLite.Ignore] public string WeatherIcon => WeatherData == null ? string.Empty : WeatherData.WeatherIcon;

        [SQLite.Ignore] public BaseStart Start => SegmentStart;
        [SQLite.Ignore] public BaseEnd End => SegmentEnd;
        /// <summary>
        /// Casts the stored arrays to base types for ISegment consumers, and returns an empty array
        /// instead of null.
        /// </summary>
        [SQLite.Ignore] public BaseFooter[] Footer => SegmentFooter?.Cast<BaseFooter>().ToArray() ?? new BaseFooter[0];
        [SQLite.Ignore] public BaseTool[] Tools => SegmentTools?.Cast<BaseTool>().ToArray() ?? new BaseTool[0];
        [SQLite.Ignore] public BaseCheckin CheckIn => SegmentCheckIn;
        
        [SQLite.Ignore]
        public bool AlternateFlightsVisibility
        {
            get
            {
                if (SegmentType != "flight")
                    return false;
                // Personal trips get no alternate flights when the segment id begins, before its
                // first underscore, with text that parses as a GUID.
                if (Parent != null && Parent.IsPersonal && Guid.TryParse(SegmentId.Split(new [] {'_'}, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(), out _))
                    return false;
                // Hidden when the grandparent belongs to a different user than the cached current
                // user.
                if (Parent?.Parent != null && !(string.Equals(Parent.Parent.UserId, DataCache.Instance.User.UserId)))
                    return false;
                // Stays visible until the start is two hours in the past. A start 1.5 h ago gives
                // -1.5 and true; a start 3 h ago gives -3 and false.
                return !((StartDate.ToUniversalTime() - DateTime.UtcNow).TotalHours <= -2);
            }
        }

        DateTime StartDateWithoutTimeZone
        {
            get
            {
                try
                {
                    // A null child or date yields MinValue. A conversion that throws is sent
                    // through ExceptionHandler in the background and also yields MinValue.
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

        DateTime EndDateWithoutTimeZone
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

        public bool HasConnectionFlight => ConnectionSegment != null;
        public ISegment ConnectionSegment
        {
            get
            {
                try
                {
                    if (Parent == null)
                        return null;
                    if (Parent.Segments.All(s => s.SegmentType != "flight"))
                        return null;
                    // Picks the first later flight (higher Position) that departs from this
                    // segment's end city and does not arrive back at its start city, so a return
                    // leg is not taken as a connection. For example, A→B at Position 1 links to
                    // B→C at Position 2 but not to B→A.
                    var connectionSegment = Parent.Segments.FirstOrDefault(s => s.Start.CityCode == End.CityCode && s.Position > Position && s.End.CityCode != Start.CityCode && s.SegmentType == "flight");
                    return connectionSegment;
                }
                catch (Exception)
                {
                    // Any exception while scanning, such as a sibling without Start or End, is
                    // treated as no connection.
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts the flights in the connection chain recursively: A→B, B→C, C→D gives 3 for the
        /// first leg.
        /// </summary>
        public int FlightCounter => ConnectionSegment == null ? 1 : 1 + ConnectionSegment.FlightCounter;

        /// <summary>
        /// Follows the chain to its final arrival, so A→B followed by B→C reports C's code for the
        /// first leg.
        /// </summary>
        public string EndCityCode => ConnectionSegment?.EndCityCode ?? SegmentEnd?.CityCode ?? string.Empty;

        [SQLite.Ignore]
        public bool CheckInVisibility
        {
            get
            {
                if (SegmentType != "flight" && SegmentType != "hotel")
                    return false;
                // Check-in is offered only when the check-in child has a non-blank URL.
                if (SegmentCheckIn == null || string.IsNullOrWhiteSpace(SegmentCheckIn.Url))
                    return false;
                if (Parent?.Parent != null && !string.Equals(Parent.Parent.UserId, DataCache.Instance.User?.UserId))
                    return false;
                // Flights lose the check-in link two hours after the start and hotels one day
                // after it. Other types have already returned false.
                if ((StartDateWithTimeZone.ToUniversalTime() - DateTime.UtcNow).TotalHours <= -2 && SegmentType == "flight")
                    return false;
                return !((StartDateWithTimeZone.ToUniversalTime() - DateTime.UtcNow).TotalDays < -1 && SegmentType == "hotel");
            }
        }

        #endregion
    }
}
