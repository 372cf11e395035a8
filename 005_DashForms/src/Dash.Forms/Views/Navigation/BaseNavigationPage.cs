/*
 * Wraps a starting page in a navigation page whose bar uses the app's primary colour with white
 * text.
 */
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Navigation
{
    public class BaseNavigationPage : NavigationPage
    {
        public BaseNavigationPage(Page page)
            : base(page)
        {
            BarBackgroundColor = Styles.PrimaryColor;
            BarTextColor = Color.White;
        }
    }
}
