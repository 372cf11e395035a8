/*
 * Describes one trip segment as the list and detail views read it. It offers display strings for
 * titles, dates, times, addresses, gates and terminals, plus local and UTC start and end dates.
 * Nested DTOs cover start, end, footers, tools, check-in and hotel amenities, and a link leads to
 * a connecting segment. Only BrothersCount, IsSelected, Alert, WeatherData and Parent have
 * setters, so these are the values that can change after a segment is built.
 */
using System;
using Dash.Data.Models.Dto;

namespace Dash.Data.Models.Interfaces
{
    public interface ISegment
    {
        string SegmentId { get; }
        string SegmentType { get; }
        string Title { get; }
        string ShortTitle { get; }
        string Description { get; }
        string FormattedDate { get; }
        string Icon { get; }
        bool IsAllDay { get; }
        string Seat { get; }
        string OperatedBy { get; }
        int Position { get; }
        string VendorCode { get; }
        string VendorCodeIcao { get; }
        string VendorDescription { get; }
        string BannerUrl { get; }
        string AddressName { get; }
        string Phone { get; }
        string PhoneNumber { get; }
        string AddrLine1 { get; }
        string AddrLine2 { get; }
        string CompleteAddress { get; }
        string ArrivalGate { get; }
        string ArrivalTerminal { get; }
        string DepartureGate { get; }
        string DepartureTerminal { get; }
        string HeroIcon { get; }
        string CellBackground { get; }
        int CellType { get; }
        /// <summary>
        /// Settable, unlike most members, so code outside the segment can change it after loading.
        /// </summary>
        int BrothersCount { get; set; }
        bool IsSelected { get; set; }

        DateTime StartDate { get; }
        DateTime EndDate { get; }
        DateTime StartDateUtc { get; }
        DateTime EndDateUtc { get; }
        string StartDay { get; }
        string EndDay { get; }
        string StartFormattedDate { get; }
        string EndFormattedDate { get; }
        string StartTime { get; }
        string EndTime { get; }

        BaseStart Start { get; }
        BaseEnd End { get; }
        string EndCityCode { get; }
        BaseFooter[] Footer { get; }
        BaseTool[] Tools { get; }
        BaseCheckin CheckIn { get; }
        HotelAmenity[] HotelAmenities { get; }
        BaseAlert Alert { get; set; }
        /// <summary>
        /// Settable, so a Weather forecast can be attached to the segment after the segment exists.
        /// </summary>
        Weather WeatherData { get; set; }

        bool AlternateFlightsVisibility { get; }
        bool CheckInVisibility { get; }
        bool HasConnectionFlight { get; }
        ISegment ConnectionSegment { get; }
        int FlightCounter { get; }

        /// <summary>
        /// Points back to the owning trip, whose Segments array holds the other direction; being
        /// settable, it can be linked after construction.
        /// </summary>
        ITrip Parent { get; set; }
    }
}
