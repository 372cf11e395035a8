/*
 * Checks the bulk operations of ObservableRangeCollection: Reset replaces every item under a
 * single Reset event, and AddRange appends under a single Add event. It also checks that an
 * ObservableGrouping exposes its key and its items.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Dash.Forms;
using Dash.Forms.Helpers;
using Xunit;

namespace Dash.Tests.Forms
{
    public class ObservableRangeCollectionTests
    {
        /// <summary>
        /// Exposes AddRange with an explicit notification mode so the test can pass it the action
        /// to raise.
        /// </summary>
        private sealed class RangeCollection : ObservableRangeCollection<int>
        {
            public RangeCollection(IEnumerable<int> items) : base(items)
            {
            }

            public void Add(IEnumerable<int> items, NotifyCollectionChangedAction mode) => AddRange(items, mode);
        }

        [Fact]
        public void ResetReplacesTheItemsWithOneResetNotice()
        {
            var collection = new ObservableRangeCollection<int>(new[] { 1, 2 });
            var changes = new List<NotifyCollectionChangedEventArgs>();
            var properties = new List<string>();
            collection.CollectionChanged += (_, e) => changes.Add(e);
            ((System.ComponentModel.INotifyPropertyChanged)collection).PropertyChanged += (_, e) => properties.Add(e.PropertyName);

            collection.Reset(new[] { 3, 4, 5 });

            Assert.Equal(new[] { 3, 4, 5 }, collection);
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(changes).Action);
            // Reset raises property changes for Count and then for the indexer, so bindings
            // refresh both.
            Assert.Equal(new[] { "Count", "Item[]" }, properties);

            // A null sequence clears the collection instead of throwing.
            collection.Reset(null);
            Assert.Empty(collection);
        }

        [Fact]
        public void AddRangeAppendsInOneAddNoticeAndGroupingsHoldTheirItems()
        {
            var collection = new RangeCollection(new[] { 1 });
            var changes = new List<NotifyCollectionChangedEventArgs>();
            collection.CollectionChanged += (_, e) => changes.Add(e);

            collection.Add(new[] { 2, 3 }, NotifyCollectionChangedAction.Add);
            // An empty range raises no event, which is why only one change is recorded.
            collection.Add(new int[0], NotifyCollectionChangedAction.Add);

            Assert.Equal(new[] { 1, 2, 3 }, collection);
            var added = Assert.Single(changes);
            Assert.Equal(NotifyCollectionChangedAction.Add, added.Action);
            // The new items start at index 1, right after the single item the collection was built
            // with.
            Assert.Equal(1, added.NewStartingIndex);
            Assert.Equal(new[] { 2, 3 }, added.NewItems.Cast<int>());
            // Remove is not a valid mode for adding, so AddRange throws ArgumentException.
            Assert.Throws<System.ArgumentException>(() => collection.Add(new[] { 4 }, NotifyCollectionChangedAction.Remove));

            IGrouping<string, int> grouping = new ObservableGrouping<string, int>("May 1", new[] { 7, 8 });
            Assert.Equal("May 1", grouping.Key);
            Assert.Equal(new[] { 7, 8 }, grouping);
        }
    }
}
