/*
 * Shows a progress overlay with text and hides it again.
 */
namespace Dash.Forms.DependencyServices
{
	public interface IHudService
	{
		void ShowHud(string progressText);

		void HideHud();
	}
}
