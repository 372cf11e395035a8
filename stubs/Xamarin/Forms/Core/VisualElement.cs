// Stand-in for Xamarin.Forms.VisualElement and View. Nothing is measured or drawn: Width/Height stay -1 until
// the platform (a renderer or the host) calls Layout(bounds); Measure answers the requested size.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty XProperty = BindableProperty.CreateReadOnly(nameof(X), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty YProperty = BindableProperty.CreateReadOnly(nameof(Y), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty WidthProperty = BindableProperty.CreateReadOnly(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.CreateReadOnly(nameof(Height), typeof(double), typeof(VisualElement), -1d);

        internal VisualElement()
        {
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        public double WidthRequest
        {
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        public double MinimumWidthRequest
        {
            get => (double)GetValue(MinimumWidthRequestProperty);
            set => SetValue(MinimumWidthRequestProperty, value);
        }

        public double MinimumHeightRequest
        {
            get => (double)GetValue(MinimumHeightRequestProperty);
            set => SetValue(MinimumHeightRequestProperty, value);
        }

        public double TranslationY
        {
            get => (double)GetValue(TranslationYProperty);
            set => SetValue(TranslationYProperty, value);
        }

        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public double X => (double)GetValue(XProperty);

        public double Y => (double)GetValue(YProperty);

        public double Width => (double)GetValue(WidthProperty);

        public double Height => (double)GetValue(HeightProperty);

        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);

        public event EventHandler<FocusEventArgs> Focused;

        public event EventHandler<FocusEventArgs> Unfocused;

        public event EventHandler SizeChanged;

        public bool Focus()
        {
            // Android's picker renderer opens its list even for a hidden picker (a label that opens it is a common use).
            if (!IsEnabled || (!IsVisible && !(this is Picker)))
                return false;
            // The stub grants focus by itself: it sets IsFocused and raises Focused at once. In
            // Xamarin.Forms, Focus asks the platform renderer, and the renderer's answer sets
            // IsFocused and the result. There an element that already has focus returns true
            // before enabled or visible is checked.
            if (!IsFocused)
            {
                SetValueCore(IsFocusedProperty, true, ValueSource.Platform);
                Focused?.Invoke(this, new FocusEventArgs(this, true));
            }
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused)
                return;
            // Focus is also cleared directly here, where Xamarin.Forms asks the renderer to drop
            // it.
            SetValueCore(IsFocusedProperty, false, ValueSource.Platform);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        // The platform places the element; Width/Height change, SizeChanged is raised and a layout places its children.
        public void Layout(Rectangle bounds)
        {
            var sizeChanged = bounds.Width != Width || bounds.Height != Height;
            SetValueCore(XProperty, bounds.X, ValueSource.Platform);
            SetValueCore(YProperty, bounds.Y, ValueSource.Platform);
            SetValueCore(WidthProperty, bounds.Width, ValueSource.Platform);
            SetValueCore(HeightProperty, bounds.Height, ValueSource.Platform);
            if (sizeChanged)
                SizeChanged?.Invoke(this, EventArgs.Empty);
            // SizeAllocated runs on every call here, even when only X or Y moved, and it runs
            // after SizeChanged. In Xamarin.Forms it runs only when the size changes, and before
            // SizeChanged. Example: bounds (0,0,100,50) followed by (10,0,100,50) raise no
            // SizeChanged but still lay the children out again.
            SizeAllocated(bounds.Width, bounds.Height);
        }

        internal virtual void SizeAllocated(double width, double height)
        {
        }

        // The size the element asks for: OnMeasure's answer, overridden by WidthRequest/HeightRequest, plus the
        // margin when asked.
        public SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
        {
            var margin = (flags & MeasureFlags.IncludeMargins) != 0 && this is View view ? view.Margin : default(Thickness);
            var result = OnMeasure(widthConstraint - margin.HorizontalThickness, heightConstraint - margin.VerticalThickness);
            var request = result.Request;
            var minimum = result.Minimum;
            if (WidthRequest >= 0)
                request.Width = WidthRequest;
            if (HeightRequest >= 0)
                request.Height = HeightRequest;
            minimum.Width = MinimumWidthRequest >= 0 ? MinimumWidthRequest : Math.Min(minimum.Width, request.Width);
            minimum.Height = MinimumHeightRequest >= 0 ? MinimumHeightRequest : Math.Min(minimum.Height, request.Height);
            request.Width += margin.HorizontalThickness;
            request.Height += margin.VerticalThickness;
            minimum.Width += margin.HorizontalThickness;
            minimum.Height += margin.VerticalThickness;
            return new SizeRequest(request, minimum);
        }

        // Nothing is measured here (no text or image sizes): the element asks for its current size.
        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Max(Width, 0), Math.Max(Height, 0)));
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        readonly ElementCollection<IGestureRecognizer> gestureRecognizers;

        protected View()
        {
            gestureRecognizers = new ElementCollection<IGestureRecognizer>(this);
        }

        public Thickness Margin
        {
            get => (Thickness)GetValue(MarginProperty);
            set => SetValue(MarginProperty, value);
        }

        public LayoutOptions HorizontalOptions
        {
            get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public LayoutOptions VerticalOptions
        {
            get => (LayoutOptions)GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public IList<IGestureRecognizer> GestureRecognizers => gestureRecognizers;
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }

        public bool IsFocused { get; }
    }
}
