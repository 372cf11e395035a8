// Stand-in for Xamarin.RangeSlider: a slider with a lower and an upper thumb (float values, kept inside the
// minimum..maximum range). The platform (or the host) moves a thumb and then calls OnDragCompleted.
using System;
using Xamarin.Forms;
using Xamarin.RangeSlider.Common;

namespace Xamarin.RangeSlider.Common
{
    public enum Thumb
    {
        None,
        Lower,
        Upper,
    }
}

namespace Xamarin.RangeSlider.Forms
{
    public class RangeSlider : View
    {
        public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(nameof(MinimumValue), typeof(float), typeof(RangeSlider), 0f);
        public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(nameof(MaximumValue), typeof(float), typeof(RangeSlider), 0f);
        public static readonly BindableProperty LowerValueProperty = BindableProperty.Create(nameof(LowerValue), typeof(float), typeof(RangeSlider), 0f, BindingMode.TwoWay,
            coerceValue: (bindable, value) => ((RangeSlider)bindable).Within((float)value));
        public static readonly BindableProperty UpperValueProperty = BindableProperty.Create(nameof(UpperValue), typeof(float), typeof(RangeSlider), 0f, BindingMode.TwoWay,
            coerceValue: (bindable, value) => ((RangeSlider)bindable).Within((float)value));
        public static readonly BindableProperty StepValueProperty = BindableProperty.Create(nameof(StepValue), typeof(float), typeof(RangeSlider), 0f);
        public static readonly BindableProperty StepValueContinuouslyProperty = BindableProperty.Create(nameof(StepValueContinuously), typeof(bool), typeof(RangeSlider), false);
        public static readonly BindableProperty MaterialUIProperty = BindableProperty.Create(nameof(MaterialUI), typeof(bool), typeof(RangeSlider), false);
        public static readonly BindableProperty ShowTextAboveThumbsProperty = BindableProperty.Create(nameof(ShowTextAboveThumbs), typeof(bool), typeof(RangeSlider), false);
        public static readonly BindableProperty TextSizeProperty = BindableProperty.Create(nameof(TextSize), typeof(double), typeof(RangeSlider), 10d);
        public static readonly BindableProperty BarHeightProperty = BindableProperty.Create(nameof(BarHeight), typeof(int), typeof(RangeSlider), 0);
        public static readonly BindableProperty FormatLabelProperty = BindableProperty.Create(nameof(FormatLabel), typeof(Func<Thumb, float, string>), typeof(RangeSlider), null);

        public RangeSlider()
        {
        }

        public float MinimumValue
        {
            get => (float)GetValue(MinimumValueProperty);
            set => SetValue(MinimumValueProperty, value);
        }

        public float MaximumValue
        {
            get => (float)GetValue(MaximumValueProperty);
            set => SetValue(MaximumValueProperty, value);
        }

        public float LowerValue
        {
            get => (float)GetValue(LowerValueProperty);
            set => SetValue(LowerValueProperty, value);
        }

        public float UpperValue
        {
            get => (float)GetValue(UpperValueProperty);
            set => SetValue(UpperValueProperty, value);
        }

        public float StepValue
        {
            get => (float)GetValue(StepValueProperty);
            set => SetValue(StepValueProperty, value);
        }

        public bool StepValueContinuously
        {
            get => (bool)GetValue(StepValueContinuouslyProperty);
            set => SetValue(StepValueContinuouslyProperty, value);
        }

        public bool MaterialUI
        {
            get => (bool)GetValue(MaterialUIProperty);
            set => SetValue(MaterialUIProperty, value);
        }

        public bool ShowTextAboveThumbs
        {
            get => (bool)GetValue(ShowTextAboveThumbsProperty);
            set => SetValue(ShowTextAboveThumbsProperty, value);
        }

        public double TextSize
        {
            get => (double)GetValue(TextSizeProperty);
            set => SetValue(TextSizeProperty, value);
        }

        public int BarHeight
        {
            get => (int)GetValue(BarHeightProperty);
            set => SetValue(BarHeightProperty, value);
        }

        public Func<Thumb, float, string> FormatLabel
        {
            get => (Func<Thumb, float, string>)GetValue(FormatLabelProperty);
            set => SetValue(FormatLabelProperty, value);
        }

        public event EventHandler DragCompleted;

        // Hooks for the platform part: a thumb drag begins and ends.
        public void OnDragStarted()
        {
        }

        public void OnDragCompleted() => DragCompleted?.Invoke(this, EventArgs.Empty);

        // Values stay inside the range once it is set (maximum above minimum).
        float Within(float value) =>
            MaximumValue <= MinimumValue ? value : Math.Min(Math.Max(value, MinimumValue), MaximumValue);
    }
}
