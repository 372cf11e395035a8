/*
 * A button that exposes segment labels built from a bound collection, along with a selected index.
 * When ItemsSource changes, every item is turned into text through ToString or through the
 * property named by TextPath, and the resulting strings replace Items. If the new source raises
 * collection-change events, later additions and removals are mirrored into Items by their text.
 * Each update raises a property change for Items so observers re-read it. TextPath is read only
 * during these updates, so it must be set before ItemsSource.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Dash.Forms.Views.Controls
{
    public class SegmentedButton : Button
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(propertyName: nameof(ItemsSource),
                 returnType: typeof(IEnumerable),
                 declaringType: typeof(SegmentedButton),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay,
                 validateValue: null,
                 propertyChanged: PropertyChanged_ItemsSourceProperty);

        private static void PropertyChanged_ItemsSourceProperty(BindableObject bindable, object oldValue, object newValue)
        {
            var segmentedButton = bindable as SegmentedButton;
            if (segmentedButton == null)
                return;

            if (newValue is INotifyCollectionChanged observable)
            {
                // Added items are appended to the end of Items whatever their position in the
                // source. Removed items are matched by text, so Remove drops the first equal
                // string: with two items both reading "Hotel", removing either one deletes the
                // first entry.
                observable.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) =>
                {
                    if (args.NewItems != null)
                    {
                        foreach (var newItem in args.NewItems)
                        {
                            var text = newItem.ToString();
                            if (!string.IsNullOrEmpty(segmentedButton.TextPath))
                            {
                                // Reflection reads the named public property, and a missing
                                // property or a null value falls back to ToString. For example, an
                                // item whose Name is "Flights" yields "Flights" when TextPath is
                                // "Name".
                                text = newItem.GetType().GetProperty(segmentedButton.TextPath)?.GetValue(newItem)?.ToString() ?? text;
                            }
                            segmentedButton.Items.Add(text);
                        }
                    }

                    if (args.OldItems != null)
                    {
                        foreach (var oldItem in args.OldItems)
                        {
                            var text = oldItem.ToString();
                            if (!string.IsNullOrEmpty(segmentedButton.TextPath))
                            {
                                text = oldItem.GetType().GetProperty(segmentedButton.TextPath)?.GetValue(oldItem)?.ToString() ?? text;
                            }
                            segmentedButton.Items.Remove(text);
                        }
                    }

                    segmentedButton.OnPropertyChanged(nameof(segmentedButton.Items));
                };
            }

            // A null or non-enumerable new value returns here, so Items keeps its previous
            // strings.
            if (!(newValue is IEnumerable enumerable))
                return;

            var list = new List<string>();
            foreach (var item in enumerable)
            {
                var text = item.ToString();
                if (!string.IsNullOrEmpty(segmentedButton.TextPath))
                {
                    text = item.GetType().GetProperty(segmentedButton.TextPath)?.GetValue(item)?.ToString() ?? text;
                }
                list.Add(text);
            }
            // The whole projected list is passed to Items in one call, followed by a single change
            // notification.
            segmentedButton.Items.Reset(list);
            segmentedButton.OnPropertyChanged(nameof(segmentedButton.Items));
        }

        public ObservableRangeCollection<string> Items { get; } = new ObservableRangeCollection<string>();

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Defaults to 0, and nothing here checks the value against Items.Count.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(propertyName: nameof(SelectedIndex),
                returnType: typeof(int),
                declaringType: typeof(SegmentedButton),
                defaultValue: 0,
                defaultBindingMode: BindingMode.OneWay);

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public static readonly BindableProperty TextPathProperty =
            BindableProperty.Create(propertyName: nameof(TextPath),
                returnType: typeof(string),
                declaringType: typeof(SegmentedButton),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);

        public string TextPath
        {
            get { return (string)GetValue(TextPathProperty); }
            set { SetValue(TextPathProperty, value); }
        }
    }
}
