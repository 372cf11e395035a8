/*
 * Routes a label effect to Dash.Effects.LabelMultilineEffect and carries a line count whose
 * changes raise PropertyChanged.
 */
namespace Dash.Forms.Effects
{
    public class LabelMultilineEffect : ObservableRoutingEffect
    {
        private int _lines;

        public LabelMultilineEffect() : base("Dash.Effects.LabelMultilineEffect")
        {
        }

        public int Lines
        {
            get => _lines;
            set => SetProperty(ref _lines, value);
        }
    }
}
