/*
 * Stacks the annotation visuals of all axes placed on one side of the chart. Render gathers those
 * axes, sets which of them show a narrow visual, and fills Children with each axis's annotation
 * visual. Measure and arrange then stack the children: top to bottom for top and bottom axes, and
 * left to right for left and right axes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Silverlight.Visualization.Data;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class AxisAnnotationChartArea : Panel
    {
        
        public AxisAnnotationChartArea()
        {
        }

        internal Chart Chart { get; set; }
        internal AxisPosition AxisPosition { get; set; }

        FrameworkElement this[int i]
        {
            get
            {
                // A child that is not a FrameworkElement comes back as null.
                return Children[i] as FrameworkElement;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (Children.Count == 0)
                return new Size(0, 0);
            bool horizontal = AxisPosition == AxisPosition.Bottom || AxisPosition == AxisPosition.Top;
            double w = 0;
            double h = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                // Clearing any explicit Width and Height lets each child report its content size.
                this[i].Width = double.NaN;
                this[i].Height = double.NaN;
                this[i].Measure(availableSize);
                Size childSize = this[i].DesiredSize;
                // Along a horizontal axis, heights add up and width takes the maximum: two levels
                // of 400 by 30 and 380 by 20 measure as 400 by 50.
                if (horizontal)
                {
                    h += childSize.Height;
                    w = Math.Max(w, childSize.Width);
                }
                else
                {
                    w += childSize.Width;
                    h = Math.Max(h, childSize.Height);
                }
            }
            // The panel fixes its own Width and Height to the measured total.
            Width = w;
            Height = h;
            return new Size(w, h);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = AxisPosition == AxisPosition.Bottom || AxisPosition == AxisPosition.Top;
            // For horizontal sides minx starts at the full width, so the returned size is the full
            // width by the stacked height. Vertical sides mirror this.
            double minx = horizontal ? finalSize.Width : 0;
            double miny = horizontal ? 0 : finalSize.Height;
            
            Rect childRect = new Rect(0, 0, 0, 0);
            for (int i = 0; i < Children.Count; i++)
            {
                Size childSize = this[i].MeaningFulSize();
                if (horizontal)
                {
                    // Each child gets the full length of the side and its own thickness, offset by
                    // the running total of the children before it.
                    childRect = new Rect(0, miny, finalSize.Width, childSize.Height);
                    this[i].SetValue(Canvas.TopProperty, miny);
                    miny += childSize.Height;
                }
                else
                {
                    childRect = new Rect(minx, 0, childSize.Width, finalSize.Height);
                    this[i].SetValue(Canvas.LeftProperty, minx);
                    minx += childSize.Width;
                }
                this[i].Arrange(childRect);
            }
            return new Size(minx, miny);
        }

        internal void Render()
        {
            // For top and bottom sides each visual is inserted at the front, so Children holds the
            // axes in reverse order.
            bool reversed = AxisPosition == AxisPosition.Bottom || AxisPosition == AxisPosition.Top;
            CoordinateSystem cs = Chart.Coordinates;
            AxisCollection allAxes = cs.OwningChart.GetAllAxes();
            AxisCollection axes = new AxisCollection();
            Children.Clear();
            // The first axis on a side always gets false. Later axes get true once any earlier
            // axis on the same side has visible labels.
            bool showNarrowAxis = false;
            foreach (Axis axis in allAxes)
                if (axis.Position == AxisPosition)
                {
                    axis.ShowNarrowAxisVisual = showNarrowAxis;
                    axes.Add(axis);
                    showNarrowAxis = showNarrowAxis || axis.LabelsVisible;
                }
            foreach (Axis axis in axes)
            {
                // The current visual is detached before ActualAnnotation.Visual is added here.
                if (axis.Annotation != null)
                    axis.Annotation.DetachCurrentVisual();
                AxisAnnotationVisual visual = axis.ActualAnnotation.Visual;
                if (reversed)
                    Children.Insert(0, visual);
                else
                    Children.Add(visual);
            }
        }
    }
}
