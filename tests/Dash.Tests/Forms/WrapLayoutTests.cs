/*
 * Checks WrapLayout placement: children are placed in rows or columns with Spacing between them,
 * wrap to a new row or column when the next one would overflow, and hidden children take no space.
 */
using Dash.Forms.Views.Controls;
using Xamarin.Forms;
using Xunit;

namespace Dash.Tests.Forms
{
    public class WrapLayoutTests
    {
        private static WrapLayout Wrap(StackOrientation orientation)
        {
            var layout = new WrapLayout { Orientation = orientation, Spacing = 6 };
            for (var i = 0; i < 3; i++)
            {
                layout.Children.Add(new BoxView { WidthRequest = 60, HeightRequest = 20 });
            }

            // The hidden child goes in at index 1, so the visible children are at indexes 0, 2 and
            // 3.
            layout.Children.Insert(1, new BoxView { WidthRequest = 60, HeightRequest = 20, IsVisible = false });
            return layout;
        }

        [Fact]
        public void ChildrenThatDoNotFitGoToTheNextRowOrColumn()
        {
            var rows = Wrap(StackOrientation.Horizontal);
            rows.Layout(new Rectangle(0, 0, 150, 100));

            Assert.Equal(new Rectangle(0, 0, 60, 20), rows.Children[0].Bounds);
            // In a row 150 wide, 60 + 6 + 60 = 126 fits, but a third child would need 192, so
            // child 3 starts the second row at y = 20 + 6 = 26.
            Assert.Equal(new Rectangle(66, 0, 60, 20), rows.Children[2].Bounds);
            Assert.Equal(new Rectangle(0, 26, 60, 20), rows.Children[3].Bounds);
            Assert.Equal(new Size(126, 46), rows.Measure(150, double.PositiveInfinity).Request);

            var columns = Wrap(StackOrientation.Vertical);
            columns.Layout(new Rectangle(0, 0, 200, 50));

            Assert.Equal(new Rectangle(0, 26, 60, 20), columns.Children[2].Bounds);
            // In a column 50 high, 20 + 6 + 20 = 46 fits, so the third visible child wraps to a
            // second column at x = 66.
            Assert.Equal(new Rectangle(66, 0, 60, 20), columns.Children[3].Bounds);
        }
    }
}
