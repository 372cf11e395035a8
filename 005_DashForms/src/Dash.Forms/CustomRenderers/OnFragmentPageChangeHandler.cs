/*
 * Callback signature that receives the index of the tab page being shown.
 */
namespace Dash.Forms.CustomRenderers
{
	public delegate void OnFragmentPageChangeHandler(int indexView);
}
