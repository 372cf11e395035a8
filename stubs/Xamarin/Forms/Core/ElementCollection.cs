// Stand-in helper for Xamarin.Forms: the live children collections (Layout.Children, GestureRecognizers,
// ContextActions, Spans…). What is added gets the owner as Parent (and with it the BindingContext); what is removed loses it.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    internal class ElementCollection<T> : ObservableCollection<T>
    {
        readonly Element owner;
        readonly Action<T> added;
        readonly Action<T> removed;

        public ElementCollection(Element owner, Action<T> added = null, Action<T> removed = null)
        {
            this.owner = owner;
            this.added = added;
            this.removed = removed;
        }

        protected override void InsertItem(int index, T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            Adopt(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            Release(old);
            Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            Release(old);
        }

        protected override void ClearItems()
        {
            var old = new T[Count];
            CopyTo(old, 0);
            base.ClearItems();
            foreach (var item in old)
                Release(item);
        }

        void Adopt(T item)
        {
            if (item is Element element)
                owner.AddLogicalChild(element);
            added?.Invoke(item);
        }

        void Release(T item)
        {
            if (item is Element element && !Contains(item))
                owner.RemoveLogicalChild(element);
            removed?.Invoke(item);
        }
    }
}
