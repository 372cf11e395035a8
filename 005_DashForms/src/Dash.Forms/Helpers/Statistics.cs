using Dash.Util;
using System;
using System.Linq;

namespace Dash.Forms.Helpers
{
    /// <summary>
    /// Each method returns whole minutes as a string, or an empty string when no segment qualifies
    /// or an exception occurs.
    /// </summary>
    public static class Statistics
    {
        /// <summary>
        /// Gets the minutes until next segment start.
        /// </summary>
        /// <returns>The minutes until next segment start.</returns>
        public static string GetMinutesUntilNextSegmentStart()
        {
            try
            {
                // Calculate minutes until next segment start
                var trips = Data.DataCache.Instance.Trips;
                if (trips != null)
                {
                    if (trips.CurrentTrip?.TripSegments != null)
                    {
                        var utcNow = DateTime.UtcNow;
                        // Takes the first segment in list order that starts at or after now, not
                        // necessarily the earliest one. A segment starting exactly now yields "0".
                        var nextSegment = trips.CurrentTrip.TripSegments.FirstOrDefault(s => s.StartDateUtc >= utcNow);
                        if (nextSegment != null)
                        {
                            var nextStartTime = nextSegment.StartDateUtc;
                            var timeUntilNextSegmentStart = nextStartTime.Subtract(utcNow);
                            // The cast truncates toward zero, so 89.9 minutes becomes "89".
                            var minutesUntilNextSegmentStart = (int)timeUntilNextSegmentStart.TotalMinutes;

                            return minutesUntilNextSegmentStart.ToString();
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reported and swallowed, so the caller sees only an empty string.
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            // Also reached when trips exist but no segment starts at or after now.
            return string.Empty;
        }

        /// <summary>
        /// Gets the minutes elapsed since last segment end.
        /// </summary>
        /// <returns>The minutes elapsed since last segment end.</returns>
        public static string GetMinutesElapsedSinceLastSegmentEnd()
        {
            try
            {
                // Calculate minutes elapsed since last segment end
                var trips = Data.DataCache.Instance.Trips;
                // Read once, so the filter and the subtraction use the same instant.
                var utcNow = DateTime.UtcNow;

                // SelectMany is deferred, so a null TripSegments list throws only when the query
                // runs below. That happens inside the try and ends as an empty string.
                var tripSegments = trips?.Trips?.SelectMany(trip => trip.TripSegments);

                // The fallback runs only when Trips or its list is null. An empty current list
                // finds no segment and does not fall back.
                if (tripSegments == null)
                {
                    // No current trip has started yet, so check no prev trips either
                    tripSegments = Data.DataCache.Instance.PreviousTrips?.SelectMany(prevTrips => prevTrips.Trips).SelectMany(trip => trip.TripSegments);
                }

                var lastSegmentEndTime = tripSegments?.Where(s => s.EndDateUtc <= utcNow)
                                                     .OrderByDescending(seg => seg.EndDateUtc)
                                                     .FirstOrDefault()
                                                     ?.EndDateUtc;

                if (lastSegmentEndTime != null)
                {
                    TimeSpan timeSinceLastSegmentEnd = utcNow.Subtract(lastSegmentEndTime.Value);
                    int minutesSinceLastSegmentEnd = (int)Math.Abs(timeSinceLastSegmentEnd.TotalMinutes);

                    return minutesSinceLastSegmentEnd.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the minutes elapsed since last segment start.
        /// </summary>
        /// <returns>The minutes elapsed since last segment start.</returns>
        public static string GetMinutesElapsedSinceLastSegmentStart()
        {
            try
            {
                // Calculate minutes elapsed since last segment start
                var trips = Data.DataCache.Instance.Trips;
                var utcNow = DateTime.UtcNow;

                var tripSegments = trips?.Trips?.SelectMany(trip => trip.TripSegments);
                if (tripSegments == null)
                {
                    // No current trip has started yet, so check no prev trips either
                    tripSegments = Data.DataCache.Instance.PreviousTrips?.SelectMany(prevTrips => prevTrips.Trips).SelectMany(trip => trip.TripSegments);
                }

                var lastSegmentStartTime = tripSegments?.Where(s => s.StartDateUtc <= utcNow)
                                                       .OrderByDescending(seg => seg.StartDateUtc)
                                                       .FirstOrDefault()
                                                       ?.StartDateUtc;

                if (lastSegmentStartTime != null)
                {
                    var timeSinceLastSegmentStart = utcNow.Subtract(lastSegmentStartTime.Value);
                    var minutesSinceLastSegmentStart = (int)timeSinceLastSegmentStart.TotalMinutes;

                    return minutesSinceLastSegmentStart.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return string.Empty;
        }
    }
}
