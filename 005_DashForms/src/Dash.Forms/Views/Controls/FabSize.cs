// ReSharper disable once CheckNamespace
namespace Dash.Forms.Views.Controls
{
	/// <summary>
	/// Floating action button size; Normal is the default value 0.
	/// </summary>
	public enum FabSize
	{
		Normal,
		Mini
	}
}
