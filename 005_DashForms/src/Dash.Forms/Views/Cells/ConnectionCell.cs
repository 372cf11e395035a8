using Dash.Forms.Views.Controls;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    /// <summary>
    /// A flight connection in the alternate flights list: departure and arrival times, stops, duration and details.
    /// </summary>
    public class ConnectionCell : ViewCell
    {
        public AlternateFlightView ViewDetail { get; }

        public ConnectionCell()
        {
            ViewDetail = new AlternateFlightView
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start
            };

            View = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                Spacing = 0,
                Children =
                {
                    ViewDetail
                }
            };
        }
    }
}
