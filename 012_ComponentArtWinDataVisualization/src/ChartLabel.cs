/*
 * Places an element as a label next to an axis, spanning the device interval a data range maps to.
 * BuildVisual rebuilds the visual from scratch, optionally wrapping the child in a
 * VerticalContainer, and EmbedAndAdjustSize offsets and sizes it from the axis mapping; without a
 * mapping the element is added unsized.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Content given in markup becomes Child. A null RangeFrom or RangeTo is replaced by the axis's
    /// actual minimum or maximum and written back, so later rebuilds keep the first resolved
    /// values.
    /// </summary>
    [ContentProperty("Child")]
    public class ChartLabel : AxisChartAreaMember
    {
        public ChartLabel()
        {
            Orientation = ChartLabelOrientation.Horizontal;
        }

        public FrameworkElement Child { get; set; }
        public ChartLabelOrientation Orientation { get; set; }
        public object RangeFrom { get; set; }
        public object RangeTo { get; set; }

        #region Overrides
        public override void CreateVisual(object context)
        {
            BuildVisual();
        }

        internal override void BuildVisual()
        {
            Visual.Children.Clear();
            if (Orientation == ChartLabelOrientation.Horizontal)
            {
                Visual.Children.Add(EmbedAndAdjustSize(Child));
            }
            else
            {
                VerticalContainer vertical = new VerticalContainer();
                // Upwards is set only for Vertical; any other non-horizontal orientation gives a
                // container with Upwards false.
                vertical.Upwards = Orientation == ChartLabelOrientation.Vertical;
                // Detached first because an element can have only one visual parent.
                Utils.Detach(Child);
                vertical.Child = Child;
                Visual.Children.Add(EmbedAndAdjustSize(vertical));
            }
        }

        private FrameworkElement EmbedAndAdjustSize(FrameworkElement fe)
        {
            bool hasMappingInformation = AxisMapping != null;
            double from = 0;
            double to = 0;

            if (hasMappingInformation)
            {
                if (RangeFrom == null)
                {
                    RangeFrom = AxisMapping.ActualMinValue;
                }
                if (RangeTo == null)
                {
                    RangeTo = AxisMapping.ActualMaxValue;
                }
                // The inset is 0 for a bottom axis and 1 for any other position, and is passed to
                // both conversions.
                double inset = AxisStackPanel.Position == AxisPosition.Bottom ? 0 : 1;

                from = AxisMapping.Data2Device(RangeFrom, 0, inset);
                to = AxisMapping.Data2Device(RangeTo, 1, inset);
                StackPanel stackPanel = new StackPanel();
                stackPanel.Orientation = Orientation == ChartLabelOrientation.Horizontal ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical;
                // Empty spacer whose length is the smaller device coordinate, so the label starts
                // where the range starts. Example: from 40 and to 120 give a spacer of 40 and a
                // label of 80; a reversed pair gives the same result.
                Rectangle rectangle = new Rectangle();
                if (Orientation == ChartLabelOrientation.Horizontal)
                {
                    rectangle.Width = System.Math.Min(from, to);
                    fe.Width = System.Math.Abs(to - from);
                }
                else
                {
                    rectangle.Height = System.Math.Min(from, to);
                    fe.Height = System.Math.Abs(to - from);
                }
                if (!stackPanel.Children.Contains(rectangle))
                {
                    Utils.Detach(rectangle);
                    stackPanel.Children.Add(rectangle);
                }
                if (!stackPanel.Children.Contains(fe))
                {
                    Utils.Detach(fe);
                    stackPanel.Children.Add(fe);
                }
                return stackPanel;
            }
            else
            {
                return fe;
            }
        }
        #endregion Overrides
    }
}
