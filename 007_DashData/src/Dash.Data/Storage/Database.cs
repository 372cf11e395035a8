/*
 * Stores and loads the DTO types listed in _mappings in a local SQLite file through sqlite-net and
 * SQLiteNetExtensions. OpenAsync opens the connection, creates the tables and then completes
 * _openConnectionTaskCompletionSource; every data method awaits that task first, so calls made
 * before opening wait until it finishes. Writes take _semaphore, check the token, and run inside a
 * transaction. A Busy result restarts the same call, and other failures are reported through
 * ExceptionHandler rather than thrown. The one exception is FetchAsync, which rethrows
 * SQLiteException. ResetAsync replaces the gate, drops every table, closes the connection and
 * opens it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Extensions;
using SQLiteNetExtensionsAsync.Extensions;
using Dash.Util;
using Dash.Data.Models.Dto;

namespace Dash.Data
{
    [SuppressMessage(
        "Maintainability", 
        "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Temporarily disabled")]
    public sealed class Database
        : IDatabase, IDisposable
    {
        // Project specific information
        private const string DATA_FOLDER = "Data";
        private const string DATABASE_NAME = "dash.sqlite";
        private const string OLD_DATA_FOLDER = "Databases";
        /// <summary>
        /// Removed from the MyDocuments path by RemoveOldDatabase to find the folder that holds the
        /// legacy Databases directory.
        /// </summary>
        private const string PERSONAL_DATA_FOLDER = "/files";

        public static IDatabase Empty { get; } = new NullDatabase();

        /// <summary>
        /// Defines every table created on open and dropped on reset; DropTablesAsync drops the
        /// tables in this order.
        /// </summary>
        private static readonly TableMapping[] _mappings =
        {
            new TableMapping(typeof(TripCollection)),
            new TableMapping(typeof(Trip)),
            new TableMapping(typeof(CurrentTrip)),
            new TableMapping(typeof(TripSegment)),
            new TableMapping(typeof(TripTool)),
            new TableMapping(typeof(TripStart)),
            new TableMapping(typeof(TripEnd)),
            new TableMapping(typeof(SegmentStart)),
            new TableMapping(typeof(SegmentEnd)),
            new TableMapping(typeof(SegmentTool)),
            new TableMapping(typeof(HotelAmenity)),
            new TableMapping(typeof(CurrentTripEnd)),
            new TableMapping(typeof(CurrentTripStart)),
            new TableMapping(typeof(CurrentTripSegment)),
            new TableMapping(typeof(CurrentTripTool)),
            new TableMapping(typeof(CurrentFooter)),
            new TableMapping(typeof(CurrentSegmentTool)),
            new TableMapping(typeof(CurrentCheckin)),
            new TableMapping(typeof(CurrentSegmentEnd)),
            new TableMapping(typeof(CurrentSegmentStart)),
            new TableMapping(typeof(Checkin)),
            new TableMapping(typeof(Footer)),
            new TableMapping(typeof(Vendors)),
            new TableMapping(typeof(AirVendor)),
            new TableMapping(typeof(CarVendor)),
            new TableMapping(typeof(HotelVendor)),
            new TableMapping(typeof(Memberships)),
            new TableMapping(typeof(AirlineMembership)),
            new TableMapping(typeof(CarMembership)),
            new TableMapping(typeof(HotelMembership)),
            new TableMapping(typeof(Weather)),
            new TableMapping(typeof(User)),
            new TableMapping(typeof(OnlineBookingTool)),
            new TableMapping(typeof(SharedTrip)),
            new TableMapping(typeof(Alert)),
            new TableMapping(typeof(PhoneNumber)),
            new TableMapping(typeof(InfoToolsResponse)),
            new TableMapping(typeof(InfoTools)),
            new TableMapping(typeof(InfoChildTools)),
            new TableMapping(typeof(InfoSubChildTools)),
            new TableMapping(typeof(PhrasesCollection)),
            new TableMapping(typeof(Phrases)),
            new TableMapping(typeof(Phrase)),
            new TableMapping(typeof(FlightResponse)),
            new TableMapping(typeof(FlightCollection)),
            new TableMapping(typeof(Flight)),
            new TableMapping(typeof(MarketingVendor)),
            new TableMapping(typeof(OperatingVendor)),
            new TableMapping(typeof(StartAirport)),
            new TableMapping(typeof(EndAirport)),
            new TableMapping(typeof(Availability)),
            new TableMapping(typeof(CultureNotes)),
            new TableMapping(typeof(CultureNote)),
            new TableMapping(typeof(SharedUserSummariesResponse)),
            new TableMapping(typeof(ArrangedUserSummariesResponse)),
            new TableMapping(typeof(SharedUserSummary)),
            new TableMapping(typeof(ArrangedUserSummary)),
            new TableMapping(typeof(UserSummary)),
            new TableMapping(typeof(PhoneNumberSummary)),
            new TableMapping(typeof(AlertSummary)),
            new TableMapping(typeof(ContentModel)),
            new TableMapping(typeof(ClientSummary)),
            new TableMapping(typeof(NotificationTypesResponse)),
            new TableMapping(typeof(NotificationTypes)),
            new TableMapping(typeof(PushNotificationSettingsResponse)),
            new TableMapping(typeof(PushNotificationSetting)),
            new TableMapping(typeof(LocationResponse)),
            new TableMapping(typeof(Location)),
            new TableMapping(typeof(ChildLocation)),
            new TableMapping(typeof(NewsResponse)),
            new TableMapping(typeof(NewsCategory)),
            new TableMapping(typeof(NewsItem)),
            new TableMapping(typeof(AttachmentModel)),
			new TableMapping(typeof(InvoiceSearchResult))
		};

        /// <summary>
        /// Serializes writes, table creation and table drops, so only one of them runs against the
        /// connection at a time.
        /// </summary>
        private readonly AsyncSemaphore _semaphore;

        private SQLiteAsyncConnection _asyncConnection;
        /// <summary>
        /// Acts as the open gate: true once tables exist, faulted if opening failed; ResetAsync
        /// swaps in a new, uncompleted instance.
        /// </summary>
        private TaskCompletionSource<bool> _openConnectionTaskCompletionSource;
        private bool _disposedValue;

        public Database()
        {
            _openConnectionTaskCompletionSource = new TaskCompletionSource<bool>();
            _semaphore = new AsyncSemaphore();
            // Runs on every construction and deletes the database file left at the legacy
            // location, if one exists.
            RemoveOldDatabase();
        }

        public async Task DeleteItemsRecursivelyAsync<T>(IEnumerable<T> items, CancellationToken token)
            where T : BaseDto
        {
            try
            {
                // Waits until OpenAsync finishes; if opening failed, this rethrows that error into
                // the catch blocks below.
                await _openConnectionTaskCompletionSource.Task;

                using (await _semaphore.LockAsync(token))
                {
                    // A cancellation that arrives while waiting for the lock makes the method
                    // return without writing anything.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    
                    // The transaction commits all deletions or none; the true argument makes
                    // SQLiteNetExtensions cascade through related children.
                    await _asyncConnection.RunInTransactionAsync(conn =>
                    {
                        conn?.DeleteAll(items, true);
                    });
                }
            }
            catch (SQLiteException ex)
            {
                // https://www.sqlite.org/rescode.html
                // Retry when Busy
                // Do not retry when Constraint
                if (ex.Result == SQLite3.Result.Busy)
                {
                    // The lock was already released by the using block, so the retry waits for the
                    // gate again and takes the lock afresh. It repeats for as long as Busy comes
                    // back.
                    await DeleteItemsRecursivelyAsync(items, token);
                }
                else
                {
                    // The type recorded here is the collection's runtime type, for example List`1,
                    // not the element type.
                    HandleException(ex, items);
                }
            }
            catch (Exception ex)
            {
                // Reports the element type instead: for a List<Trip> this is the first generic
                // argument, Trip's full name.
                var itemTypeName = items.GetType().GetGenericArguments()[0].FullName;
                HandleException(ex, itemTypeName);
            }
        }

        public async Task DeleteRecursivelyAsync<T>(T item, CancellationToken token)
            where T : BaseDto
        {
            try
            {
                await _openConnectionTaskCompletionSource.Task;

                using (await _semaphore.LockAsync(token))
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    
                    await _asyncConnection.RunInTransactionAsync(conn =>
                    {
                        conn?.Delete(item, true);
                    });
                }
            }
            catch (SQLiteException ex)
            {
                // https://www.sqlite.org/rescode.html
                // Retry when Busy
                // Do not retry when Constraint
                if (ex.Result == SQLite3.Result.Busy)
                {
                    await DeleteRecursivelyAsync(item, token);
                }
                else
                {
                    HandleException(ex, item);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, item);
            }
        }

        public async Task<IQueryable<T>> FetchAsync<T>(Expression<Func<T, bool>> predicate = default) 
            where T : BaseDto, new()
        {
            try
            {
                await _openConnectionTaskCompletionSource.Task;
                // A null predicate loads every row; true asks SQLiteNetExtensions to load related
                // children recursively. This read does not take _semaphore.
                List<T> objects = await _asyncConnection.GetAllWithChildrenAsync(predicate, true);
                // The rows are already in memory, so queries on the result run through LINQ to
                // Objects, not SQL.
                return objects.AsQueryable();
            }
            catch (SQLiteException ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task InsertOrReplaceItemsRecursivelyAsync<T>(IEnumerable<T> items, CancellationToken token)
            where T : BaseDto
        {
            try
            {
                await _openConnectionTaskCompletionSource.Task;
                
                using (await _semaphore.LockAsync(token))
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    await _asyncConnection.RunInTransactionAsync(conn =>
                    {
                        // Inserts or replaces every item and its related children in one
                        // transaction.
                        conn?.InsertOrReplaceAllWithChildren(items, true);
                    });
                }
            }
            catch (SQLiteException ex)
            {
                // https://www.sqlite.org/rescode.html
                // Retry when Busy
                // Do not retry when Constraint
                if (ex.Result == SQLite3.Result.Busy)
                {
                    await InsertOrReplaceItemsRecursivelyAsync(items, token);
                }
                else
                {
                    HandleException(ex, items);
                }
            }
            catch (Exception ex)
            {
                var itemTypeName = items.GetType().GetGenericArguments()[0].FullName;
                HandleException(ex, itemTypeName);
            }
        }

        public async Task InsertOrReplaceRecursivelyAsync<T>(T item, CancellationToken token)
            where T : BaseDto
        {
            try
            {
                await _openConnectionTaskCompletionSource.Task;

                using (await _semaphore.LockAsync(token))
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    
                    await _asyncConnection.RunInTransactionAsync(conn =>
                    {
                        conn?.InsertOrReplaceWithChildren(item, true);
                    });
                }
            }
            catch (SQLiteException ex)
            {
                // https://www.sqlite.org/rescode.html
                // Retry when Busy
                // Do not retry when Constraint
                if (ex.Result == SQLite3.Result.Busy)
                {
                    await InsertOrReplaceRecursivelyAsync(item, token);
                }
                else
                {
                    HandleException(ex, item);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, item);
            }
        }

        public async Task OpenAsync(CancellationToken token)
        {
            try
            {
                // The connection is created before the lock, so callers that later hit this
                // method's catch still see _asyncConnection set.
                _asyncConnection = CreateConnection();
                
                using (await _semaphore.LockAsync(token))
                {
                    if (!token.IsCancellationRequested)
                    {
                        await CreateTablesAsync();
                    }
                }

                // Releases every call waiting on the gate.
                _openConnectionTaskCompletionSource.SetResult(true);
            }
            catch (Exception ex)
            {
                // Faults the gate, so current and later waiters rethrow this exception until
                // ResetAsync installs a new source.
                _openConnectionTaskCompletionSource.SetException(ex);
                _openConnectionTaskCompletionSource.TrySetResult(false);
                HandleException(ex);
            }
        }

        public async Task ResetAsync(CancellationToken token)
        {
            // Replaced first so that calls made during the reset wait for the reopen instead of
            // using the connection being torn down.
            _openConnectionTaskCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                if (_asyncConnection != null)
                {
                    // Drops the tables before closing, since DropTablesAsync needs the open
                    // connection.
                    await DropTablesAsync(token);
                    await DisposeConnection();
                }
            }
            catch (Exception ex)
            {
                var categories = new List<string> { nameof(Database) };
                // Sent directly to ExceptionHandler, without the cancellation filter in
                // HandleException.
                ExceptionHandler.Instance.SendInBackground(ex, categories);
            }
            finally
            {
                // Reopens even when dropping or closing failed, so the new gate is completed or
                // faulted in every case.
                await OpenAsync(token);
            }
        }

        public async Task UpdateAsync<T>(T item, CancellationToken token)
            where T : BaseDto
        {
            try
            {
                await _openConnectionTaskCompletionSource.Task;

                using (await _semaphore.LockAsync(token))
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    
                    await _asyncConnection.RunInTransactionAsync(conn =>
                    {
                        // Updates only the item's own row; related children are not touched.
                        conn?.Update(item);
                    });
                }
            }
            catch (SQLiteException ex)
            {
                // https://www.sqlite.org/rescode.html
                // Retry when Busy
                // Do not retry when Constraint
                if (ex.Result == SQLite3.Result.Busy)
                {
                    await UpdateAsync(item, token);
                }
                else
                {
                    HandleException(ex, item);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, item);
            }
        }

        private static SQLiteAsyncConnection CreateConnection()
        {
            // The file lives at ApplicationData/Data/dash.sqlite; CreateDirectory does nothing if
            // the folder already exists.
            var databasePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DATA_FOLDER);
            var connectionString = Path.Combine(databasePath, DATABASE_NAME);
            Directory.CreateDirectory(databasePath);
            // FullMutex serializes access on the native connection; the final true stores DateTime
            // values as ticks.
            var connection = new SQLiteAsyncConnection(connectionString,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
            return connection;
        }

        private async Task CreateTablesAsync()
        {
            if (_asyncConnection == null)
            {
                return;
            }

            Type[] expectedTypes;
            CreateTablesResult createResult;
            try
            {
                expectedTypes = _mappings.Select(mapping => mapping.MappedType).ToArray();
                createResult = await _asyncConnection.CreateTablesAsync(CreateFlags.None, expectedTypes);
                // A type missing from the connection's TableMappings after creation is counted as
                // failed, and is reported for each result entry whose key is that type.
                Type[] unmappedTypes = GetUnmappedTypes(_asyncConnection, _mappings);
                createResult.Results.ToList().ForEach(result =>
                {
                    if (unmappedTypes.Contains(result.Key))
                    {
                        HandleException(new Exception($"Unable to create table for type '{result.Key.Name}'."),
                            result.Key.FullName);
                    }
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // Rethrown so OpenAsync faults the gate instead of completing it.
                throw;
            }
        }

        private static Type[] GetUnmappedTypes(SQLiteAsyncConnection connection, IEnumerable<TableMapping> mappings)
        {
            // Compares each mapping with every registered mapping by MappedType, keeping those
            // with no match; with 74 mappings that is up to 74×74 comparisons.
            Type[] unmapped = mappings.Where(type => connection.TableMappings.All(mapping => mapping.MappedType != type.MappedType))
                .Select(mapping => mapping.MappedType)
                .ToArray();
            return unmapped;
        }

        private async Task DropTablesAsync(CancellationToken token)
        {
            if (_asyncConnection == null)
            {
                return;
            }

            try
            {
                // Holds the lock across all drops, so no write can run between two tables being
                // removed.
                using (await _semaphore.LockAsync(token))
                {
                    if (!token.IsCancellationRequested)
                    {
                        // Stops at the first non-Busy failure, leaving the remaining tables in
                        // place; the error goes to ResetAsync.
                        foreach (TableMapping mapping in _mappings)
                        {
                            await DropTableAsync(mapping);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        private async Task DropTableAsync(TableMapping tableToDrop)
        {
            try
            {
                await _asyncConnection.DropTableAsync(tableToDrop);
            }
            catch (SQLiteException ex)
            {
                // https://www.sqlite.org/rescode.html
                // Retry when Busy
                // Do not retry when Constraint
                bool retryNeeded = ex.Result == SQLite3.Result.Busy; 
                if (retryNeeded)
                {
                    // Retries the same table for as long as Busy comes back; any other error is
                    // rethrown to DropTablesAsync.
                    await DropTableAsync(tableToDrop);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        ///     Typically, an object that derives from <see cref="BaseDto"/>, but not
        ///     strictly guaranteed because type parameters aren't restricted in the
        ///     calling methods.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="obj"></param>
        private static void HandleException(Exception ex, object obj,
            [CallerMemberName] string callerMemberName = "")
        {
            string typeName = obj.GetType().FullName;
            // The caller's name is passed on explicitly, otherwise the second overload would
            // record "HandleException" as the caller.
            HandleException(ex, typeName, callerMemberName);
        }

        private static void HandleException(Exception ex, string typeName = "",
            [CallerMemberName] string callerMemberName = "")
        {
            // Cancellation is not reported, so a cancelled LockAsync or open ends silently.
            if (ex is OperationCanceledException)
            {
                return;
            }

            var categories = new List<string> { nameof(Database) };
            if (!string.IsNullOrEmpty(typeName))
            {
                // Attaches the type name to the exception's Data; an empty name adds nothing.
                ex.Data.Add("type name", typeName);
            }

            ExceptionHandler.Instance.SendInBackground(ex, categories, callerMemberName);
        }

        private static void RemoveOldDatabase()
        {
            // Removes every "/files" from the MyDocuments path, then appends Databases; for
            // example, ".../app/files" becomes ".../app/Databases", where dash.sqlite is looked
            // for.
            var oldDatabasesPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).
                    Replace(PERSONAL_DATA_FOLDER, string.Empty),
                OLD_DATA_FOLDER);

            if (!Directory.Exists(oldDatabasesPath))
            {
                return;
            }

            string oldDatabasePath = Path.Combine(oldDatabasesPath, DATABASE_NAME);
            if (!File.Exists(oldDatabasePath))
            {
                return;
            }
            File.Delete(oldDatabasePath);
        }

        private async Task DisposeConnection()
        {
            if (_asyncConnection == null)
            {
                return;
            }

            await _asyncConnection.CloseAsync();
            // Cleared so that the null checks in CreateTablesAsync, DropTablesAsync and Dispose
            // treat the database as closed.
            _asyncConnection = null;
        }

        private async Task Dispose(bool disposing)
        {
            if (_disposedValue)
            {
                return;
            }

            // Closes the connection only once; later calls return early because _disposedValue is
            // set.
            if (disposing && _asyncConnection != null)
            {
                await DisposeConnection();
            }

            _disposedValue = true;
        }

        public async void Dispose()
        {
            try
            {
                // Being async void, this returns to the caller at the first await, so closing may
                // still be running when Dispose returns; failures are reported, not thrown.
                await Dispose(true);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
