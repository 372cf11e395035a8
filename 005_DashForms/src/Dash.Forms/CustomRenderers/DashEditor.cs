/*
 * Declares a sealed Editor subtype that adds no members.
 */
using Xamarin.Forms;

namespace Dash.Forms.CustomRenderers
{
    public sealed class DashEditor : Editor
    {
    }
}
