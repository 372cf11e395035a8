// Stand-in for Xamarin.Forms.RelativeLayout and Constraint: children with their constraints (kept; evaluated on demand).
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

        public static Constraint GetXConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(XConstraintProperty);

        public static Constraint GetYConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(YConstraintProperty);

        public static Constraint GetWidthConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(WidthConstraintProperty);

        public static Constraint GetHeightConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(HeightConstraintProperty);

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
        readonly Func<RelativeLayout, double> measure;

        Constraint(Func<RelativeLayout, double> measure)
        {
            this.measure = measure;
        }

        public static Constraint Constant(double size) => new Constraint(parent => size);

        public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) =>
            new Constraint(measure ?? throw new ArgumentNullException(nameof(measure)));

        public static Constraint RelativeToView(View view, Func<RelativeLayout, View, double> measure) =>
            new Constraint(parent => measure(parent, view));

        internal double Compute(RelativeLayout parent) => measure(parent);
    }
}
