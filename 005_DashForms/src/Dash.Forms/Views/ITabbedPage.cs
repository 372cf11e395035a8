/*
 * Exposes a page's current tab index as read-only.
 */
namespace Dash.Forms.Views
{
	public interface ITabbedPage
	{
		int SelectedIndex { get; }
	}
}
