/*
 * Floating action button with a checked state: each click flips Checked, and the state is merged
 * into the drawable state set so a state-list image can show a checked and an unchecked look.
 * SetImageResource keeps the image's constant state so that Toggle can install a fresh drawable
 * instance before flipping.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Android.Material.FloatingActionButton;

namespace Dash.Droid.DependencyServices
{
    public abstract class CheckableFab : FloatingActionButton, ICheckable
    {
        bool _checked;
        Drawable.ConstantState _imageState;

        protected CheckableFab(Context context) : base(context) { }

        static readonly int[] _checkedStateSet = { Android.Resource.Attribute.StateChecked };

        public override void SetImageResource(int resId)
        {
            base.SetImageResource(resId);

            // Null when there is no drawable or it has no constant state; Toggle then keeps the
            // current drawable.
            _imageState = Drawable?.GetConstantState();
        }
        
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public void Toggle()
        {
            JumpDrawablesToCurrentState();

            if (_imageState != null)
            {
                SetImageDrawable(_imageState.NewDrawable(Resources));
            }

            Checked = !Checked;
        }

        public bool Checked
        {
            get { return _checked; }
            set 
            {
                // Returning early on an unchanged value avoids a redundant drawable-state refresh.
                if (_checked == value) return;

                _checked = value;
                RefreshDrawableState();
            }
        }

        public override int[] OnCreateDrawableState(int extraSpace)
        {
            // Extra slots are reserved so that merging state_checked fits into the array returned
            // by the base call; for example, one extra slot holds the single checked attribute.
            var extra = extraSpace + (Checked ? _checkedStateSet.Length : 0);
            var drawableState = base.OnCreateDrawableState(extra);

            if (Checked)
            {
                MergeDrawableStates(drawableState, _checkedStateSet);
            }

            return drawableState;
        }
    }
}
