/*
 * A Panel that lays children out in rows and starts a new row when the next child would overflow.
 * MeasureOverride measures every child with the full available size, takes the narrowest
 * ActualWidth among its ancestors (or else the available width) as the row width, and reports the
 * widest row and the summed row heights; it always wraps horizontally. ArrangeOverride then places
 * children at their desired sizes, wrapping along X or Y according to Orientation and against
 * finalSize. Changing Orientation only invalidates arrange.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class WrapPanel : Panel
    {
        public WrapPanel()
        {
            this.Orientation = System.Windows.Controls.Orientation.Horizontal;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement element in this.Children)
            {
                // Each child is measured against the panel's whole available size rather than a
                // row's leftover, so its DesiredSize does not depend on where it lands.
                element.Measure(new Size(availableSize.Width, availableSize.Height));
            }
            FrameworkElement parentWithWidth;
            double actualwidth = double.MaxValue;
            // Walks up the parent chain and keeps the smallest ActualWidth found, so rows wrap to
            // fit the narrowest ancestor.
            for (parentWithWidth = Parent as FrameworkElement; parentWithWidth != null; parentWithWidth = parentWithWidth.Parent as FrameworkElement)
            {
                if (!double.IsNaN(parentWithWidth.ActualWidth) && parentWithWidth.ActualWidth < actualwidth)
                {
                    actualwidth = parentWithWidth.ActualWidth;
                }
            }
            // Falls back to the available width only when no ancestor supplied one; with no
            // ancestor and an infinite width, the row width stays double.MaxValue.
            if (actualwidth == double.MaxValue && !double.IsInfinity(availableSize.Width))
            {
                actualwidth = availableSize.Width;
            }
            // Greedy wrap: a child after the first of a row starts a new row when it no longer fits
            // in the remaining width.
            // max keeps the smallest leftover, so the reported width is the widest row. Example:
            // width 100 and children 40, 40, 40 give rows of 80 and 40, max 20, width 80, two
            // rows.
            int stackCount = 1;
            double rowWidth = actualwidth;
            double max = actualwidth;
            double rowHeight = 0.0;
            double totalHeight = 0.0;
            foreach (UIElement element in this.Children)
            {
                // The second check means the row already holds a child, so a child wider than the
                // whole row is placed alone instead of opening an empty row.
                if (actualwidth - element.DesiredSize.Width < 0 && actualwidth < rowWidth)
                {
                    if (actualwidth < max)
                    {
                        max = actualwidth;
                    }
                    stackCount++;
                    totalHeight += rowHeight;
                    rowHeight = 0.0;
                    actualwidth = rowWidth;
                }
                actualwidth -= element.DesiredSize.Width;
                rowHeight = Math.Max(rowHeight, element.DesiredSize.Height);
            }
            totalHeight += rowHeight;
            if (actualwidth < max)
            {
                max = actualwidth;
            }
            actualwidth = rowWidth - max;
            // With no children nothing is subtracted, so max equals rowWidth and the result is
            // zero wide and 10 tall.
            if (this.Children == null || this.Children.Count == 0)
            {
                return new Size(actualwidth, 10);
            }
            else
            {
                // Height is the sum of the tallest child of each row.
                return new Size(actualwidth, totalHeight);
            }
        }

        /// <summary>
        /// Rows can break differently here than in MeasureOverride, because this pass tests against
        /// finalSize rather than the ancestor-derived width.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Point currentLocation = new Point(0.0, 0.0);
            int nextChildIndex = 0;
            if (this.Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                double largest = 0.0;
                foreach (UIElement element in this.Children)
                {
                    element.Arrange(new Rect(currentLocation, new Point(currentLocation.X + element.DesiredSize.Width, currentLocation.Y + element.DesiredSize.Height)));
                    if (element.DesiredSize.Height > largest)
                    {
                        largest = element.DesiredSize.Height;
                    }
                    currentLocation.X += element.DesiredSize.Width;
                    nextChildIndex++;
                    if (nextChildIndex < this.Children.Count)
                    {
                        // Looks ahead at the next child: if it would cross the right edge, X
                        // resets and Y moves down by the tallest child of the row just finished.
                        if (currentLocation.X + this.Children[nextChildIndex].DesiredSize.Width > finalSize.Width)
                        {
                            currentLocation.X = 0;
                            currentLocation.Y += largest;
                            largest = 0.0;
                        }
                    }
                }
            }
            else
            {
                // Mirrors the horizontal case: columns fill downward and wrap to a new column
                // offset by the widest child of the previous one.
                double largest = 0.0;
                foreach (UIElement element in this.Children)
                {
                    element.Arrange(new Rect(currentLocation, new Point(currentLocation.X + element.DesiredSize.Width, currentLocation.Y + element.DesiredSize.Height)));
                    if (element.DesiredSize.Width > largest)
                    {
                        largest = element.DesiredSize.Width;
                    }
                    currentLocation.Y += element.DesiredSize.Height;
                    nextChildIndex++;
                    if (nextChildIndex < this.Children.Count)
                    {
                        if (currentLocation.Y + this.Children[nextChildIndex].DesiredSize.Height > finalSize.Height)
                        {
                            currentLocation.Y = 0;
                            currentLocation.X += largest;
                            largest = 0.0;
                        }
                    }
                }

            }

            // The reported size comes from the base Panel arrange, not from the extents just laid
            // out.
            return base.ArrangeOverride(finalSize);
        }

        public System.Windows.Controls.Orientation Orientation
        {
            get { return (System.Windows.Controls.Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty =
                DependencyProperty.Register(
                        "Orientation",
                        typeof(System.Windows.Controls.Orientation),
                        typeof(WrapPanel),
                        new PropertyMetadata(new PropertyChangedCallback(OnOrientationPropertyChanged)));

        /// <summary>
        /// Values other than Horizontal and Vertical, such as an out-of-range integer cast to
        /// Orientation, throw; valid changes only request a new arrange, which is enough because
        /// MeasureOverride ignores Orientation.
        /// </summary>
        private static void OnOrientationPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            WrapPanel wp = dpObj as WrapPanel;
            System.Windows.Controls.Orientation orientation = (Orientation)change.NewValue;

            if (wp != null)
            {
                if (orientation != System.Windows.Controls.Orientation.Horizontal && orientation != System.Windows.Controls.Orientation.Vertical)
                {
                    throw new NotImplementedException();
                }

                wp.OnOrientationChanged(new RoutedEventArgs());
            }
        }


        internal void OnOrientationChanged(RoutedEventArgs e)
        {
            this.InvalidateArrange();
        }

    }

}
