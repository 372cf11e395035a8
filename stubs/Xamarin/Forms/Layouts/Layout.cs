// Stand-in for Xamarin.Forms.Layout, Layout<T>, StackLayout, ContentView, Frame and ScrollView: containers whose
// children are parented live (and so get the BindingContext). Nothing is measured.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

        protected Layout()
        {
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        // Lays the children out again in the current size.
        public void ForceLayout()
        {
            // This guard belongs to the stub. Before the first Layout call, Width and Height are
            // -1 and nothing happens, whereas Xamarin.Forms calls SizeAllocated with the current
            // size whatever it is.
            if (Width >= 0 && Height >= 0)
                SizeAllocated(Width, Height);
        }

        /// <summary>
        /// This lays the children out again at once; in Xamarin.Forms, InvalidateLayout invalidates
        /// the measure and the new layout is deferred.
        /// </summary>
        protected virtual void InvalidateLayout() => ForceLayout();

        internal override void SizeAllocated(double width, double height)
        {
            var padding = Padding;
            LayoutChildren(padding.Left, padding.Top, Math.Max(0, width - padding.HorizontalThickness), Math.Max(0, height - padding.VerticalThickness));
        }

        // Places the children in the area given. The stand-in's own layouts place only single content (nothing is
        // measured here); layouts of the app override this.
        protected virtual void LayoutChildren(double x, double y, double width, double height)
        {
        }

        // Places a child in a region: inside its margin, sized and aligned by its layout options.
        public static void LayoutChildIntoBoundingRegion(VisualElement child, Rectangle region)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            // Right-to-left flow is not handled here; Xamarin.Forms mirrors the region for a child
            // of a right-to-left parent.
            if (child is View view)
            {
                var margin = view.Margin;
                region = new Rectangle(region.X + margin.Left, region.Y + margin.Top,
                    Math.Max(0, region.Width - margin.HorizontalThickness), Math.Max(0, region.Height - margin.VerticalThickness));
                var horizontal = view.HorizontalOptions.Alignment;
                var vertical = view.VerticalOptions.Alignment;
                if (horizontal != LayoutAlignment.Fill || vertical != LayoutAlignment.Fill)
                {
                    // The child is measured without its margin, which was already taken from the
                    // region. Xamarin.Forms measures with MeasureFlags.IncludeMargins and
                    // subtracts the margin after aligning.
                    var request = child.Measure(region.Width, region.Height).Request;
                    double Place(LayoutAlignment alignment, double start, double room, double wanted, out double size)
                    {
                        size = alignment == LayoutAlignment.Fill ? room : Math.Min(room, wanted);
                        return alignment == LayoutAlignment.Center ? start + (room - size) / 2
                            : alignment == LayoutAlignment.End ? start + room - size
                            : start;
                    }
                    var x = Place(horizontal, region.X, region.Width, request.Width, out var width);
                    var y = Place(vertical, region.Y, region.Height, request.Height, out var height);
                    region = new Rectangle(x, y, width, height);
                }
            }
            child.Layout(region);
        }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> children;

        protected Layout()
        {
            children = new ElementCollection<T>(this);
        }

        internal Layout(Func<Layout<T>, ElementCollection<T>> createChildren)
        {
            children = createChildren(this);
        }

        public IList<T> Children => children;

        internal override IEnumerable<Element> ScreenChildren => children.Cast<Element>();
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackLayout()
        {
        }

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }
    }

    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var owner = (Element)bindable;
                owner.RemoveLogicalChild((Element)oldValue);
                owner.AddLogicalChild((Element)newValue);
            });

        public ContentView()
        {
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        internal override IEnumerable<Element> ScreenChildren => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (Content != null)
                LayoutChildIntoBoundingRegion(Content, new Rectangle(x, y, width, height));
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1.0f);

        public Frame()
        {
            Padding = new Thickness(20);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }

    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var owner = (Element)bindable;
                owner.RemoveLogicalChild((Element)oldValue);
                owner.AddLogicalChild((Element)newValue);
            });
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        public static readonly BindableProperty ScrollXProperty = BindableProperty.CreateReadOnly(nameof(ScrollX), typeof(double), typeof(ScrollView), 0d);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

        public ScrollView()
        {
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public ScrollOrientation Orientation
        {
            get => (ScrollOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double ScrollX => (double)GetValue(ScrollXProperty);

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (Content != null)
                LayoutChildIntoBoundingRegion(Content, new Rectangle(x, y, width, height));
        }

        // Scrolls at once (nothing is animated).
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            // y and animated are ignored here and only ScrollX moves. In Xamarin.Forms the
            // renderer scrolls to both coordinates, and the task ends when the scroll is done.
            SetValueCore(ScrollXProperty, Math.Max(0, x), ValueSource.Platform);
            return Task.CompletedTask;
        }

        internal override IEnumerable<Element> ScreenChildren => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };
    }
}
