using System;

using System.Linq;

using System.Collections;

using System.Collections.Generic;

using System.Collections.ObjectModel;

using System.Collections.Specialized;

using System.ComponentModel;

using Xamarin.Forms;

namespace Dash.Forms
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        #region Constants

        /// <summary>
        /// Count constant
        /// </summary>
        private const string COUNT_NAME = "Count";

        /// <summary>
        /// IndexerName constant
        /// </summary>
        private const string INDEXER_NAME = "Item[]";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableRangeCollection{T}"/> class.
        /// </summary>
        public ObservableRangeCollection()
            : base()
        {
            // Registers the callback so Xamarin.Forms bindings reach this collection through
            // ObservableCollectionCallback.
            BindingBase.EnableCollectionSynchronization(this, null, ObservableCollectionCallback);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableRangeCollection{T}"/> class.
        /// </summary>
        /// <param name="collection">collection: The collection from which the elements are copied.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="collection"/> parameter cannot be null.</exception>
        public ObservableRangeCollection(IEnumerable<T> collection)
            : base(collection)
        {
            BindingBase.EnableCollectionSynchronization(this, null, ObservableCollectionCallback);
        }
        #endregion

        static void ObservableCollectionCallback(IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {
            // Every access the binding system routes through here takes a lock on this collection
            // instance; writeAccess is ignored.
            lock (collection) { accessMethod?.Invoke(); }
        }

        #region Public Methods

        /// <summary>
        /// Resets the specified range.
        /// </summary>
        /// <param name="range">The range.</param>
        public void Reset(IEnumerable<T> range)
        {
            Items.Clear();
            // Items.Clear bypasses ClearItems, so clearing raises no event; the single Reset
            // raised by AddRange covers both the clear and the refill.
            AddRange(range, NotifyCollectionChangedAction.Reset);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="notificationMode">The notification mode.</param>
        /// <exception cref="System.ArgumentException">Mode must be either Add or Reset for AddRange.;notificationMode</exception>
        protected void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode)
        {
            if (notificationMode != NotifyCollectionChangedAction.Add && notificationMode != NotifyCollectionChangedAction.Reset)
            {
                throw new ArgumentException("Mode must be either Add or Reset for AddRange.", "notificationMode");
            }

            // A null collection is treated as empty rather than throwing.
            IList<T> items = collection as IList<T> ?? collection?.ToList() ?? new List<T>();

            CheckReentrancy();

            if (notificationMode == NotifyCollectionChangedAction.Reset)
            {
                foreach (T item in items)
                {
                    Items.Add(item);
                }

                RaisePropertyChangedEvents();
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                return;
            }

            // Captured before adding so the Add event reports where the new block starts: with
            // Count 3 and two items added, the index is 3.
            int startIndex = Count;
            // An empty Add raises no events at all, unlike the Reset path, which always notifies.
            if (items.Count > 0)
            {
                foreach (T item in items)
                {
                    Items.Add(item);
                }

                RaisePropertyChangedEvents();
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items as IList ?? items.ToList(), startIndex));
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Raises the property changed event
        /// </summary>
        private void RaisePropertyChangedEvents()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(COUNT_NAME));
            // "Item[]" is the property name bindings use to refresh indexer values.
            OnPropertyChanged(new PropertyChangedEventArgs(INDEXER_NAME));
        }
        #endregion
    }
}
