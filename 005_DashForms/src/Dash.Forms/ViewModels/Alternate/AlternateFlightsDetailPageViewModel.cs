/*
 * Turns a FlightCollection into ready-to-display strings for the alternate-flight detail screen.
 * The constructor does all the work once. The header properties take the departure side from the
 * first flight and the arrival side from the last. InfoList gets one row per flight when there are
 * exactly two flights, and otherwise a single row running from the first departure to the last
 * arrival. Nothing raises change notifications, so the page only sees values set here before it
 * binds, and any exception is logged and swallowed, leaving whatever was assigned before it.
 */
using System;
using System.Collections.Generic;
using Dash.Common.Models.UI;
using Dash.Data.Models.Dto;
using Xamarin.Forms;
using Dash.Forms.Helpers;
using Dash.Common.Localization.Resources;
using Dash.Util.Logger;


namespace Dash.Forms.ViewModels
{
    public class AlternateFlightsDetailPageViewModel
    {

        #region Variables
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string StartAirport { get; set; }
        public string EndAirport { get; set; }

        public List<AlternateFlightDetailInfo> InfoList { get; set; } = new List<AlternateFlightDetailInfo>();
        #endregion

        public AlternateFlightsDetailPageViewModel(FlightCollection flightCollection)
        {
            try
            {
                if (flightCollection != null)
                {
                    // Departure values come from Flights[0] and arrival values from the last
                    // element, so with a single flight both read index 0. An empty Flights array
                    // throws here, so every property stays null and InfoList stays empty.
                    StartTime = flightCollection.Flights[0].StartTime32.AirportFormattedString(flightCollection.Flights[0].StartAirport.Code, useUpperCase: true);
                    EndTime = flightCollection.Flights[flightCollection.Flights.Length - 1].EndTime32.AirportFormattedString(flightCollection.Flights[flightCollection.Flights.Length - 1].EndAirport.Code, useUpperCase: true);
                    // Dates are converted to device local time with ToLocalTime and formatted
                    // "MMM-dd" (for example "Mar-07"). The times above are instead formatted
                    // through AirportFormattedString against the airport's code.
                    StartDate = flightCollection.Flights[0].StartTime32.UnifiedDateTime().ToLocalTime().ToString("MMM-dd");
                    EndDate = flightCollection.Flights[flightCollection.Flights.Length - 1].EndTime32.UnifiedDateTime().ToLocalTime().ToString("MMM-dd");
                    StartAirport = flightCollection.Flights[0].StartAirport.Code;
                    EndAirport = flightCollection.Flights[flightCollection.Flights.Length - 1].EndAirport.Code;

                    // Exactly two legs give one row each, but every row still shows the whole
                    // collection's DurationTime rather than a per-leg time. FlightTitleDetail
                    // repeats FlightTitle with three trailing spaces.
                    if (flightCollection.Flights.Length == 2)
                    {
                        InfoList.Add(new AlternateFlightDetailInfo { FlightTitle = $"{LocalizedStrings.Flight} {flightCollection.Flights[0].OperatingVendor.Code + flightCollection.Flights[0].Number}", FlightTitleDetail = $"{LocalizedStrings.Flight} {flightCollection.Flights[0].OperatingVendor.Code + flightCollection.Flights[0].Number}   ", TravelTime = $"{LocalizedStrings.TravelTime} {flightCollection.DurationTime}", Seats = $"{LocalizedStrings.Seat}: {LocalizedStrings.SeatsEnabled}", StartTimeFormatted = flightCollection.Flights[0].StartTime32.AirportFormattedString(flightCollection.Flights[0].StartAirport.Code, dateFormat: "hh:mmtt"), EndTimeFormatted = flightCollection.Flights[0].EndTime32.AirportFormattedString(flightCollection.Flights[0].EndAirport.Code, dateFormat: "hh:mmtt") });
                        InfoList.Add(new AlternateFlightDetailInfo { FlightTitle = $"{LocalizedStrings.Flight} {flightCollection.Flights[1].OperatingVendor.Code + flightCollection.Flights[1].Number}", FlightTitleDetail = $"{LocalizedStrings.Flight} {flightCollection.Flights[1].OperatingVendor.Code + flightCollection.Flights[1].Number}   ", TravelTime = $"{LocalizedStrings.TravelTime} {flightCollection.DurationTime}", Seats = $"{LocalizedStrings.Seat}: {LocalizedStrings.SeatsEnabled}", StartTimeFormatted = flightCollection.Flights[1].StartTime32.AirportFormattedString(flightCollection.Flights[1].StartAirport.Code, dateFormat: "hh:mmtt"), EndTimeFormatted = flightCollection.Flights[1].EndTime32.AirportFormattedString(flightCollection.Flights[1].EndAirport.Code, dateFormat: "hh:mmtt") });
                    }
                    else
                    {
                        // One, three or more legs collapse into a single row titled with the first
                        // leg's vendor and number. For example, with three flights it shows
                        // Flights[0]'s departure and Flights[2]'s arrival.
                        InfoList.Add(new AlternateFlightDetailInfo { FlightTitle = $"{LocalizedStrings.Flight} {flightCollection.Flights[0].OperatingVendor.Code + flightCollection.Flights[0].Number}", FlightTitleDetail = $"{LocalizedStrings.Flight} {flightCollection.Flights[0].OperatingVendor.Code + flightCollection.Flights[0].Number}   ", TravelTime = $"{LocalizedStrings.TravelTime} {flightCollection.DurationTime}", Seats = $"{LocalizedStrings.Seat}: {LocalizedStrings.SeatsEnabled}", StartTimeFormatted = flightCollection.Flights[0].StartTime32.AirportFormattedString(flightCollection.Flights[0].StartAirport.Code, dateFormat: "hh:mmtt"), EndTimeFormatted = flightCollection.Flights[flightCollection.Flights.Length - 1].EndTime32.AirportFormattedString(flightCollection.Flights[flightCollection.Flights.Length - 1].EndAirport.Code, dateFormat: "hh:mmtt") });
                    }
                }
            }
            catch (Exception ex)
            {
                // A null flight, airport or vendor also lands here, after any earlier properties
                // were already set.
                Logger.Instance.Report(ex);
            }
        }
    }
}
