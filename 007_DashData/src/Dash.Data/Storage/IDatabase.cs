/*
 * An async store for BaseDto records. It can open or reset the store, query with an optional
 * filter, and insert, replace, update or delete single items or batches. The new() constraint lets
 * FetchAsync create instances, and the predicate defaults to null. Every write takes a
 * cancellation token, while FetchAsync takes none. Disposing the store releases it.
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
    public interface IDatabase : IDisposable
    {
        Task OpenAsync(CancellationToken token);

        Task ResetAsync(CancellationToken token);

        Task<IQueryable<T>> FetchAsync<T>(Expression<Func<T, bool>> predicate = default)
            where T : BaseDto, new();

        Task InsertOrReplaceRecursivelyAsync<T>(T item, CancellationToken token)
            where T : BaseDto;

        Task InsertOrReplaceItemsRecursivelyAsync<T>(IEnumerable<T> items, CancellationToken token)
            where T : BaseDto;

        Task DeleteRecursivelyAsync<T>(T item, CancellationToken token)
            where T : BaseDto;

        Task DeleteItemsRecursivelyAsync<T>(IEnumerable<T> items, CancellationToken token)
            where T : BaseDto;

        Task UpdateAsync<T>(T item, CancellationToken token)
            where T : BaseDto;
    }
}
