/*
 * Builds the iOS tab bar with five tabs, added in the order my trip, all trips, alerts, news and
 * more. Each tab is a BaseNavigationPage wrapped around a NavBarIosContentPage, which in turn
 * wraps one section page.
 */
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Forms.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;

namespace Dash.Forms.Views.Navigation
{
    public class IosTabbedPage : BaseTabbedPage
    {
        public IosTabbedPage()
        {
            // The iOS safe-area setting keeps tab content clear of system areas such as the status
            // bar and home indicator.
            this.On<iOS>().SetUseSafeArea(true);
            // Every tab starts with its "_off" icon image and a title taken from the localized
            // strings.
            var mytrip = new BaseNavigationPage(new NavBarIosContentPage(new MyTripPage() )){ IconImageSource = ImageSource.FromFile("ic_tabgroup_mytrip_off.png"), Title = LocalizedStrings.MyTrip };
            var alltrips = new BaseNavigationPage(new NavBarIosContentPage(new AllTripsPage() )){IconImageSource = ImageSource.FromFile("ic_tabgroup_trips_off.png"), Title = LocalizedStrings.AllTrips };
            var alerts = new BaseNavigationPage(new NavBarIosContentPage(new AlertsPage())){IconImageSource = ImageSource.FromFile("ic_tabgroup_alerts_off.png"), Title = LocalizedStrings.Alerts };
            var news = new BaseNavigationPage(new NavBarIosContentPage(new NewsPage())){IconImageSource = ImageSource.FromFile("ic_tabgroup_news_off.png"), Title = LocalizedStrings.News };
            var more = new BaseNavigationPage(new NavBarIosContentPage(new MorePage()))
            {
                IconImageSource = ImageSource.FromFile("ic_tabgroup_more_off.png"),
                Title = LocalizedStrings.More
            };
            Children.Add(mytrip);
            Children.Add(alltrips);
            Children.Add(alerts);
            Children.Add(news);
            Children.Add(more);
        }

        public double TabHeight { get; set; }


        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            Navigation?.NavigationStack?.ToList()?.Clear();
        }
    }
}
