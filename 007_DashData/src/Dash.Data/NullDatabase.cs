/*
 * Implements IDatabase with nothing behind it. Every write, delete, update, open and reset returns
 * an already completed task without effect, and every fetch yields an empty query. Callers can
 * await these methods like those of any other IDatabase without checking for a missing database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data.Models.Dto;

namespace Dash.Data
{
    internal sealed class NullDatabase : IDatabase, IDisposable
    {
        /// <summary>
        /// The items and token are never enumerated or observed, so a cancelled token cannot fault
        /// the returned task.
        /// </summary>
        public Task DeleteItemsRecursivelyAsync<T>(IEnumerable<T> items, CancellationToken token)
            where T : BaseDto
        {
            return Task.CompletedTask;
        }

        public Task DeleteRecursivelyAsync<T>(T item, CancellationToken token)
            where T : BaseDto
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The predicate is ignored. The result is an empty IQueryable, so any LINQ operators a
        /// caller chains on it run normally and return nothing.
        /// </summary>
        public Task<IQueryable<T>> FetchAsync<T>(Expression<Func<T, bool>> predicate = null)
            where T : BaseDto, new()
        {
            return Task.FromResult(Enumerable.Empty<T>().AsQueryable());
        }

        public Task InsertOrReplaceItemsRecursivelyAsync<T>(IEnumerable<T> items, CancellationToken token)
            where T : BaseDto
        {
            return Task.CompletedTask;
        }

        public Task InsertOrReplaceRecursivelyAsync<T>(T item, CancellationToken token)
            where T : BaseDto
        {
            return Task.CompletedTask;
        }

        public Task OpenAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }

        public Task ResetAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }

        public Task UpdateAsync<T>(T item, CancellationToken token)
            where T : BaseDto
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// It holds no resources, so disposing does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
