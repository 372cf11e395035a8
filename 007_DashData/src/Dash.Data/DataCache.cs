/*
 * Holds one shared, in-memory copy of data fetched elsewhere. Callers read and write its
 * properties directly, call Clear to drop everything at once, and use HasExpired with a Duration
 * value to decide whether an entry needs refetching. GetAlerts chooses between the user's own
 * alerts and shared users' alerts by looking at which cached trips contain the given trip id.
 */
using Dash.Data.Models.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dash.Data
{
    public class DataCache
    {
        /// <summary>
        /// The http://en.wikipedia.org/wiki/Singleton_pattern
        /// </summary>
        private static DataCache _instance;
        public static DataCache Instance
        {
            // The instance is built on the first read and the same object is returned afterwards.
            get { return _instance ?? (_instance = new DataCache()); }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to get an object.
        /// </summary>
        private DataCache()
        {
        }

        public TripCollection Trips { get; set; }

        public User User { get; set; }

        public ClientSummary Client { get; set; }

        public SharedUserSummariesResponse SharedUserSummaries { get; set; }

        public ArrangedUserSummariesResponse ArrangedUserSummaries { get; set; }

        public List<TripCollection> TripSummaries { get; set; }

        public List<TripCollection> PreviousTrips { get; set; }

        public LocationResponse OfficeLocations { get; set; }

        public Memberships Memberships { get; set; }

        public Vendors Vendors { get; set; }

        public IEnumerable<InvoiceSearchResult> Invoices { get; set; }

        /// <summary>
        /// Every cached property becomes null, so readers see nothing cached until callers store
        /// fresh data.
        /// </summary>
        public void Clear()
        {
            Trips = null;
            User = null;
            Client = null;
            SharedUserSummaries = null;
            ArrangedUserSummaries = null;
            TripSummaries = null;
            PreviousTrips = null;
            OfficeLocations = null;
            Memberships = null;
            Vendors = null;
            Invoices = null;
        }

        /// <summary>
        /// Subtract ignores DateTime.Kind, so the refresh time must be UTC. The comparison is
        /// strict: with a 45-second duration, a refresh 45 seconds ago is still valid and one 46
        /// seconds ago has expired.
        /// </summary>
        public static bool HasExpired(TimeSpan cacheDuration, DateTime lastRefreshInUniversalTime)
        {
            return DateTime.UtcNow.Subtract(lastRefreshInUniversalTime) > cacheDuration;
        }

        /// <summary>
        /// Lifetimes meant to be passed as cacheDuration to HasExpired.
        /// </summary>
        public static class Duration
        {
            public static TimeSpan AlternateFlights => TimeSpan.FromMinutes(10);

            public static TimeSpan PrivacyUrl => TimeSpan.FromDays(1);

            public static TimeSpan ArrangedUserSummaries => TimeSpan.FromMinutes(5);

            public static TimeSpan SharedUserSummaries => TimeSpan.FromMinutes(5);

            public static TimeSpan NotificationTypes => TimeSpan.FromMinutes(1);

            public static TimeSpan NotificationSettings => TimeSpan.FromMinutes(1);

            public static TimeSpan User => TimeSpan.FromMinutes(1);

            public static TimeSpan Client => TimeSpan.FromMinutes(30);

            public static TimeSpan Trips => TimeSpan.FromSeconds(45);

            public static TimeSpan SummariesTrips => TimeSpan.FromMinutes(10);

            public static TimeSpan Weather => TimeSpan.FromMinutes(30);

            public static TimeSpan Memberships => TimeSpan.FromMinutes(10);

            public static TimeSpan PreferredHotels => TimeSpan.FromDays(1);

            public static TimeSpan OfficeLocations => TimeSpan.FromDays(1);

            public static TimeSpan News => TimeSpan.FromMinutes(10);

            public static TimeSpan Invoices => TimeSpan.FromDays(1);

            public static TimeSpan Vendors => TimeSpan.FromDays(1);

            public static TimeSpan Tools => TimeSpan.FromDays(1);

            public static TimeSpan PreviousTrips => TimeSpan.FromDays(1);
        }

        public IEnumerable<BaseAlert> GetAlerts(string tripId)
        {
            // If the trip id matches any cached trip or the current trip, the user's own alerts
            // are returned. Otherwise alerts from all shared user summaries are flattened, and a
            // summary with null alerts adds none. A null result anywhere in the chain ends in an
            // empty sequence.
            return (Trips?.Trips?.Any(t => t.TripId == tripId) == true || Trips?.CurrentTrip?.TripId == tripId ?
                User?.Alerts.Cast<BaseAlert>() :
                SharedUserSummaries?.UserSummary?.SelectMany(s => s.Alerts?.Cast<BaseAlert>() ?? Enumerable.Empty<BaseAlert>())) ?? Enumerable.Empty<BaseAlert>();
        }
    }
}
