/*
 * Routes a label effect to the platform effect with the id Dash.Effects.LabelAutoshrinkEffect. It
 * carries three settings: a minimum scale factor, a maximum line count and a tightening flag.
 */
namespace Dash.Forms.Effects
{
    public class LabelAutoshrinkEffect : ObservableRoutingEffect
    {
        private double _minimumScaleFactor;
        private int _maximumNumberOfLines;
        private bool _allowTightening;

        public LabelAutoshrinkEffect() : base("Dash.Effects.LabelAutoshrinkEffect")
        {
        }

        /// <summary>
        /// Each setter goes through SetProperty, which raises PropertyChanged only when the value
        /// changes.
        /// </summary>
        public double MinimumScaleFactor
        {
            get => _minimumScaleFactor;
            set => SetProperty(ref _minimumScaleFactor, value);
        }

        public int MaximumNumberOfLines
        {
            get => _maximumNumberOfLines;
            set => SetProperty(ref _maximumNumberOfLines, value);
        }

        public bool AllowTightening
        {
            get => _allowTightening;
            set => SetProperty(ref _allowTightening, value);
        }
    }
}
