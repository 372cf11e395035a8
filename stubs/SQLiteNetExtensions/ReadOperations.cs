// Stand-in for SQLiteNetExtensions.Async (package not served here): reading entities with their children.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        // Every row of T that passes the filter, with its children read by their foreign key (and theirs, when recursive).
        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn,
            Expression<Func<T, bool>> filter = null, bool recursive = false, CancellationToken cancellationToken = default)
            where T : new()
        {
            return Task.Run(() =>
            {
                SQLiteConnectionWithLock connection = conn.GetConnection();
                using (connection.Lock())
                {
                    return Relations.GetAllWithChildren(connection, filter, recursive);
                }
            }, cancellationToken);
        }
    }
}
