/*
 * Serves app data from a local database cache or from WebApi and keeps the two in step. Most Get
 * methods follow one pattern: read the stored rows, return them for ForceCache, return them while
 * DataCache.HasExpired says they are still fresh (unless ForceServer), otherwise call WebApi, swap
 * the stored rows for the server result and return it, or fall back to the local copy when the
 * server gives null. Write methods call the server first and change the local database only after
 * it reports success. InitializeDatabase has to run before any cached call, because _database
 * starts as the Database.Empty placeholder. Most methods catch exceptions, report them with
 * ExceptionHandler.SendInBackground and return a fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Dash.Common.Localization.Resources;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Data.Models.Post;
using Dash.Files;
using Dash.Util;

using Newtonsoft.Json;

using static Dash.Files.VelveNor;

namespace Dash.Data
{
    /// <summary>
    /// Keeps no data in memory besides the database handle and the dispose flag, so each call reads
    /// its cached rows again from _database.
    /// </summary>
    public sealed class DataLayer : IDisposable
    {
        /// <summary>
        /// Singleton Instance
        /// </summary>
        private static DataLayer _instance;

        /// <summary>
        /// Database.
        /// </summary>
        private IDatabase _database = Database.Empty;

        #region Constructor

        /// <summary>
        /// Does no work, so an instance made here or through Instance keeps Database.Empty until
        /// InitializeDatabase replaces it.
        /// </summary>
        public DataLayer()
        {
        }

        /// <summary>
        /// Creates the shared object on first access and returns that same object on every later
        /// access.
        /// </summary>
        public static DataLayer Instance => _instance ?? (_instance = new DataLayer());

        /// <summary>
        /// Opens the database only on the first call. Once _database holds a real Database, later
        /// calls do nothing, and their shouldResetDatabase value is ignored.
        /// </summary>
        public async Task InitializeDatabase(bool shouldResetDatabase)
        {
            // Either value means no real database has been opened yet.
            if (_database == Database.Empty || _database == null)
            {
                _database = new Database();

                // The reset is awaited only after the open has finished, so it always runs on an
                // opened database.
                await _database.OpenAsync(CancellationToken.None);
                if (shouldResetDatabase)
                {
                    // A reset can only happen at the same moment as the first open, never on a
                    // database that is already in use.
                    await ResetDatabase(CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Passes straight through to the database with no check, so before InitializeDatabase it
        /// runs against Database.Empty.
        /// </summary>
        public async Task ResetDatabase(CancellationToken token) => await _database.ResetAsync(token);

        #endregion

        /// <summary>
        /// Office and preferred-hotel locations share the LocationResponse table and differ only in
        /// LocationType. This method handles the "companyLocation" entry. If the cache has no
        /// entry, or the entry has expired, it asks the server and then replaces every stored
        /// companyLocation row with the server result.
        /// </summary>
        public async Task<LocationResponse> GetOfficeLocationsAsync(CancellationToken token, DataSourceOptions requestType)
        {
            // Declared outside the try so the catch path can still return whatever was read before
            // the failure.
            LocationResponse officeLocationsLocal = null;

            try
            {
                var officeLocations = await _database.FetchAsync<LocationResponse>();
                // Takes only the first matching row. Any extra companyLocation rows are still
                // removed later, by the delete loop.
                officeLocationsLocal = officeLocations?.FirstOrDefault(ol => ol.LocationType == "companyLocation");

                // ForceCache returns the stored entry even when it is null or expired, and does so
                // before any cancellation check.
                if (requestType == DataSourceOptions.ForceCache)
                    return officeLocationsLocal;

                if (token.IsCancellationRequested)
                    return null;

                // A cache hit needs three things: a Locations list, an unexpired LastUpdate, and a
                // request that is not ForceServer. A stored entry with null Locations always goes
                // to the server.
                if (officeLocationsLocal?.Locations != null && !DataCache.HasExpired(DataCache.Duration.OfficeLocations, officeLocationsLocal.LastUpdate) && requestType != DataSourceOptions.ForceServer)
                    return officeLocationsLocal;

                if (token.IsCancellationRequested)
                    return null;

                // The server is reached only when the cache was missing, stale or bypassed.
                var officeLocationsRemote = await WebApi.Instance.GetOfficeLocationsAsync(token);

                if (token.IsCancellationRequested)
                    return null;

                // When both copies exist, the stored rows are deleted first and then the server
                // copy is inserted, so exactly one fresh companyLocation entry remains.
                if (officeLocationsLocal != null && officeLocationsRemote != null)
                {
                    // officeLocations cannot be null here, because officeLocationsLocal was taken
                    // from it and is non-null.
                    if (officeLocations.Any())
                    {
                        // Deletes every companyLocation row, not only the one that was read, so
                        // duplicates do not build up across refreshes. Rows with other
                        // LocationType values are left alone.
                        foreach (var location in officeLocations.Where(ol => ol.LocationType == "companyLocation"))
                        {
                            await _database.DeleteRecursivelyAsync(location, token);

                            // If cancellation happens partway through, rows already deleted stay
                            // deleted and the server copy is not stored.
                            if (token.IsCancellationRequested)
                                return null;
                        }
                    }

                    await _database.InsertOrReplaceRecursivelyAsync(officeLocationsRemote, token);
                    return officeLocationsRemote;
                }

                // Nothing was cached, so there is nothing to delete. The server copy is inserted
                // straight away.
                if (officeLocationsRemote != null)
                {
                    await _database.InsertOrReplaceRecursivelyAsync(officeLocationsRemote, token);
                    // A cancellation noticed after the insert returns null, but the server copy
                    // has already been stored.
                    return token.IsCancellationRequested ? null : officeLocationsRemote;
                }

                // The server gave nothing, so the stored entry is returned, possibly expired or
                // null.
                return officeLocationsLocal;
            }
            catch(Exception ex)
            {
                // Exceptions are reported and swallowed, and control falls through to return the
                // local entry.
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return officeLocationsLocal;
        }

        /// <summary>
        /// Same flow as GetOfficeLocationsAsync, but for the "preferredHotel" rows of the shared
        /// LocationResponse table, and requestType defaults to Default.
        /// </summary>
        public async Task<LocationResponse> GetPreferredHotelsAsync(CancellationToken token, DataSourceOptions requestType = DataSourceOptions.Default)
        {
            LocationResponse preferredHotelsLocal = null;
            try
            {
                var locationResponses = await _database.FetchAsync<LocationResponse>();
                // The LocationType filter keeps office locations out of this result.
                preferredHotelsLocal = locationResponses?.FirstOrDefault(ol => ol.LocationType == "preferredHotel");

                if (requestType == DataSourceOptions.ForceCache)
                    return preferredHotelsLocal;

                if (token.IsCancellationRequested)
                    return null;

                // Unlike the office-location check, this one does not require a Locations list. A
                // fresh entry is returned even when its Locations is null.
                if (preferredHotelsLocal != null && !DataCache.HasExpired(DataCache.Duration.PreferredHotels, preferredHotelsLocal.LastUpdate) && requestType != DataSourceOptions.ForceServer)
                    return preferredHotelsLocal;

                if (token.IsCancellationRequested)
                    return null;

                var preferredHotelsRemote = await WebApi.Instance.GetPreferredHotelsAsync(token);

                if (token.IsCancellationRequested)
                    return null;

                // Replaces only preferredHotel rows. Stored office locations in the same table are
                // left alone.
                if (preferredHotelsLocal != null && preferredHotelsRemote != null)
                {
                    if (locationResponses.Any())
                    {
                        // Removes every stored preferredHotel row, so at most one remains after
                        // the insert.
                        foreach (var location in locationResponses.Where(ol => ol.LocationType == "preferredHotel"))
                        {
                            await _database.DeleteRecursivelyAsync(location, token);

                            if (token.IsCancellationRequested)
                                return null;
                        }
                    }

                    await _database.InsertOrReplaceRecursivelyAsync(preferredHotelsRemote, token);
                    return preferredHotelsRemote;
                }

                if (preferredHotelsRemote != null)
                {
                    await _database.InsertOrReplaceRecursivelyAsync(preferredHotelsRemote, token);
                    // Returns null if cancellation arrived during the insert, even though the row
                    // is already saved.
                    return token.IsCancellationRequested ? null : preferredHotelsRemote;
                }

                return preferredHotelsLocal;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return preferredHotelsLocal;
        }

        /// <summary>
        /// Keeps one NewsResponse entry cached and refreshes it from the server once
        /// DataCache.Duration.News has passed.
        /// </summary>
        public async Task<NewsResponse> GetNewsAsync(CancellationToken token = new CancellationToken(), DataSourceOptions requestType = DataSourceOptions.Default)
        {
            var newsResponseLocal = new NewsResponse();

            try
            {
                var newsResponses = await _database.FetchAsync<NewsResponse>();
                // News is not keyed, so the first stored row is taken as the cached news.
                newsResponseLocal = newsResponses?.FirstOrDefault();

                if (requestType == DataSourceOptions.ForceCache)
                    return newsResponseLocal;

                if (token.IsCancellationRequested)
                    return null;

                // A cached entry counts as fresh when HasExpired is false for its LastUpdate and
                // the caller did not ask for ForceServer.
                if(newsResponseLocal != null && !DataCache.HasExpired(DataCache.Duration.News, newsResponseLocal.LastUpdate) && requestType != DataSourceOptions.ForceServer)
                    return newsResponseLocal;
               
                if (token.IsCancellationRequested)
                    return null;

                var newsResponseRemote = await WebApi.Instance.GetNewsAsync(token);

                if (token.IsCancellationRequested)
                    return null;

                // The delete loop below works on the full table, not a filtered subset, because
                // every NewsResponse row is old news.
                if(newsResponseLocal != null &&  newsResponseRemote != null)
                {
                    if (newsResponses.Any())
                    {
                        // Every stored NewsResponse row is deleted, which also clears duplicates
                        // left by earlier runs.
                        foreach (var previousNews in newsResponses)
                        {
                            await _database.DeleteRecursivelyAsync(previousNews, token);

                            if (token.IsCancellationRequested)
                                return null;
                        }
                    }

                    await _database.InsertOrReplaceRecursivelyAsync(newsResponseRemote, token);
                    return newsResponseRemote;
                }

                if(newsResponseRemote != null)
                {
                    await _database.InsertOrReplaceRecursivelyAsync(newsResponseRemote, token);
                    // This branch does not check the token after the insert and returns the server
                    // copy directly.
                    return newsResponseRemote;
                }

                return newsResponseLocal;

            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return newsResponseLocal;

        }

        /// <summary>
        /// Invoices are stored as separate rows. The whole set is treated as fresh or stale
        /// together, and a refresh downloads every page before touching the cache.
        /// </summary>
        public async Task<IEnumerable<InvoiceSearchResult>> GetInvoicesAsync(CancellationToken token = new CancellationToken(), DataSourceOptions requestType = DataSourceOptions.Default)
        {
            // Collects the downloaded pages. If an exception happens after some pages arrived, the
            // catch path returns this list as it stands.
            var invoiceResults = new List<InvoiceSearchResult>();
            try
            {
                var cachedInvoiceResults = await _database.FetchAsync<InvoiceSearchResult>();

                // Both ForceCache and an early cancellation return the stored rows unchanged, and
                // that value may be null.
                if (requestType == DataSourceOptions.ForceCache || token.IsCancellationRequested)
                    return cachedInvoiceResults;

                // If a single invoice expires, every invoice is retrieved from the remote server.
                if (cachedInvoiceResults != null && requestType != DataSourceOptions.ForceServer)
                {
                    // Gathers each row's LastUpdate so the oldest one can be found.
                    var dateArray = cachedInvoiceResults.Select(i => i.LastUpdate).ToArray();
                    // Min throws on an empty sequence. With no stored invoices the check is
                    // skipped and the server is asked.
                    if (dateArray.Length > 0)
                    {
                        // Picks the oldest time. For example, rows updated at 09:00 and 11:00 are
                        // judged by 09:00, so the 09:00 row expiring makes the whole set stale.
                        var minUpdateDate = dateArray.Min();
                        if (!DataCache.HasExpired(DataCache.Duration.Invoices, minUpdateDate))
                        {
                            return cachedInvoiceResults;
                        }
                    }
                }

                // Pages are numbered from 0. lastPage takes the server's Last value after each
                // response.
                var page = 0;
                var lastPage = 0;

                do
                {
                    // Fetches pages one after another, not in parallel, because each response
                    // tells the loop whether to continue.
                    var result = await WebApi.Instance.GetInvoices(page, token);

                    // A missing page or a cancellation throws away every page fetched so far and
                    // returns the old cache. The database is not changed.
                    if (result == null || token.IsCancellationRequested)
                        return cachedInvoiceResults;

                    // Continues while page < Last. With Last = 3, pages 0, 1 and 2 are fetched.
                    // With Last = 0 or 1, only page 0 is fetched.
                    lastPage = result.Last;

                    invoiceResults.AddRange(result.Invoices);

                    page += 1;

                } while (page < lastPage);



                // The stored rows are replaced only after every page has arrived, so the cache
                // never holds a partial mix of old and new invoices.
                if (cachedInvoiceResults?.Any() == true)
                {
                    await _database.DeleteItemsRecursivelyAsync(cachedInvoiceResults, token);
                }

                // Inserts the full downloaded set in one call.
                await _database.InsertOrReplaceItemsRecursivelyAsync(invoiceResults, token);

                return invoiceResults;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            // Reached only through the catch. The result is the pages collected before the
            // failure, or an empty list.
            return invoiceResults;
        }
        /// <summary>
        /// Keeps one Memberships entry cached, with the same expiry and ForceCache/ForceServer
        /// rules as the news and location methods.
        /// </summary>
        public async Task<Memberships> GetMembershipsAsync(CancellationToken token = new CancellationToken(), DataSourceOptions requestType = DataSourceOptions.Default)
        {
            // Non-null at first, so a failing first fetch returns an empty Memberships object and
            // not null.
            Memberships membershipsLocal = new Memberships();

            try
            {
                var memberships = await _database.FetchAsync<Memberships>();
                membershipsLocal = memberships?.FirstOrDefault();

                if (requestType == DataSourceOptions.ForceCache)
                    return membershipsLocal;

                if (token.IsCancellationRequested)
                    return null;

                if (membershipsLocal != null && !DataCache.HasExpired(DataCache.Duration.Memberships, membershipsLocal.LastUpdate) && requestType != DataSourceOptions.ForceServer)
                    return membershipsLocal;

                if (token.IsCancellationRequested)
                    return null;

                var membershipsRemote = await WebApi.Instance.GetMembershipsAsync(token);

                if (token.IsCancellationRequested)
                    return null;

                // Replaces the stored entry when both a local and a server copy exist.
                if (membershipsLocal != null && membershipsRemote != null)
                {
                    if (memberships.Any())
                    {
                        // Removes every stored Memberships row in one call before inserting the
                        // server copy.
                        await _database.DeleteItemsRecursivelyAsync(memberships, token);
                    }
                    await _database.InsertOrReplaceRecursivelyAsync(membershipsRemote, token);
                    return membershipsRemote;
                }

                if (membershipsRemote != null)
                {
                    await _database.InsertOrReplaceRecursivelyAsync(membershipsRemote, token);
                    // Returns null if cancelled during the insert, although the row has already
                    // been written.
                    return token.IsCancellationRequested ? null : membershipsRemote;
                }

                return membershipsLocal;

            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return membershipsLocal;

        }

        /// <summary>
        /// Sends the caller's memberships to the server and mirrors them locally only when the
        /// server accepts them. There is no try/catch here, so exceptions reach the caller.
        /// </summary>
        public async Task<DataResponse> UpdateMembershipsAsync(Memberships memberships, CancellationToken token=new CancellationToken())
        {
            var response = await WebApi.Instance.AddUpdateMembershipsAsync(memberships, token);

            if (response.Successful)
            {
                // Cache locally
                await _database.DeleteRecursivelyAsync(memberships, token);
                // The delete just before removes the stored version of this object, so the insert
                // leaves a single updated copy.
                await _database.InsertOrReplaceRecursivelyAsync(memberships, token);
            }
            
            return response;
        }

        /// <summary>
        /// Deletes a shared trip on the server by its SharedId, then removes the local row only
        /// when the server reports Success.
        /// </summary>
        public async Task<TextResponse> DeleteSharedTripAsync(SharedTrip item, CancellationToken token)
        {
            try
            {
                var response = await WebApi.Instance.DeleteShareTripAsync(item.SharedId,token);

                if (response.Success)
                {
                    // On failure the local row is kept, so the cache still matches the server.
                    await _database.DeleteRecursivelyAsync(item, token);
                }

                return response;

            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            // Reached only after an exception, and gives back a plain failure response.
            return new TextResponse(false);
        }

        /// <summary>
        /// Reads alternate flights straight from the server, with no caching.
        /// </summary>
        public async Task<FlightResponse> GetAlternateFlightsAsync(ISegment flightSegment, CancellationToken token, bool allAirlines = false)
        {
            var flightCollection = new FlightResponse();
            try
            {
                // A null segment or parent gives a null tripId, which is passed to the server call
                // as it is.
                var tripId = flightSegment?.Parent?.TripId;
                flightCollection = await WebApi.Instance.GetAlternateFlights(tripId, flightSegment, token, allAirlines);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            // Returns the empty FlightResponse created above when the call throws.
            return flightCollection;
        }

        /// <summary>
        /// Returns the cached TripCollection for the current user, or a newer one from the server.
        /// A refresh replaces every stored TripCollection row.
        /// </summary>
        public async Task<TripCollection> GetTripsAsync(CancellationToken token, DataSourceOptions options)
        {
            TripCollection tripsLocal = null;
            try
            {
                // Null when there is no cache instance or no user. In that case only rows with an
                // empty UserId can match.
                var currentUserId = DataCache.Instance?.User?.UserId;

                var tripsLocalCollection = await _database.FetchAsync<TripCollection>();
                // Keeps rows that have no UserId or that belong to the current user, then picks
                // the one with the newest LastUpdate.
                tripsLocal = tripsLocalCollection
                             ?.Where(t => t != null && 
                                    (string.IsNullOrEmpty(t.UserId) || t.UserId == currentUserId))
                             .OrderByDescending(t => t.LastUpdate)
                             .FirstOrDefault();

                if (options == DataSourceOptions.ForceCache)
                    return tripsLocal;

                if (token.IsCancellationRequested)
                    return null;

                // A cache hit needs an unexpired row with at least one trip. An empty Trips array
                // always goes to the server.
                if (tripsLocal != null && !DataCache.HasExpired(DataCache.Duration.Trips, tripsLocal.LastUpdate) && tripsLocal.Trips != null && tripsLocal.Trips.Length > 0 && options != DataSourceOptions.ForceServer)
                    return tripsLocal;

                var tripsRemote = await WebApi.Instance.GetTripsAsync(token);

                if (token.IsCancellationRequested)
                    return null;

                if (tripsRemote != null)
                {
                    // Deletes all stored TripCollection rows, including the per-user rows that
                    // GetTripSummariesAsync keeps in the same table.
                    if (tripsLocalCollection?.Any() == true)
                    {
                        await _database.DeleteItemsRecursivelyAsync(tripsLocalCollection, token);
                    }
                    await _database.InsertOrReplaceRecursivelyAsync(tripsRemote, token);
                    return tripsRemote;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            // Reached when the server returns null or an exception was caught, and gives back the
            // local choice.
            return tripsLocal;
        }

        /// <summary>
        /// Keeps at most one TripCollection row per userId, fixing duplicates before the row is
        /// read.
        /// </summary>
        public async Task<TripCollection> GetTripSummariesAsync(CancellationToken token, string userId, DataSourceOptions options)
        {
            // Tagged with userId so a cancellation before any read still returns a collection
            // marked for that user.
            var tripsLocal = new TripCollection { UserId = userId };
            try
            {
                var tripsLocalCollection = await _database.FetchAsync<TripCollection>(trip => trip.UserId == userId);

                if (token.IsCancellationRequested)
                    return tripsLocal;

                // More than one row for the user deletes them all. The next fetch then finds
                // nothing, so the server is asked.
                if (tripsLocalCollection.Count() > 1)
                {
                    await _database.DeleteItemsRecursivelyAsync(tripsLocalCollection, token);
                }

                var tripsLocalCollectionTest = await _database.FetchAsync<TripCollection>(trip => trip.UserId == userId);
                // After the cleanup this is the single stored row, or null.
                tripsLocal = tripsLocalCollectionTest.FirstOrDefault();

                if (token.IsCancellationRequested)
                    return tripsLocal;

                // ForceCache returns only a non-null row. A null row falls through to the server.
                if (tripsLocal != null && options == DataSourceOptions.ForceCache)
                    return tripsLocal;

                // Needs an unexpired row with at least one trip, unless ForceServer is set.
                if (tripsLocal != null && !DataCache.HasExpired(DataCache.Duration.SummariesTrips, tripsLocal.LastUpdate) && tripsLocal.Trips != null && tripsLocal.Trips.Length > 0 && options != DataSourceOptions.ForceServer)
                    return tripsLocal;

                var tripsRemote = await WebApi.Instance.GetSummariesTripAsync(token, userId);

                // Unlike the other methods, cancellation here returns the local row instead of
                // null.
                if (token.IsCancellationRequested)
                    return tripsLocal;

                if (tripsLocal != null && tripsRemote != null)
                {
                    // Deletes the old row before inserting, so only one row per user remains.
                    await _database.DeleteRecursivelyAsync(tripsLocal, token);
                    if (token.IsCancellationRequested)
                        return tripsLocal;

                    await _database.InsertOrReplaceRecursivelyAsync(tripsRemote, token);

                    // Returns null if cancelled after the insert, though the new row has been
                    // saved.
                    return token.IsCancellationRequested ? null : tripsRemote;
                }

                if (tripsRemote != null)
                {
                    await _database.InsertOrReplaceRecursivelyAsync(tripsRemote, token);

                    return token.IsCancellationRequested ? null : tripsRemote;
                }

                return tripsLocal;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return tripsLocal;
        }

        /// <summary>
        /// Static pass-through to the server. Nothing is cached and exceptions are not caught.
        /// </summary>
        public static async Task<TripCollection> GetSummariesPreviousTripsAsync(CancellationToken token, string userId)
        {
            return await WebApi.Instance.GetSummariesPreviousTripsAsync(token, userId);
        }

        /// <summary>
        /// Keeps one User row cached and refreshes it once DataCache.Duration.User has passed.
        /// </summary>
        public async Task<User> GetUserAsync(CancellationToken token, DataSourceOptions options = DataSourceOptions.Default)
        {
            // Non-null at first, so a failure during the first fetch returns an empty User.
            User userLocal = new User();
            try
            {
                var cachedUser = await _database.FetchAsync<User>();
                userLocal = cachedUser?.FirstOrDefault();

                // ForceCache and an early cancellation both return the first stored user as it is.
                if (options == DataSourceOptions.ForceCache || token.IsCancellationRequested)
                    return userLocal;

                if (userLocal != null && !DataCache.HasExpired(DataCache.Duration.User, userLocal.LastUpdate) && options != DataSourceOptions.ForceServer)
                    return userLocal;

                // With more than one stored user, all are deleted before the server call, so
                // duplicates cannot survive the refresh.
                if (cachedUser != null && cachedUser.Count() > 1)
                {
                    await _database.DeleteItemsRecursivelyAsync(cachedUser, token);
                }

                var remoteUser = await WebApi.Instance.GetUserAsync(token);

                if (remoteUser != null)
                {
                    if (userLocal != null)
                    {
                        // Removes the row that was read, so the server copy replaces it instead of
                        // sitting beside it.
                        await _database.DeleteRecursivelyAsync(userLocal, token);
                    }
                    await _database.InsertOrReplaceRecursivelyAsync(remoteUser, token);

                    return remoteUser;
                }
                else
                {
                    // With no server user, the earlier local object is returned.
                    return userLocal;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return userLocal;
        }

        /// <summary>
        /// Returns the newest cached ClientSummary or a server copy. The scale value is used only
        /// for the server request.
        /// </summary>
        public async Task<ClientSummary> GetClientAsync(string scale, CancellationToken token, DataSourceOptions options = DataSourceOptions.Default)
        {
            ClientSummary clientLocal = null;
            try
            {
                var clientLocalCollection = await _database.FetchAsync<ClientSummary>();
                // Picks the row with the newest LastUpdate when several are stored.
                clientLocal = clientLocalCollection?.OrderByDescending(c=>c.LastUpdate).FirstOrDefault();

                if (options == DataSourceOptions.ForceCache || token.IsCancellationRequested)
                    return clientLocal;

                if (clientLocal != null && !DataCache.HasExpired(DataCache.Duration.Client, clientLocal.LastUpdate) && options != DataSourceOptions.ForceServer)
                    return clientLocal;

                var clientRemote = await WebApi.Instance.GetClientSummaryAsync(scale, token);

                if (clientRemote != null)
                {
                    // Hands over the collection already read, so CacheClientAsync does not fetch
                    // the table again before clearing it.
                    await CacheClientAsync(clientRemote, clientLocalCollection, token);

                    return clientRemote;
                }

                return clientLocal;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return clientLocal;

        }

        /// <summary>
        /// Replaces all stored ClientSummary rows with client. When outdated is null, the rows to
        /// delete are read from the database first.
        /// </summary>
        public async Task CacheClientAsync(ClientSummary client, IQueryable<ClientSummary> outdated = null, CancellationToken token = default(CancellationToken))
        {
            var clientLocalCollection = outdated ?? await _database.FetchAsync<ClientSummary>();

            // An empty table skips the delete and goes straight to the insert.
            if (clientLocalCollection != null && clientLocalCollection.Any())
            {
                await _database.DeleteItemsRecursivelyAsync(clientLocalCollection, token);
            }

            await _database.InsertOrReplaceRecursivelyAsync(client, token);
        }

        /// <summary>
        /// First cuts the stored Vendors rows down to one, then serves that row from cache or
        /// returns the server copy.
        /// </summary>
        public async Task<Vendors> GetVendorsAsync(CancellationToken token = new CancellationToken(), DataSourceOptions requestType = DataSourceOptions.Default)
        {
            Vendors vendorsLocal;
            try
            {
                var lastVendors = await _database.FetchAsync<Vendors>();

                // A cancellation here returns null before any rows are changed.
                if (token.IsCancellationRequested)
                    return null;

                if (lastVendors != null && lastVendors.Any())
                {
                    // Deletes every stored vendor row and re-inserts the first fetched one, so one
                    // row remains.
                    await _database.DeleteItemsRecursivelyAsync(lastVendors, token);

                    await _database.InsertOrReplaceRecursivelyAsync(lastVendors.First(), token);
                }

                // Reads the table again after the cleanup to get the single remaining row.
                vendorsLocal = (await _database.FetchAsync<Vendors>()).FirstOrDefault();

                // ForceCache returns only a non-null row. With no row it goes on to the server.
                if (vendorsLocal != null && requestType == DataSourceOptions.ForceCache)
                    return vendorsLocal;

                if (vendorsLocal != null && requestType != DataSourceOptions.ForceServer && !DataCache.HasExpired(DataCache.Duration.Vendors, vendorsLocal.LastUpdate))
                    return vendorsLocal;

                // The server result is returned directly as the method's result.
                vendorsLocal = await WebApi.Instance.GetVendorsAsync(token);

                return vendorsLocal;
            }
            catch (Exception ex)
            {
                // Clears any half-assigned value so an exception always gives null.
                vendorsLocal = null;
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return vendorsLocal;
        }

        /// <summary>
        /// Returns the forecast for a trip end's city and date. It uses a cached entry while fresh,
        /// and only asks the server for dates from today up to nine days ahead.
        /// </summary>
        public async Task<Weather> GetWeatherAsync(BaseEnd endTrip, bool isTrainSegment, CancellationToken token)
        {
            // Without a city code there is no cache key and no request to make.
            if (endTrip == null || string.IsNullOrWhiteSpace(endTrip.CityCode))
                return null;

            Weather weather = null;

            try
            {
                IQueryable<Weather> weatherCollection;

                // An end date that cannot be parsed returns null before the cache or the server is
                // touched.
                if (!DateTimeOffset.TryParse(endTrip.Date, out var endDate))
                    return null;

                // The cache key joins the city code and the flag. For example "PAR" with a train
                // segment gives "PAR:True", so train and non-train forecasts for one city are
                // stored apart.
                var location = $"{endTrip.CityCode}:{isTrainSegment}";

                var localCollection = await _database.FetchAsync<Weather>(w => w.Location == location);
                // Matches on calendar date only, ignoring time of day and offset, and puts the
                // newest LastUpdate first.
                weatherCollection = localCollection.Where(w => w.WeatherDate.Year == endDate.Year &&
                                                               w.WeatherDate.Month == endDate.Month &&
                                                               w.WeatherDate.Day == endDate.Day)
                                                    .OrderByDescending(w => w.LastUpdate);

                weather = weatherCollection.FirstOrDefault();

                // A cached entry that has not expired ends the method with no server call.
                if (weather != null && !DataCache.HasExpired(DataCache.Duration.Weather, weather.LastUpdate))
                    return weather;

                var totalDaysForecast = DateTime.Today.AddDays(9d);
                // With today as day 0, dates before today or after day 9 return null, even when a
                // stale cached entry exists. An end date 12 days away, for example, gets nothing.
                if (endDate.Date < DateTime.Today || totalDaysForecast < endDate.Date) 
                    return null;

                // Reads all weather rows, for every location, to find the ones dated before today.
                var oldLocalWeatherCollection = await _database.FetchAsync<Weather>();
                var outDatedWeather = oldLocalWeatherCollection.Where(w => w.WeatherDate.Date < DateTime.Today);
                if (outDatedWeather.Any())
                {
                    foreach (var w in outDatedWeather)
                    {
                        // Old forecasts are deleted one by one, whatever their location.
                        await _database.DeleteRecursivelyAsync(w, token);
                    }
                }
                if (token.IsCancellationRequested)
                    return weather;


                // The server may return several days. All are stored so later dates for the same
                // location can be served from cache.
                List<Weather> weatherRemoteList = await WebApi.Instance.GetWeatherAsync(endTrip, isTrainSegment, token);

                if (weatherRemoteList != null && weatherRemoteList.Count > 0)
                {
                    foreach (var w in weatherRemoteList)
                    {
                        w.Location = location;
                    }
                    await _database.InsertOrReplaceItemsRecursivelyAsync(weatherRemoteList, token);
                    // Returns the server entry for the requested day, or the stale cached entry
                    // when the list has no match.
                    return weatherRemoteList.FirstOrDefault(w => w.WeatherDate.Year == endDate.Year && w.WeatherDate.Month == endDate.Month && w.WeatherDate.Day == endDate.Day) ?? weather;
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return weather;
        }

        /// <summary>
        /// Returns the text part of the server's result. There is no try/catch, so exceptions reach
        /// the caller.
        /// </summary>
        public async Task<string> UpdateShareAsync(UpdateShareRequest updateShareRequest, CancellationToken token)
        {
            var result = await WebApi.Instance.UpdateShareAsync(updateShareRequest, token);

            return result.Item2;
        }

     

        /// <summary>
        /// Shares a trip on the server. On success it stores the returned shared trips locally,
        /// linked to the current user's row.
        /// </summary>
        public async Task<string> ShareNewTrip(ShareTrip shareTrip, CancellationToken token)
        {
            string result;

            var (succeed, newSharedTrips, shareTripResult) = await WebApi.Instance.ShareNewTrip(shareTrip, token);
            result = shareTripResult;

            if (!succeed)
            {
                // Uses the server's message when it gives one, otherwise the localized failure
                // text.
                return string.IsNullOrWhiteSpace(result) ? LocalizedStrings.FailedToShareTrip : result;
            }
            // Uses GetUserAsync's normal rules, so this may hit the server when the cached user
            // has expired.
            var currentUser = await GetUserAsync(token);
            if (newSharedTrips != null)
                foreach (var newSharedTrip in newSharedTrips)
                {
                    // Links each shared trip to the user's SqlId before storing it.
                    newSharedTrip.UserDataId = currentUser.SqlId;
                    await _database.InsertOrReplaceRecursivelyAsync(newSharedTrip, token);
                }

            // Success always returns the localized success text, not the server's message.
            return LocalizedStrings.SuccessfullySharedTrip;
        }

        /// <summary>
        /// Caches InfoToolsResponse rows by Type, compared without regard to case, so "tool" and
        /// "Tool" find the same row.
        /// </summary>
        public async Task<InfoToolsResponse> GetTools(CancellationToken token = default, string type = "Tool", DataSourceOptions options = DataSourceOptions.Default)
        {
            try
            {
                var cachedInfoTools = await _database.FetchAsync<InfoToolsResponse>();
                var localData = cachedInfoTools?.FirstOrDefault(itr => itr != null && string.Equals(type, itr.Type, StringComparison.OrdinalIgnoreCase));

                if (token.IsCancellationRequested)
                    return null;

                // ForceCache returns the local row even when it is null. Otherwise an unexpired
                // row is returned unless ForceServer is set.
                if (options == DataSourceOptions.ForceCache || (localData != null && !DataCache.HasExpired(DataCache.Duration.Tools, localData.LastUpdate) && options != DataSourceOptions.ForceServer))
                    return localData;

                var infoTools = await WebApi.Instance.GetToolsAsync(type, token);

                if (token.IsCancellationRequested)
                    return null;

                if (infoTools != null)
                {
                    // Only the matching Type row is deleted. Rows for other types stay cached.
                    if(localData != null)
                    {
                        await _database.DeleteRecursivelyAsync(localData, token);
                    }
                    await _database.InsertOrReplaceRecursivelyAsync(infoTools, token);
                    return infoTools;
                }

                return localData;

            }
            catch (Exception ex)
            {
                // Adds the request's type and options to the exception before reporting it.
                ex.Data.Add("type", type);
                ex.Data.Add("options", options);
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            // Every failure path returns null, not the local data.
            return null;
        }

        /// <summary>
        /// Builds the default tool list from the "Default" tools and adds a book-a-trip entry at
        /// the end.
        /// </summary>
        public async Task<BaseTool[]> GetDefaultToolsAsync(CancellationToken cancellationToken = default)
        {
            var result = await GetTools(cancellationToken, "Default");

            // With no default tools, the result is empty and the book-a-trip entry is not added.
            if (result?.InfoTools == null || result.InfoTools.Length <= 0)
            {
                return Array.Empty<BaseTool>();
            }

            // Copies each server tool into a plain BaseTool.
            var tools = result.InfoTools.Select(it => new BaseTool
                                                {
                                                   Name = it.Name,
                                                   Url = it.Url,
                                                   AppId = it.AppId,
                                                   AppUrl = it.AppUrl,
                                                   Icon = it.Icon,
                                                   Javascript = it.Javascript,
                                                   BackgroundColor = it.BackgroundColor
                                                }).ToList();

            // Include the book a trip tool as default tool.
            var bookTrip = new BaseTool
            {
                Name = LocalizedStrings.BookATrip,
                Url = string.Empty,
                AppId = string.Empty,
                AppUrl = string.Empty,
                Icon = "Book_A_Trip",
                Javascript = string.Empty,
                BackgroundColor = string.Empty
            };

            // Goes last. For example, three server tools give four entries, with book-a-trip as
            // the fourth.
            tools.Add(bookTrip);

            return tools.ToArray();
        }

        /// <summary>
        /// Builds a CultureNotes record from embedded resource files, one note per entry in
        /// Cultures that has a resource, and caches it.
        /// </summary>
        public async Task<CultureNotes> GetCultureNotes(CancellationToken token)
        {
            try
            {
                var cachedCultureNotes = await _database.FetchAsync<CultureNotes>();
                // With duplicates, every stored row is deleted, which forces a rebuild below.
                if (cachedCultureNotes.Count() > 1)
                {
                    foreach (var notes in cachedCultureNotes)
                    {
                        await _database.DeleteRecursivelyAsync(notes, token);
                    }
                }

                var cacheCultureNotes = await _database.FetchAsync<CultureNotes>();
                var cultureNotes = cacheCultureNotes.FirstOrDefault();

                // The cache is used only when it holds one note per culture. For example, 5
                // cultures need exactly 5 stored notes.
                if (cultureNotes?.CultureNotesCollection?.Length == Cultures.Count)
                    return cultureNotes;

                if (cultureNotes != null)
                {
                    // A short or outdated record is removed before the rebuild.
                    await _database.DeleteRecursivelyAsync(cultureNotes, token);
                }

                var cultureNoteList = new List<CultureNote>();
                // The resources live in the assembly that defines DashFiles.
                var assembly = typeof(DashFiles).GetTypeInfo().Assembly;

                var files = assembly.GetManifestResourceNames();
                if (token.IsCancellationRequested)
                    return null;

                foreach (var culture in Cultures)
                {
                    var id = culture.Value.File;
                    // Cultures without a matching resource name are skipped, which leaves fewer
                    // notes than Cultures.Count.
                    if (files.Contains(id))
                    {
                        using (Stream stream = assembly.GetManifestResourceStream(id))
                        {
                            if (token.IsCancellationRequested)
                                return null;

                            if (stream != null)
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    if (token.IsCancellationRequested)
                                        return null;

                                    var cultureNote = new CultureNote { FilePath = id };

                                    // Stores the full resource text as the note content, keyed by
                                    // the resource name.
                                    var doc = reader.ReadToEnd();
                                    cultureNote.Content = doc;
                                    cultureNoteList.Add(cultureNote);
                                }
                            }
                        }
                    }
                }

                cultureNotes = new CultureNotes { CultureNotesCollection = cultureNoteList.ToArray() };
                // Saves the rebuilt record so the next call can use it when every culture was
                // found.
                await _database.InsertOrReplaceRecursivelyAsync(cultureNotes, token);

                return cultureNotes;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return null;
        }

        /// <summary>
        /// Gets the VelveNor phrases, loading them from the bundled phrases.json resource when they are not cached yet.
        /// </summary>
        public async Task<Phrases> GetPhrases(CancellationToken token)
        {
            try
            {
                // Reads the stored phrase collection. The embedded JSON is read only when nothing
                // is stored yet.
                var cachedPhrases = await _database.FetchAsync<PhrasesCollection>();
                var cachePhrases = cachedPhrases.FirstOrDefault();

                if (cachePhrases == null)
                {
                    var assembly = typeof(DashFiles).GetTypeInfo().Assembly;
                    // The exact manifest name of the bundled phrases file. It must match for the
                    // resource to be found.
                    var source = "Dash.Files.Json.phrases.json";

                    if (token.IsCancellationRequested)
                        return null;

                    var resourceNames = assembly.GetManifestResourceNames();
                    // A missing resource leaves cachePhrases null, so the method returns null.
                    if (resourceNames.Contains(source))
                    {
                        using (var stream = assembly.GetManifestResourceStream(source))
                        {
                            if (token.IsCancellationRequested)
                                return null;

                            if (stream != null)
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    if (token.IsCancellationRequested)
                                        return null;

                                    var doc = reader.ReadToEnd();
                                    // Cache phrases for the next time

                                    cachePhrases = JsonConvert.DeserializeObject<PhrasesCollection>(doc);

                                    // Stores the parsed collection, so later calls skip reading
                                    // the resource.
                                    await _database.InsertOrReplaceRecursivelyAsync(cachePhrases, token);

                                    if (token.IsCancellationRequested)
                                        return null;
                                }
                            }
                        }
                    }
                }

                // Returns null on cancellation or when neither the cache nor the resource gave any
                // data. Otherwise it returns only the inner Phrases.
                return token.IsCancellationRequested || cachePhrases == null ? null : cachePhrases.Phrases;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return null;
        }

        /// <summary>
        /// Downloads the given phrases one after another, stopping on cancellation. A null list
        /// does nothing.
        /// </summary>
        public async Task DownloadPhrases(IEnumerable<Phrase> phrases, CancellationToken cancellationToken)
        {
            try
            {
                if (phrases == null)
                {
                    return;
                }

                foreach (var phrase in phrases)
                {
                    // Each phrase is awaited before the next, so downloads never overlap.
                    await DownloadPhraseAsync(phrase, cancellationToken);

                    if (cancellationToken.IsCancellationRequested)
                        return;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        /// <summary>
        /// Skips phrases already marked as downloaded. Otherwise it downloads through WebApi and
        /// then stores the phrase.
        /// </summary>
        public async Task DownloadPhraseAsync(Phrase phrase, CancellationToken cancellationToken)
        {
            try
            {
                if (!phrase.HasBeenDownloaded)
                {
                    await WebApi.Instance.DownloadAndSavePhrase(phrase, cancellationToken);

                    if (cancellationToken.IsCancellationRequested)
                        return;

                    // Saves the phrase object after the download call, so any change the download
                    // made to it is written to the database.
                    await _database.UpdateAsync(phrase, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        /// <summary>
        /// Keeps one SharedUserSummariesResponse cached. The server copy counts as usable only when
        /// its UserSummary is set.
        /// </summary>
        public async Task<SharedUserSummariesResponse> GetSharedUserSummaries(CancellationToken token, DataSourceOptions requestType = DataSourceOptions.Default)
        {
            var sharedUserSummariesLocal = new SharedUserSummariesResponse();
            try
            {
                sharedUserSummariesLocal = (await _database.FetchAsync<SharedUserSummariesResponse>()).FirstOrDefault();

                // ForceCache returns only a non-null row. With no row it falls through to the
                // server.
                if (sharedUserSummariesLocal != null && requestType == DataSourceOptions.ForceCache)
                    return sharedUserSummariesLocal;

                if (sharedUserSummariesLocal != null && !DataCache.HasExpired(DataCache.Duration.SharedUserSummaries, sharedUserSummariesLocal.LastUpdate) && requestType != DataSourceOptions.ForceServer)
                    return sharedUserSummariesLocal;

                var sharedUserSummariesRemote = await WebApi.Instance.GetSharedUserSummaries(token);

                // Both copies exist, so the old row is deleted before the new one is inserted.
                if (sharedUserSummariesLocal != null && sharedUserSummariesRemote.UserSummary != null)
                {
                    await _database.DeleteRecursivelyAsync(sharedUserSummariesLocal, token);
                    await _database.InsertOrReplaceRecursivelyAsync(sharedUserSummariesRemote, token);

                    return sharedUserSummariesRemote;
                }

                if (sharedUserSummariesRemote.UserSummary != null)
                {
                    await _database.InsertOrReplaceRecursivelyAsync(sharedUserSummariesRemote, token);
                    return sharedUserSummariesRemote;
                }

                // When the server copy has no UserSummary, the cached row is returned.
                return sharedUserSummariesLocal;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return sharedUserSummariesLocal;

        }

        /// <summary>
        /// Same flow as GetSharedUserSummaries, for arranged user summaries.
        /// </summary>
        public async Task<ArrangedUserSummariesResponse> GetArrangedUserSummaries(CancellationToken token, DataSourceOptions requestType = DataSourceOptions.Default)
        {
            var arrangedUserSummariesLocal = new ArrangedUserSummariesResponse();
            try
            {
                arrangedUserSummariesLocal = (await _database.FetchAsync<ArrangedUserSummariesResponse>()).FirstOrDefault();

                if (arrangedUserSummariesLocal != null && requestType == DataSourceOptions.ForceCache)
                    return arrangedUserSummariesLocal;

                if (arrangedUserSummariesLocal != null && !DataCache.HasExpired(DataCache.Duration.ArrangedUserSummaries, arrangedUserSummariesLocal.LastUpdate) && requestType != DataSourceOptions.ForceServer)
                    return arrangedUserSummariesLocal;

                var usersSummariesRemote = await WebApi.Instance.GetArrangedUserSummaries(token);

                // Replaces the cached row only when the server gave a UserSummary.
                if (arrangedUserSummariesLocal != null && usersSummariesRemote.UserSummary != null)
                {
                    await _database.DeleteRecursivelyAsync(arrangedUserSummariesLocal, token);
                    await _database.InsertOrReplaceRecursivelyAsync(usersSummariesRemote, token);

                    return usersSummariesRemote;
                }

                if (usersSummariesRemote.UserSummary != null)
                {
                    await _database.InsertOrReplaceRecursivelyAsync(usersSummariesRemote, token);
                    return usersSummariesRemote;
                }

                return arrangedUserSummariesLocal;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return arrangedUserSummariesLocal;

        }

        /// <summary>
        /// Deletes the alerts on the server first and removes them locally only on success.
        /// </summary>
        public async Task<DataResponse> DeleteAlertsAsync(CancellationToken token, params Alert[] alerts)
        {
            // The default failure response, kept when an exception is thrown.
            var response = new DataResponse(false, "");
            try
            {
                response = await WebApi.Instance.DeleteAlertsAsync(token, alerts);

                if (response.Successful)
                {
                    // All given alerts are removed together.
                    await _database.DeleteItemsRecursivelyAsync(alerts, token);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return response;
        }

        /// <summary>
        /// Marks alerts read on the server, then sets Read and saves each alert locally. Exceptions
        /// are caught without reporting and give false.
        /// </summary>
        public async Task<bool> SetAlertsAsRead(Alert[] alerts, CancellationToken token)
        {
            try
            {
                var ok = await WebApi.Instance.SetAlertsAsRead(alerts, token);
                if (ok)
                {
                    foreach (var alert in alerts)
                    {
                        // Changes the caller's alert objects in place as well as the stored rows.
                        alert.Read = true;
                        await _database.UpdateAsync(alert, token);
                    }
                }

                return ok;
            }
            catch (Exception)
            {
            }
            return false;

        }

        public async Task<DataResponse> DeleteAlertAsync(Alert alert, CancellationToken token)
        {
            // Wraps one alert in the params array of DeleteAlertsAsync.
            return await DeleteAlertsAsync(token, alert);

        }

        /// <summary>
        /// Answers a share request carried by an alert, then removes that alert locally once the
        /// server accepts the answer.
        /// </summary>
        public async Task<DataResponse> RespondToShareRequestAsync(Alert alert, bool accepted, CancellationToken token)
        {
            try
            {
                // A null alert or empty Data returns a failure without calling the server.
                if (string.IsNullOrEmpty(alert?.Data))
                {
                    return new DataResponse(false, string.Empty);
                }

                // Data will be the SharedId.  Respond to request
                var response = await WebApi.Instance.RespondToShareRequestAsync(alert.Data, accepted, token);

                if (response.Successful)
                {
                    // Deletes the alert only after success, so a failed answer leaves it in place.
                    await _database.DeleteRecursivelyAsync(alert, token);
                }

                return response;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return new DataResponse(false, string.Empty);
        }

        /// <summary>
        /// Answers a share request by id only. No local rows are changed.
        /// </summary>
        public async Task<DataResponse> RespondToShareRequestAsync(string sharedId, bool accepted, CancellationToken token)
        {
            try
            {
                if (string.IsNullOrEmpty(sharedId))
                {
                    return new DataResponse(false, string.Empty);
                }

                var response = await WebApi.Instance.RespondToShareRequestAsync(sharedId, accepted, token);

                return response;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return new DataResponse(false, string.Empty);
        }

        /// <summary>
        /// Keeps one NotificationTypesResponse cached. There is no ForceCache or ForceServer
        /// option, so expiry alone decides.
        /// </summary>
        public async Task<NotificationTypesResponse> GetNotificationsTypes(CancellationToken token)
        {
            var notificationTypesLocal = new NotificationTypesResponse();
            try
            {
                notificationTypesLocal = (await _database.FetchAsync<NotificationTypesResponse>()).FirstOrDefault();

              
                // A fresh cached row ends the method with no server call.
                if (notificationTypesLocal != null && !DataCache.HasExpired(DataCache.Duration.NotificationTypes, notificationTypesLocal.LastUpdate))
                    return notificationTypesLocal;

                var notificationsTypesRemote = await WebApi.Instance.GetNotificationsTypes(token);

                if (notificationTypesLocal != null && notificationsTypesRemote != null)
                {
                    await _database.DeleteRecursivelyAsync(notificationTypesLocal, token);
                    await _database.InsertOrReplaceRecursivelyAsync(notificationsTypesRemote, token);

                    return notificationsTypesRemote;
                }

                if (notificationsTypesRemote != null)
                {
                    await _database.InsertOrReplaceRecursivelyAsync(notificationsTypesRemote, token);
                    return notificationsTypesRemote;
                }

                return notificationTypesLocal;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return notificationTypesLocal;

        }

        /// <summary>
        /// Same flow as GetNotificationsTypes, for push notification settings.
        /// </summary>
        public async Task<PushNotificationSettingsResponse> GetPushNotificationSettings(CancellationToken token)
        {
            var notificationSettingsLocal = new PushNotificationSettingsResponse();
            try
            {
                notificationSettingsLocal = (await _database.FetchAsync<PushNotificationSettingsResponse>()).FirstOrDefault();

                // Expiry alone decides whether the cached settings are used.
                if (notificationSettingsLocal != null && !DataCache.HasExpired(DataCache.Duration.NotificationSettings, notificationSettingsLocal.LastUpdate))
                    return notificationSettingsLocal;

                var notificationsSettingsRemote = await WebApi.Instance.GetPushNotificationsSettings(token);

                if (notificationSettingsLocal != null && notificationsSettingsRemote != null)
                {
                    await _database.DeleteRecursivelyAsync(notificationSettingsLocal, token);
                    await _database.InsertOrReplaceRecursivelyAsync(notificationsSettingsRemote, token);

                    return notificationsSettingsRemote;
                }

                if (notificationsSettingsRemote != null)
                {
                    await _database.InsertOrReplaceRecursivelyAsync(notificationsSettingsRemote, token);
                    return notificationsSettingsRemote;
                }

                return notificationSettingsLocal;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            return notificationSettingsLocal;

        }

        /// <summary>
        /// Saves a push setting on the server and then updates the local row only when the server
        /// accepts it.
        /// </summary>
        public async Task<bool> EditPushNotificationSettings(PushNotificationSetting notificationsSetting, CancellationToken token)
        {
            try
            {
                var isRemoteNotificationSet = await WebApi.Instance.SavePushNotificationSettingsAsync(notificationsSetting, token);

                if (isRemoteNotificationSet)
                    await _database.UpdateAsync(notificationsSetting, token);

                return isRemoteNotificationSet;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return false;
        }

        /// <summary>
        /// Static, with no caching. Returns null on exception.
        /// </summary>
        public static async Task<EmailNotificationSettingsResponse> GetEmailNotificationSettings(CancellationToken token)
        {
            EmailNotificationSettingsResponse response = null;
            try
            {
                response = await WebApi.Instance.GetEmailNotificationsSettings(token);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return response;
        }


        /// <summary>
        /// Static, with no caching. Returns null on exception.
        /// </summary>
        public static async Task<CalendarSubscriptionSettingsResponse> GetCalendarSubscriptionSettings(CancellationToken token)
        {
            CalendarSubscriptionSettingsResponse response = null;

            try
            {
                response = await WebApi.Instance.GetCalendarSubscriptionSettings(token);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return response;
        }

        /// <summary>
        /// Same as EditPushNotificationSettings, for email settings.
        /// </summary>
        public async Task<bool> EditEmailNotificationSettings(EmailNotificationSetting notificationsSetting, CancellationToken token)
        {
            try
            {
                var isRemoteNotificationSet = await WebApi.Instance.SaveEmailNotificationSettingsAsync(notificationsSetting, token);

                if (isRemoteNotificationSet)
                    await _database.UpdateAsync(notificationsSetting, token);

                return isRemoteNotificationSet;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return false;
        }


        #region IDisposable Support

        /// <summary>
        /// Set by the first Dispose call so the database is disposed only once.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// The disposing flag is always true here, since only the public Dispose calls this method.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(!_disposedValue)
            {
                if(disposing)
                {
                    // The null-conditional call covers a database that was never assigned.
                    _database?.Dispose();
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose does not clear _instance, so Instance goes on returning this object after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            // Perform disposal.
            Dispose(true);
        }

        #endregion


    }
}
