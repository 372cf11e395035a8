/*
 * Routes a label effect to Dash.Effects.LinkedLabelEffect; it has no settings of its own.
 */
namespace Dash.Forms.Effects
{
    public class LinkedLabelEffect : ObservableRoutingEffect
    {
        public LinkedLabelEffect() : base("Dash.Effects.LinkedLabelEffect")
        {
        }
    }
}
