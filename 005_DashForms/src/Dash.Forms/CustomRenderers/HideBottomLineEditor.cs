using Xamarin.Forms;

namespace Dash.Forms.CustomRenderers
{
	/// <summary>
	/// Adds no behaviour; a separate type lets platform code single it out.
	/// </summary>
	public class HideBottomLineEditor : Editor
	{
		public HideBottomLineEditor()
		{
		}
	}
}
