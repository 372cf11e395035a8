// Stand-in for Xamarin.Forms.AbsoluteLayout: children with attached layout bounds and flags (kept, not applied).
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;

        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public AbsoluteLayout() : base(owner => new AbsoluteList(owner))
        {
        }

        public new IAbsoluteList<View> Children => (IAbsoluteList<View>)base.Children;

        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);

        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        /// <summary>
        /// Forms' IAbsoluteList also has Add(View, Point) to place a view at a point; this stub has
        /// only the Rectangle overload.
        /// </summary>
        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
        }

        sealed class AbsoluteList : ElementCollection<View>, IAbsoluteList<View>
        {
            public AbsoluteList(Element owner) : base(owner)
            {
            }

            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
            {
                SetLayoutBounds(view, bounds);
                SetLayoutFlags(view, flags);
                Add(view);
            }
        }
    }
}
