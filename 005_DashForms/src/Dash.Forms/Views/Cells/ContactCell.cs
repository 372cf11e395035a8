/*
 * Stacks three labels on a white row: a bold title, a link-coloured number and small gray hours.
 * The cell binds nothing itself, so callers fill the exposed labels.
 */
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    /// <summary>
    /// A travel advisor phone number: its title, the number and the hours it is answered.
    /// </summary>
    public class ContactCell : ViewCell
    {
        public Label TitleLbl { get; }

        public Label PhoneLbl { get; }

        public Label HoursLbl { get; }

        public ContactCell()
        {
            // A long title is cut at the end on one line instead of wrapping.
            TitleLbl = new Label
            {
                Style = Styles.BlackSmallBoldLabelStyle,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // This label is only coloured like a link and has no tap handling here.
            PhoneLbl = new Label
            {
                Style = Styles.BlackSmallLabelStyle,
                TextColor = Styles.LinkColor
            };

            // The micro font and gray text set the hours apart from the number above them.
            HoursLbl = new Label
            {
                TextColor = Styles.GrayTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily
            };

            View = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Spacing = 3,
                Padding = new Thickness(15, 10),
                Children =
                {
                    TitleLbl,
                    PhoneLbl,
                    HoursLbl
                }
            };
        }
    }
}
