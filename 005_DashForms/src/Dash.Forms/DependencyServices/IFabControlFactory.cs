/*
 * Abstraction for building a floating action button inside a layout, at a position, with optional
 * size and open/close icons.
 */
using Dash.Forms.Views.Controls;
using Xamarin.Forms;

namespace Dash.Forms.DependencyServices
{
	public interface IFabControlFactory
	{
		IFabControl BuildFloatingActionButton(
			Layout<View> mainLayout,
			FloatingButtonScreen contextActionsView,
			System.EventHandler clickHandler,
			float x,
			float y,
			float? width,
			float? height,
			string openIcon,
			string closeIcon,
			AbsoluteLayoutFlags flags);
	}
}
