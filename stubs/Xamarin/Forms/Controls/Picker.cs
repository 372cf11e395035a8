// Stand-in for Xamarin.Forms.Picker: Items (or ItemsSource shown through ItemDisplayBinding), SelectedIndex and
// SelectedItem kept in step (both bind TwoWay by default), SelectedIndexChanged on every index change; focusing it
// opens its items in a dialog the user answers, as on Android.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Picker), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Picker), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Picker), null);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Picker), -1d,
            defaultValueCreator: bindable => Device.GetNamedSize(NamedSize.Default, typeof(Picker)));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker), null,
            propertyChanged: (bindable, oldValue, newValue) => ((Picker)bindable).OnItemsSourceChanged((IList)oldValue, (IList)newValue));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            coerceValue: (bindable, value) => ((Picker)bindable).Clamp((int)value),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var picker = (Picker)bindable;
                picker.UpdateSelectedItem();
                picker.SelectedIndexChanged?.Invoke(picker, EventArgs.Empty);
            });
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((Picker)bindable).UpdateSelectedIndex(newValue));

        /// <summary>
        /// Forms locks its Items list while ItemsSource is set, so adding or removing there throws
        /// InvalidOperationException; this list has no lock and stays editable, and the next
        /// ResetItems replaces any such edits.
        /// </summary>
        readonly ObservableCollection<string> items = new ObservableCollection<string>();
        BindingBase itemDisplayBinding;
        bool resetting;

        public Picker()
        {
            items.CollectionChanged += (sender, e) =>
            {
                if (!resetting)
                    SetValueCore(SelectedIndexProperty, SelectedIndex, ValueSource.Platform);
            };
            Focused += (sender, e) => OpenList();
        }

        // As Android's picker renderer does on focus: the items in a dialog; the one chosen becomes the selection.
        async void OpenList()
        {
            var choice = await Phone.Dialogs.Show("picker", Title, null, items);
            var index = choice == null ? -1 : items.IndexOf(choice);
            if (index >= 0)
                SetValueFromRenderer(SelectedIndexProperty, index);
            Unfocus();
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        // The texts shown; filled from ItemsSource when that is set.
        public IList<string> Items => items;

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public BindingBase ItemDisplayBinding
        {
            get => itemDisplayBinding;
            set
            {
                if (itemDisplayBinding == value)
                    return;
                itemDisplayBinding = value;
                ResetItems();
                OnPropertyChanged();
            }
        }

        public event EventHandler SelectedIndexChanged;

        int Clamp(int index) => Math.Max(-1, Math.Min(index, items.Count - 1));

        void OnItemsSourceChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnItemsSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnItemsSourceCollectionChanged;
            if (newValue != null)
                ResetItems();
            else
            {
                resetting = true;
                items.Clear();
                resetting = false;
                SetValueCore(SelectedIndexProperty, -1, ValueSource.Platform);
            }
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => MainThreadGate.Run(ResetItems);

        void ResetItems()
        {
            var source = ItemsSource;
            if (source == null)
                return;
            resetting = true;
            items.Clear();
            foreach (var item in source)
                items.Add(DisplayOf(item));
            resetting = false;
            var selected = SelectedItem;
            var index = selected != null ? source.IndexOf(selected) : -1;
            SetValueCore(SelectedIndexProperty, index >= 0 ? index : SelectedIndex, ValueSource.Platform);
            UpdateSelectedItem();
        }

        string DisplayOf(object item) =>
            itemDisplayBinding != null
                ? BindingExpression.Evaluate(itemDisplayBinding, item)?.ToString()
                : item?.ToString();

        void UpdateSelectedItem()
        {
            var index = SelectedIndex;
            object item = null;
            if (index >= 0)
                item = ItemsSource != null ? (index < ItemsSource.Count ? ItemsSource[index] : null) : items[index];
            SetValueCore(SelectedItemProperty, item, ValueSource.Platform);
        }

        void UpdateSelectedIndex(object selectedItem)
        {
            var index = ItemsSource != null ? ItemsSource.IndexOf(selectedItem) : selectedItem is string text ? items.IndexOf(text) : -1;
            SetValueCore(SelectedIndexProperty, index, ValueSource.Platform);
        }
    }
}
