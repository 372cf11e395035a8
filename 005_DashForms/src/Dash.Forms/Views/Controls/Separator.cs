/*
 * A box view that takes the shared separator style and has 5 units of top margin.
 */
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Controls
{
    public class Separator : BoxView
    {
        public Separator()
        {
            this.Margin = new Thickness(0, 5, 0, 0);
            this.Style = Styles.LightGrayHorizontalSeparator;
        }
    }
}
