/*
 * Draws one tappable image per item of a bound collection in a centred horizontal row and marks
 * the image at the bound position as selected. A new items source, or a CollectionChanged event
 * from the current one, rebuilds all the images from scratch. A change to the position or to
 * either image source only swaps the sources on the existing images. Tapping an image writes its
 * index to Position, which binds two-way, so the bound source follows.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    /// <summary>
    /// A row of dots under a carousel: one per item of <see cref="ItemsSource"/>, the one at <see cref="Position"/>
    /// shows <see cref="SelectedIndicator"/>, the others <see cref="UnselectedIndicator"/>. Tapping a dot moves to its item.
    /// </summary>
    public class CarouselIndicators : StackLayout
    {
        /// <summary>
        /// The two-way mode lets a tap push the new index back to the bound source. Every change,
        /// including one from a tap, repaints the dots through OnPositionChanged.
        /// </summary>
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselIndicators), 0, BindingMode.TwoWay, propertyChanged: OnPositionChanged);

        private IEnumerable _itemsSource;
        private int _indicatorHeight;
        private int _indicatorWidth;
        private string _selectedIndicator;
        private string _unselectedIndicator;

        public CarouselIndicators()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            Spacing = 8;
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// Changing a size rebuilds every indicator, because sizes are set only when the images are
        /// created.
        /// </summary>
        public int IndicatorHeight
        {
            get => _indicatorHeight;
            set
            {
                _indicatorHeight = value;
                CreateIndicators();
            }
        }

        public int IndicatorWidth
        {
            get => _indicatorWidth;
            set
            {
                _indicatorWidth = value;
                CreateIndicators();
            }
        }

        /// <summary>
        /// Changing either image source only updates the sources of the existing indicators.
        /// </summary>
        public string SelectedIndicator
        {
            get => _selectedIndicator;
            set
            {
                _selectedIndicator = value;
                ShowPosition();
            }
        }

        public string UnselectedIndicator
        {
            get => _unselectedIndicator;
            set
            {
                _unselectedIndicator = value;
                ShowPosition();
            }
        }

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                // The handler is removed from the old collection before the switch, so a replaced
                // collection no longer rebuilds this control.
                if (_itemsSource is INotifyCollectionChanged oldItems)
                {
                    oldItems.CollectionChanged -= OnItemsChanged;
                }

                _itemsSource = value;

                if (_itemsSource is INotifyCollectionChanged newItems)
                {
                    newItems.CollectionChanged += OnItemsChanged;
                }

                CreateIndicators();
            }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreateIndicators();
        }

        private void CreateIndicators()
        {
            // Clearing first means a null or empty source leaves no dots.
            Children.Clear();

            if (_itemsSource == null)
            {
                return;
            }

            var index = 0;
            foreach (var unused in _itemsSource)
            {
                var indicator = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = IndicatorWidth,
                    HeightRequest = IndicatorHeight,
                    VerticalOptions = LayoutOptions.Center
                };

                // The index is copied into a local for each item, so each tap command captures its
                // own value and not the shared counter.
                var itemIndex = index++;
                indicator.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => Position = itemIndex)
                });

                Children.Add(indicator);
            }

            ShowPosition();
        }

        private void ShowPosition()
        {
            for (var i = 0; i < Children.Count; i++)
            {
                if (Children[i] is Image indicator)
                {
                    // A Position outside 0 to count-1 leaves every dot unselected.
                    indicator.Source = i == Position ? SelectedIndicator : UnselectedIndicator;
                }
            }
        }

        private static void OnPositionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CarouselIndicators)bindable).ShowPosition();
        }
    }
}
