/*
 * Wraps a key and its elements as a grouping that is also an observable collection, loading the
 * initial items in one batch.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Dash.Forms.Helpers
{
    public class ObservableGrouping<TKey, TElement> : ObservableRangeCollection<TElement>, System.Linq.IGrouping<TKey, TElement>
    {
        public TKey Key { get; }

        public ObservableGrouping(TKey key, IEnumerable<TElement> items)
        {
            Key = key;

            AddRange(items, NotifyCollectionChangedAction.Add);
        }
    }
}
