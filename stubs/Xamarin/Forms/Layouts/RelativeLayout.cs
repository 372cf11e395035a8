// Stand-in for Xamarin.Forms.RelativeLayout and Constraint: children with their constraints (kept, never evaluated: nothing is drawn).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class RelativeLayout : Layout<View>
    {
        public static readonly BindableProperty XConstraintProperty = BindableProperty.CreateAttached("XConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty YConstraintProperty = BindableProperty.CreateAttached("YConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty WidthConstraintProperty = BindableProperty.CreateAttached("WidthConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty HeightConstraintProperty = BindableProperty.CreateAttached("HeightConstraint", typeof(Constraint), typeof(RelativeLayout), null);

        public RelativeLayout() : base(owner => new RelativeList(owner))
        {
        }

        public new IRelativeList<View> Children => (IRelativeList<View>)base.Children;

        public interface IRelativeList<T> : IList<T> where T : View
        {
            void Add(T view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null);
        }

        sealed class RelativeList : ElementCollection<View>, IRelativeList<View>
        {
            public RelativeList(Element owner) : base(owner)
            {
            }

            public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
            {
                view.SetValue(XConstraintProperty, xConstraint);
                view.SetValue(YConstraintProperty, yConstraint);
                view.SetValue(WidthConstraintProperty, widthConstraint);
                view.SetValue(HeightConstraintProperty, heightConstraint);
                base.Add(view);
            }
        }
    }

    public sealed class Constraint
    {
        Constraint()
        {
        }

        /// <summary>
        /// Only the null check uses the measure, which is not kept, so this constraint can never be
        /// evaluated; in Xamarin.Forms the constraint holds the function and calls it with the
        /// parent layout to place the child.
        /// </summary>
        public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) =>
            measure != null ? new Constraint() : throw new ArgumentNullException(nameof(measure));
    }
}
