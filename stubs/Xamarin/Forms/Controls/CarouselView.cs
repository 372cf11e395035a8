// Stand-in for Xamarin.Forms.ItemsView (the non-generic one) and CarouselView: one view per item, made from
// ItemTemplate with the item as BindingContext; Position (TwoWay) says which one is shown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ItemsView)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ItemsView)bindable).OnItemTemplateChanged());

        readonly List<(object Item, View View)> views = new List<(object, View)>();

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

        internal IReadOnlyList<View> ItemViews => views.Select(v => v.View).ToList();

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => MainThreadGate.Run(Rebuild);

        // A new template makes every item's view anew.
        void OnItemTemplateChanged()
        {
            foreach (var gone in views)
                RemoveLogicalChild(gone.View);
            views.Clear();
            Rebuild();
        }

        // Keeps one view per item: views of items still there are kept, new items get new views.
        internal virtual void Rebuild()
        {
            var source = ItemsSource;
            var items = new List<object>();
            if (source != null)
                BindingBase.ReadCollection(source, () => items.AddRange(source.Cast<object>()));
            var old = views.ToList();
            views.Clear();
            foreach (var item in items)
            {
                var index = old.FindIndex(v => Equals(v.Item, item));
                View view;
                if (index >= 0)
                {
                    view = old[index].View;
                    old.RemoveAt(index);
                }
                else
                {
                    view = CreateView(item);
                }
                views.Add((item, view));
            }
            foreach (var gone in old)
                RemoveLogicalChild(gone.View);
        }

        View CreateView(object item)
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            AddLogicalChild(view);
            view.BindingContext = item;
            return view;
        }
    }

    /// <summary>
    /// Forms' CarouselView also has CurrentItem, kept in step with Position. This stub has only
    /// Position, and nothing here moves Position when items are added or removed.
    /// </summary>
    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((CarouselView)bindable).PositionChanged?.Invoke(bindable, new PositionChangedEventArgs((int)oldValue, (int)newValue)));

        public CarouselView()
        {
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        // The view of the item at Position is what is on screen.
        internal override IEnumerable<Element> ScreenChildren
        {
            get
            {
                var all = ItemViews;
                if (Position >= 0 && Position < all.Count)
                    yield return all[Position];
            }
        }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int previousPosition, int currentPosition)
        {
            PreviousPosition = previousPosition;
            CurrentPosition = currentPosition;
        }

        public int PreviousPosition { get; }

        public int CurrentPosition { get; }
    }
}
