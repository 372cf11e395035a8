// Stand-in for Xamarin.Forms.ItemsView<TVisual> and ListView: one cell per item of ItemsSource, made from
// ItemTemplate (or the DataTemplateSelector's choice) with the item as its BindingContext, kept in step with the
// collection (add, remove, move, replace, reset), with group headers when grouping, selection, taps and pull-to-refresh.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ItemsView<TVisual>)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ItemsView<TVisual>)bindable).OnItemTemplateChanged());

        internal ItemsView()
        {
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnSourceCollectionChanged;
            RebuildItems();
        }

        internal void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => MainThreadGate.Run(RebuildItems);

        internal abstract void RebuildItems();

        internal abstract void OnItemTemplateChanged();

        internal static List<object> Snapshot(IEnumerable source)
        {
            var items = new List<object>();
            if (source != null)
                BindingBase.ReadCollection(source, () => items.AddRange(source.Cast<object>()));
            return items;
        }
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).Replace(oldValue, newValue));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).Replace(oldValue, newValue));
        /// <summary>
        /// Stored only. This stub lays nothing out, so uneven rows, row height and separator
        /// visibility change nothing, unlike Xamarin.Forms.
        /// </summary>
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
            propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).RebuildItems());
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).RebuildGroupHeaders());
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).OnSelectedItemChanged(newValue));

        sealed class Row
        {
            public object Item;
            public Cell Cell;
        }

        sealed class Group
        {
            public object Source;
            public Cell Header;
            public List<Row> Rows = new List<Row>();
        }

        readonly List<Group> groups = new List<Group>();
        BindingBase groupDisplayBinding;

        public ListView() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        public ListView(ListViewCachingStrategy cachingStrategy)
        {
            // The strategy is kept but not used. Each item gets its own cell, whereas
            // Xamarin.Forms with RecycleElement reuses cells and swaps their BindingContext.
            CachingStrategy = cachingStrategy;
        }

        public ListViewCachingStrategy CachingStrategy { get; }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public object Footer
        {
            get => GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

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

        public SeparatorVisibility SeparatorVisibility
        {
            get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty);
            set => SetValue(SeparatorVisibilityProperty, value);
        }

        public bool IsGroupingEnabled
        {
            get => (bool)GetValue(IsGroupingEnabledProperty);
            set => SetValue(IsGroupingEnabledProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        // Without a GroupHeaderTemplate, each group's header is a label bound with this binding to the group.
        public BindingBase GroupDisplayBinding
        {
            get => groupDisplayBinding;
            set
            {
                if (groupDisplayBinding == value)
                    return;
                groupDisplayBinding = value;
                RebuildGroupHeaders();
                OnPropertyChanged();
            }
        }

        public bool IsPullToRefreshEnabled
        {
            get => (bool)GetValue(IsPullToRefreshEnabledProperty);
            set => SetValue(IsPullToRefreshEnabledProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        // The item the app last asked to scroll to (nothing scrolls: all cells are "on screen").
        internal object ScrolledTo { get; private set; }

        public void ScrollTo(object item, ScrollToPosition position, bool animated) => ScrolledTo = item;

        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) => ScrolledTo = item;

        // Hook: the user pulled the list down.
        public void SendRefreshing()
        {
            if (!IsPullToRefreshEnabled || IsRefreshing || (RefreshCommand != null && !RefreshCommand.CanExecute(null)))
                return;
            // Unlike Xamarin.Forms, no Refreshing event is raised; this stub has neither that
            // event nor BeginRefresh/EndRefresh.
            SetValueCore(IsRefreshingProperty, true, ValueSource.Platform);
            RefreshCommand?.Execute(null);
        }

        // Hook: the user tapped a row (flat index over the rows; with grouping, each group's header counts as a row).
        public void NotifyRowTapped(int index, Cell cell = null)
        {
            if (!IsGroupingEnabled)
            {
                NotifyRowTapped(0, index, cell);
                return;
            }
            for (var g = 0; g < groups.Count; g++)
            {
                index--;
                if (index < groups[g].Rows.Count)
                {
                    if (index >= 0)
                        NotifyRowTapped(g, index, cell);
                    return;
                }
                index -= groups[g].Rows.Count;
            }
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public void NotifyRowTapped(int groupIndex, int inGroupIndex, Cell cell = null)
        {
            var group = groups[groupIndex];
            cell = cell ?? group.Rows[inGroupIndex].Cell;
            var item = cell.BindingContext;
            SetValueCore(SelectedItemProperty, item, ValueSource.Platform);
            var flatIndex = groups.Take(groupIndex).Sum(g => g.Rows.Count) + inGroupIndex;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(group.Source, item, flatIndex));
        }

        // Where a cell made by this list sits (row cells only).
        internal bool TryLocate(Cell cell, out int groupIndex, out int inGroupIndex)
        {
            for (groupIndex = 0; groupIndex < groups.Count; groupIndex++)
            {
                inGroupIndex = groups[groupIndex].Rows.FindIndex(r => ReferenceEquals(r.Cell, cell));
                if (inGroupIndex >= 0)
                    return true;
            }
            groupIndex = inGroupIndex = -1;
            return false;
        }

        internal override IEnumerable<Element> ScreenChildren
        {
            get
            {
                // A Header or Footer that is not an Element shows nothing here. This stub has no
                // HeaderTemplate or FooterTemplate, which Xamarin.Forms uses to display such
                // values.
                if (Header is Element header)
                    yield return header;
                foreach (var group in groups)
                {
                    if (group.Header != null)
                        yield return group.Header;
                    foreach (var row in group.Rows)
                        yield return row.Cell;
                }
                if (Footer is Element footer)
                    yield return footer;
            }
        }

        void Replace(object oldValue, object newValue)
        {
            RemoveLogicalChild(oldValue as Element);
            AddLogicalChild(newValue as Element);
        }

        void OnSelectedItemChanged(object newValue)
        {
            var index = -1;
            if (newValue != null)
            {
                var flat = groups.SelectMany(g => g.Rows).ToList();
                index = flat.FindIndex(r => Equals(r.Item, newValue));
            }
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(newValue, index));
        }

        // A new template makes every cell anew.
        internal override void OnItemTemplateChanged()
        {
            foreach (var group in groups)
            {
                foreach (var row in group.Rows)
                    RemoveLogicalChild(row.Cell);
                group.Rows.Clear();
            }
            RebuildItems();
        }

        internal override void RebuildItems()
        {
            var sources = Snapshot(ItemsSource);
            var old = groups.ToList();
            groups.Clear();
            if (!IsGroupingEnabled)
            {
                var group = old.FirstOrDefault(g => g.Source == null) ?? new Group();
                old.Remove(group);
                SyncRows(group, sources);
                groups.Add(group);
            }
            else
            {
                foreach (var source in sources)
                {
                    var index = old.FindIndex(g => ReferenceEquals(g.Source, source));
                    Group group;
                    if (index >= 0)
                    {
                        group = old[index];
                        old.RemoveAt(index);
                    }
                    else
                    {
                        group = new Group { Source = source };
                        if (source is INotifyCollectionChanged observable)
                            observable.CollectionChanged += OnSourceCollectionChanged;
                        group.Header = CreateGroupHeader(source);
                    }
                    SyncRows(group, Snapshot(source as IEnumerable));
                    groups.Add(group);
                }
            }
            foreach (var gone in old)
            {
                if (gone.Source is INotifyCollectionChanged observable)
                    observable.CollectionChanged -= OnSourceCollectionChanged;
                RemoveLogicalChild(gone.Header);
                foreach (var row in gone.Rows)
                    RemoveLogicalChild(row.Cell);
            }
        }

        // Cells of items still there are kept (their order follows the items); new items get new cells.
        void SyncRows(Group group, List<object> items)
        {
            var old = group.Rows;
            group.Rows = new List<Row>();
            foreach (var item in items)
            {
                var index = old.FindIndex(r => Equals(r.Item, item));
                if (index >= 0)
                {
                    group.Rows.Add(old[index]);
                    old.RemoveAt(index);
                }
                else
                {
                    group.Rows.Add(new Row { Item = item, Cell = CreateCell(ItemTemplate, item) });
                }
            }
            foreach (var row in old)
                RemoveLogicalChild(row.Cell);
        }

        void RebuildGroupHeaders()
        {
            foreach (var group in groups.Where(g => g.Source != null))
            {
                RemoveLogicalChild(group.Header);
                group.Header = CreateGroupHeader(group.Source);
            }
        }

        Cell CreateGroupHeader(object source)
        {
            if (GroupHeaderTemplate != null)
                return CreateCell(GroupHeaderTemplate, source);
            if (groupDisplayBinding == null)
                return null;
            var label = new Label();
            label.SetBinding(Label.TextProperty, groupDisplayBinding);
            var cell = new ViewCell { View = label };
            cell.BindingContext = source;
            AddLogicalChild(cell);
            return cell;
        }

        Cell CreateCell(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            // This stub wraps a template whose content is a View in a ViewCell, whereas a
            // Xamarin.Forms ListView template must make a Cell and fails on a View. With no
            // template, Xamarin.Forms shows a TextCell of the item's ToString(), and this stub
            // shows a Label in a ViewCell.
            var content = template?.CreateContent();
            var cell = content as Cell
                ?? new ViewCell { View = content as View ?? new Label { Text = item?.ToString() } };
            cell.BindingContext = item;
            AddLogicalChild(cell);
            return cell;
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; }

        public object Item { get; }

        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
        {
            SelectedItem = selectedItem;
            SelectedItemIndex = selectedItemIndex;
        }

        public object SelectedItem { get; }

        public int SelectedItemIndex { get; }
    }
}
