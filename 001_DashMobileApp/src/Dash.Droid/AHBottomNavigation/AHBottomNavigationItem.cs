namespace Dash.Droid.AHBottomNavigation
{
    /// <summary>
    /// A tab of the <see cref="AHBottomNavigation"/>: its title and its icon.
    /// </summary>
    public class AHBottomNavigationItem
    {
        /// <summary>
        /// The text shown under the icon, when titles are visible.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The drawable resource id set as the tab's icon.
        /// </summary>
        public int DrawableRes { get; }

        public AHBottomNavigationItem(string title, int drawableRes)
        {
            Title = title;
            DrawableRes = drawableRes;
        }
    }
}
