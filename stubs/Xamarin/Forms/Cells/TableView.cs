// Stand-in for Xamarin.Forms.TableView, TableRoot and TableSection: sections of cells, parented to the table
// (so they get its BindingContext).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public class TableView : View
    {
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(TableView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(TableView), -1);

        TableRoot root;

        public TableView() : this(null)
        {
        }

        public TableView(TableRoot root)
        {
            Root = root ?? new TableRoot();
        }

        public TableRoot Root
        {
            get => root;
            set
            {
                if (root != null)
                {
                    root.SectionsChanged -= Adopt;
                    foreach (var cell in Cells(root))
                        RemoveLogicalChild(cell);
                }
                root = value;
                if (root != null)
                {
                    root.SectionsChanged += Adopt;
                    Adopt();
                }
                OnPropertyChanged();
            }
        }

        public TableIntent Intent { get; set; } = TableIntent.Data;

        public bool HasUnevenRows
        {
            get => (bool)GetValue(HasUnevenRowsProperty);
            set => SetValue(HasUnevenRowsProperty, value);
        }

        public int RowHeight
        {
            get => (int)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        static IEnumerable<Cell> Cells(TableRoot tableRoot) => tableRoot.SelectMany(section => section);

        void Adopt()
        {
            var now = root == null ? new List<Cell>() : Cells(root).ToList();
            foreach (var gone in LogicalChildren.OfType<Cell>().Where(c => !now.Contains(c)).ToList())
                RemoveLogicalChild(gone);
            foreach (var cell in now)
                AddLogicalChild(cell);
        }

        internal override IEnumerable<Element> ScreenChildren => root == null ? Enumerable.Empty<Element>() : Cells(root);
    }

    public abstract class TableSectionBase : BindableObject
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TableSectionBase), null);

        protected TableSectionBase()
        {
        }

        protected TableSectionBase(string title)
        {
            Title = title;
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }

    public abstract class TableSectionBase<T> : TableSectionBase, IList<T>, INotifyCollectionChanged where T : BindableObject
    {
        readonly ObservableCollection<T> children = new ObservableCollection<T>();

        protected TableSectionBase()
        {
            children.CollectionChanged += (sender, e) => CollectionChanged?.Invoke(this, e);
        }

        protected TableSectionBase(string title) : base(title)
        {
            children.CollectionChanged += (sender, e) => CollectionChanged?.Invoke(this, e);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public T this[int index]
        {
            get => children[index];
            set => children[index] = value;
        }

        public int Count => children.Count;

        public bool IsReadOnly => false;

        public void Add(T item) => children.Add(item);

        public void Add(IEnumerable<T> items)
        {
            foreach (var item in items)
                children.Add(item);
        }

        public void Clear() => children.Clear();

        public bool Contains(T item) => children.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => children.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => children.GetEnumerator();

        public int IndexOf(T item) => children.IndexOf(item);

        public void Insert(int index, T item) => children.Insert(index, item);

        public bool Remove(T item) => children.Remove(item);

        public void RemoveAt(int index) => children.RemoveAt(index);

        IEnumerator IEnumerable.GetEnumerator() => children.GetEnumerator();
    }

    public sealed class TableSection : TableSectionBase<Cell>
    {
        public TableSection()
        {
        }

        public TableSection(string title) : base(title)
        {
        }
    }

    public sealed class TableRoot : TableSectionBase<TableSection>
    {
        public TableRoot()
        {
            CollectionChanged += OnSectionsChanged;
        }

        public TableRoot(string title) : base(title)
        {
            CollectionChanged += OnSectionsChanged;
        }

        // Raised when a section or a cell of any section comes or goes.
        internal event Action SectionsChanged;

        void OnSectionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (TableSection section in e.NewItems)
                    section.CollectionChanged += OnCellsChanged;
            if (e.OldItems != null)
                foreach (TableSection section in e.OldItems)
                    section.CollectionChanged -= OnCellsChanged;
            SectionsChanged?.Invoke();
        }

        void OnCellsChanged(object sender, NotifyCollectionChangedEventArgs e) => SectionsChanged?.Invoke();
    }
}
