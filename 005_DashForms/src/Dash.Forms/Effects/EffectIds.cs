/*
 * Each identifier is the resolution group name, a dot and the effect class name, for example
 * Dash.Effects.LabelMultilineEffect.
 */
namespace Dash.Forms.Effects
{
	public static class EffectIds
	{
		public const string EffectsResolutionGroupName = "Dash.Effects";
		public const string LabelMultiline = EffectsResolutionGroupName + "." + nameof(LabelMultilineEffect);
		public const string LabelAutoshrink = EffectsResolutionGroupName + "." + nameof(LabelAutoshrinkEffect);
		public const string LinkedLabel = EffectsResolutionGroupName + "." + nameof(LinkedLabelEffect);
	}
}
