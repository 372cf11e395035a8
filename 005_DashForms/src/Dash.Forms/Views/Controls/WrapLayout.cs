/*
 * Lays out children in lines that wrap, using one pass, Arrange, for both measuring and placing.
 * OnMeasure passes the constraints minus Padding to Arrange and adds the padding back to the
 * content size it returns. LayoutChildren runs the same pass for the final bounds and shifts each
 * child's region by the layout's x and y. Changing Orientation or Spacing invalidates the layout,
 * so both steps run again with the new values.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Dash.Forms.Views.Controls
{
    /// <summary>
    /// Places its children one after another in the direction of <see cref="Orientation"/>, <see cref="Spacing"/> apart,
    /// and starts a new row (or column) when the next child would not fit.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        /// <summary>
        /// Defaults to Vertical, so an unset layout stacks children top to bottom and wraps into a
        /// new column to the right.
        /// </summary>
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(WrapLayout), StackOrientation.Vertical, propertyChanged: OnArrangementChanged);

        /// <summary>
        /// Defaults to 6. The same value separates children within a line and separates consecutive
        /// lines.
        /// </summary>
        public static readonly BindableProperty SpacingProperty =
            BindableProperty.Create(nameof(Spacing), typeof(double), typeof(WrapLayout), 6d, propertyChanged: OnArrangementChanged);

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var padding = Padding;

            Arrange(widthConstraint - padding.HorizontalThickness, heightConstraint - padding.VerticalThickness, out var content);

            var size = new Size(content.Width + padding.HorizontalThickness, content.Height + padding.VerticalThickness);
            // The request and the minimum are the same size, so the layout never reports that it
            // could shrink below its arranged content.
            return new SizeRequest(size, size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Arrange runs again with the final size, so where lines break follows the given width
            // or height, not the one used in measuring.
            foreach (var region in Arrange(width, height, out _))
            {
                var bounds = region.Value;
                LayoutChildIntoBoundingRegion(region.Key, new Rectangle(x + bounds.X, y + bounds.Y, bounds.Width, bounds.Height));
            }
        }

        /// <summary>
        /// Works out where each visible child goes (margins included), relative to the content's top left corner.
        /// </summary>
        private IList<KeyValuePair<View, Rectangle>> Arrange(double width, double height, out Size contentSize)
        {
            var horizontal = Orientation == StackOrientation.Horizontal;
            // Horizontal lines wrap against the width and vertical lines against the height.
            var lineLimit = horizontal ? width : height;
            var spacing = Spacing;
            var regions = new List<KeyValuePair<View, Rectangle>>();

            double along = 0;
            double across = 0;
            double lineThickness = 0;
            double longestLine = 0;
            var lineHasChildren = false;

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                // Each child is measured against the whole content area, not the space left in its
                // line, and the request includes its margins.
                var request = child.Measure(width, height, MeasureFlags.IncludeMargins).Request;
                var childLength = horizontal ? request.Width : request.Height;
                var childThickness = horizontal ? request.Height : request.Width;

                // Wraps only when the line already holds a child, so a child longer than the limit
                // sits alone on its own line. Example: horizontal, limit 100, spacing 6, first
                // child 50×20: the second 50-long child needs 50+6+50=106 > 100, so it starts at
                // along 0, across 20+6=26.
                if (lineHasChildren && along + spacing + childLength > lineLimit)
                {
                    across += lineThickness + spacing;
                    along = 0;
                    lineThickness = 0;
                    lineHasChildren = false;
                }

                // Spacing goes only between children, never before the first child of a line.
                if (lineHasChildren)
                {
                    along += spacing;
                }

                regions.Add(new KeyValuePair<View, Rectangle>(
                    child,
                    horizontal
                        ? new Rectangle(along, across, childLength, childThickness)
                        : new Rectangle(across, along, childThickness, childLength)));

                along += childLength;
                lineThickness = Math.Max(lineThickness, childThickness);
                // Records the longest line's length, which becomes the content size along the
                // flow.
                longestLine = Math.Max(longestLine, along);
                lineHasChildren = true;
            }

            // across already covers every finished line plus its spacing, and the last line adds
            // its own thickness. With no visible child, both are 0 and the content is 0 by 0.
            var totalThickness = across + lineThickness;
            contentSize = horizontal ? new Size(longestLine, totalThickness) : new Size(totalThickness, longestLine);

            return regions;
        }

        private static void OnArrangementChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((WrapLayout)bindable).InvalidateLayout();
        }
    }
}
