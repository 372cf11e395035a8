/*
 * Holds the fields shared by every travel segment as they arrive in JSON and are stored through
 * SQLite-Net. It adds [Ignore]d getters that turn those fields into display values without adding
 * columns to the table. PhoneNumber and CompleteAddress fall back to a localized "not available"
 * string. The protected cell pickers choose a card image from BrothersCount and Position, so a
 * derived class must set both before asking for a background. Position 1 is treated as the first
 * card, and Position equal to BrothersCount as the last.
 */
using System;
using System.Text.RegularExpressions;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Dash.Util.Helpers;
using Newtonsoft.Json;
using SQLite;

namespace Dash.Data.Models.Dto
{
    public class BaseSegment : BaseDto
    {
        [JsonProperty(PropertyName = "segmentType")]
        public string SegmentType { get; set; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "shortTitle")]
        public string ShortTitle { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "connectionIndicator")]
        public int ConnectionIndicator { get; set; }
        [JsonProperty(PropertyName = "seat")]
        public string Seat { get; set; }
        [JsonProperty(PropertyName = "operatedBy")]
        public string OperatedBy { get; set; }
        [JsonProperty(PropertyName = "segmentId")]
        public string SegmentId { get; set; }
        [JsonProperty(PropertyName = "position")]
        public int Position { get; set; }
        [JsonProperty(PropertyName = "vendorCode")]
        public string VendorCode { get; set; }
        [JsonProperty(PropertyName = "vendorCodeIcao")]
        public string VendorCodeIcao { get; set; }
        [JsonProperty(PropertyName = "vendorDescription")]
        public string VendorDescription { get; set; }
        [JsonProperty(PropertyName = "bannerUrl")]
        public string BannerUrl { get; set; }
        [JsonProperty(PropertyName = "addressName")]
        public string AddressName { get; set; }
        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }
        [JsonProperty(PropertyName = "addrLine1")]
        public string AddrLine1 { get; set; }
        [JsonProperty(PropertyName = "addrLine2")]
        public string AddrLine2 { get; set; }
        [JsonProperty(PropertyName = "arrivalGate")]
        public string ArrivalGate { get; set; }
        [JsonProperty(PropertyName = "arrivalTerminal")]
        public string ArrivalTerminal { get; set; }
        [JsonProperty(PropertyName = "departureGate")]
        public string DepartureGate { get; set; }
        [JsonProperty(PropertyName = "departureTerminal")]
        public string DepartureTerminal { get; set; }

        /// <summary>
        /// The trip that owns this segment; it is not persisted and nothing here assigns it, so
        /// getters in derived classes must tolerate a null Parent.
        /// </summary>
        [Ignore] public ITrip Parent { get; set; }

        #region Getters

        [Ignore]
        public string Icon
        {
            get
            {
                // A null or unrecognised type falls to the default and gets the flight icon.
                switch (SegmentType)
                    {
                    case "rail":
                        return "ic_travelitems_train.png";
                    case "hotel":
                        return "ic_travelitems_hotel.png";
                    case "flight":
                        return "ic_travelitems_flight.png";
                    case "car_rental":
                        return "ic_travelitems_carrental.png";
                    case "limo":
                        return "ic_travelitems_limo.png";
                    default:
                        return "ic_travelitems_flight.png";
                    }
            }
        }

        /// <summary>
        /// Size of the segment's group, read together with Position by the cell pickers; it is not
        /// stored and stays 0 unless assigned.
        /// </summary>
        [Ignore]
        public int BrothersCount { get; set; }

        /// <summary>
        /// A lone segment gets the single-card image; otherwise the first, last and middle cards
        /// each get their own image. Example: with BrothersCount 3 and Position 2, the segment is
        /// neither first nor last, so it gets the middle image.
        /// </summary>
        protected string GetAlertCellType()
        {
            switch (BrothersCount)
            {
                case 1:
                    return "img_card_flightalert2.png";
                case 2:
                    return Position == 1
                        ? "img_card_flightalert.png"
                        : "img_card_flightalert4.png";
                // Any count other than 1 or 2 lands here, including 0. Position 1 is tested before
                // the last-card check, so it always gets the first-card image.
                default:
                    if (Position == 1)
                        return "img_card_flightalert.png";
                    return Position == BrothersCount
                        ? "img_card_flightalert4.png"
                        : "img_card_flightalert3.png";
            }
        }

        /// <summary>
        /// Same first/last/middle rule with the large images; a lone segment uses its own large
        /// trip image. Example: BrothersCount 2 with Position 2 gives the second flight image.
        /// </summary>
        protected string GetBigCellType()
        {
            switch (BrothersCount)
            {
                case 1:
                    return "img_card_trips_big1.png";
                case 2:
                    return Position == 1
                        ? "img_card_flight1.png"
                        : "img_card_flight2.png";
                default:
                    if (Position == 1)
                        return "img_card_flight1.png";
                    return Position == BrothersCount
                        ? "img_card_flight2.png"
                        : "img_card_flight0.png";
            }
        }

        /// <summary>
        /// Same rule with the small images; for two segments, Position 1 gets one image and any
        /// other position gets the other.
        /// </summary>
        protected string GetSmallCellType()
        {
            switch (BrothersCount)
            {
                case 1:
                    return "img_card_trips_small.png";
                case 2:
                    return Position == 1
                        ? "img_card_flight5.png"
                        : "img_card_flight3.png";
                default:
                    if (Position == 1)
                        return "img_card_flight5.png";
                    return Position == BrothersCount
                        ? "img_card_flight3.png"
                        : "img_card_flight4.png";
            }
        }

        /// <summary>
        /// Matches GetAlertCellType case for case; TripSegment's CellBackground uses this one for
        /// the alert layout.
        /// </summary>
        protected string GetFlightAlertCellType()
        {
            switch (BrothersCount)
            {
                case 1:
                    return "img_card_flightalert2.png";
                case 2:
                    return Position == 1
                        ? "img_card_flightalert.png"
                        : "img_card_flightalert4.png";
                default:
                    if (Position == 1)
                        return "img_card_flightalert.png";
                    return
                        Position == BrothersCount
                            ? "img_card_flightalert4.png"
                            : "img_card_flightalert3.png";
            }
        }

        /// <summary>
        /// Captures a dashed 3-3-4 digit number whose first digit is 2 to 9. Because the leading .*
        /// is greedy, when several such numbers appear the last one is captured.
        /// </summary>
        private readonly Regex _phoneNumberRegex = new Regex(@"^.*(?<number>[2-9]\d{2}-\d{3}-\d{4}).*$", RegexOptions.Compiled);

        [Ignore]
        public string PhoneNumber
        {
            get
            {
                // A non-empty Phone always wins; the description is only searched when Phone is
                // null or empty.
                if (string.IsNullOrEmpty(Phone))
                {
                    if (SegmentType == "car_rental" || SegmentType == "limo")
                    {
                        var match = _phoneNumberRegex.Match(Description ?? string.Empty);
                        if (match.Success)
                        {
                            return match.Groups["number"].Value;
                        }
                    }

                    return LocalizedStrings.NA;
                }

                return Phone;
            }
        }

        [Ignore]
        public string CompleteAddress
        {
            get
            {
                // Concatenation treats null parts as empty and Trim removes the stray space. "1
                // Main St" plus null gives "1 Main St", while two nulls give "" and so the
                // fallback.
                string address = (AddrLine1 + " " + AddrLine2).Trim();
                if (string.IsNullOrWhiteSpace(address))
                {
                    return LocalizedStrings.NA;
                }

                return address;
            }
        }

        [Ignore]
        public bool IsSelected { get; set; }

        #endregion
    }
}
