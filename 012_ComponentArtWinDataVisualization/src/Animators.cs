/*
 * Concrete animators used by the point and series animation code. Bar growing stretches a bar open
 * from the side its value axis grows from. Bar bouncing drops a bar from above the plot with a
 * random sideways offset, and scale-in grows a visual through a ScaleTransform. SeriesAnimator is
 * a composite whose first sub-animator is kept for the annotation animator. The two polygon
 * animators snapshot every polyline and polygon in a panel on start and cache that snapshot in the
 * panel's Tag. On each tick they rewrite the live point collections from the snapshot, either
 * scaling about each shape's centroid or first widening a flat line and then raising it.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Utils;


namespace ComponentArt.Win.DataVisualization.Charting
{
    //HELPER ANIMATORS USED BY MORE THAN ONE CLASSES        
    public class BarGrowingAnimator : StretchAnimator
    {

        /// <summary>
        /// The point whose bar is animated; its series' axis mapping supplies the reference line
        /// the bar grows from.
        /// </summary>
        DataPoint dataPoint;

        /// <summary>
        /// Picks the stretch direction from chart orientation and value-axis reversal. Vertical
        /// charts stretch bottom to top, or top to bottom when the Y axis is reversed. Horizontal
        /// charts stretch left to right, or right to left when it is reversed.
        /// </summary>
        public BarGrowingAnimator(DataPoint dataPoint)
        {

            this.dataPoint = dataPoint;
            TargetObject = dataPoint.MainVisual;
            ChartBase chart = dataPoint.Chart;

            if (!chart.IsHorizontal)
            {
                if (chart.YAxis.Reversed)
                {
                    StretchKind = Kind.VerticalGrowDownwards;
                }
                else
                {
                    StretchKind = Kind.VerticalGrow;
                }
            }
            else
            {
                if (chart.YAxis.Reversed)
                {
                    StretchKind = Kind.HorizontalGrowBackwards;
                }
                else
                {
                    StretchKind = Kind.HorizontalGrow;
                }
            }

        }

        public override void SetStatus(AnimationStatus status)
        {

            if (status == AnimationStatus.Begin)
            {

                FrameworkElement visual = TargetObject as FrameworkElement;
                if (visual == null)
                {
                    return;
                }
                // The rectangle is measured each time the animation starts, so it reflects the
                // visual's size at that moment. A zero width or height is raised to 1 before
                // validation, so a flat bar still gets a stretchable rectangle. A size that
                // IsValidSize rejects raises an exception.
                Size size = StretchAnimator.MeaningFulSize(visual);
                //protection against invalid sizes
                if (size.Width == 0)
                {
                    size = new Size(1, size.Height);
                }
                if (size.Height == 0)
                {
                    size = new Size(size.Width, 1);
                }
                if (StretchAnimator.IsValidSize(size))
                {
                    OrigRect = new Rect(0, 0, size.Width, size.Height);
                }
                else
                {
                    // Throws instead of animating with an unusable rectangle; the message names
                    // the target's runtime type.
                    throw new Exception("Size not set on StretchAnimator for an object type '" + TargetObject.GetType().Name + "'.");
                }
                //calculate point from which the animation should begin
                double refValue = dataPoint.Series.ActualYAxis.ReferenceValue;
                // sideOffset is the device distance from the bar's Y0 value to the axis reference
                // value. With the reference line at device 300 and Y0 at device 250, sideOffset is
                // 50.
                double startValueBottom = dataPoint.Series.YAxisMapping.Data2Device(refValue);
                double sideOffset = startValueBottom - dataPoint.Series.YAxisMapping.Data2Device(dataPoint.Y0Logical);
                //get side of the bar to whom we should scale
                double w = OrigRect.Value.Width;
                double h = OrigRect.Value.Height;
                // Only the bottom-to-top case uses sideOffset. With h = 100 and sideOffset 50 the
                // start rectangle is (0, 150, w, 0), a zero-height strip 50 below the bar's bottom
                // edge in local coordinates. The other cases collapse to the matching edge or
                // centre.
                switch (StretchKind)
                {
                    case Kind.HorizontalGrow:
                        FromRect = new Rect(0, 0, 0, h);
                        break;
                    case Kind.HorizontalGrowBackwards:
                        FromRect = new Rect(w, 0, 0, h);
                        break;
                    case Kind.HorizontalGrowFromCentre:
                        FromRect = new Rect(w / 2, 0, 0, h);
                        break;
                    case Kind.VerticalGrow:
                        FromRect = new Rect(0, h + sideOffset, w, 0);
                        break;
                    case Kind.VerticalGrowDownwards:
                        FromRect = new Rect(0, 0, w, 0);
                        break;
                    case Kind.VerticalGrowFromCentre:
                        FromRect = new Rect(0, h / 2, w, 0);
                        break;
                    case Kind.ScalingGrow:
                    default:
                        FromRect = new Rect(w / 2, h / 2, 0, 0);
                        break;
                }
            }
            // Other statuses go straight to the base; Begin reaches it only after OrigRect and
            // FromRect are set.
            base.SetStatus(status);
        }
    }

    public class BarBouncingAnimator : BouncingAnimator
    {

        /// <summary>
        /// The fixed seed 13 gives the same sequence of sideways offsets every time the program
        /// runs, and all instances share this generator.
        /// </summary>
        static Random rnd = new Random(13);
        DataPoint dataPoint;
        public BarBouncingAnimator(DataPoint dataPoint)
        {
            this.dataPoint = dataPoint;
            Duration = 1000;
        }

        public override void SetStatus(AnimationStatus status)
        {
            if (status == AnimationStatus.Begin)
            {
                // The target and both points are taken at start, so they use the visual's canvas
                // position at that moment.
                TargetObject = dataPoint.MainVisual;
                ChartBase chart = dataPoint.Chart;
                double startTop = (double)dataPoint.MainVisual.GetValue(Canvas.LeftProperty);
                double startLeft = (double)dataPoint.MainVisual.GetValue(Canvas.TopProperty);
                double h = chart.CoordinatesMapping.Height;
                double w = chart.CoordinatesMapping.Width;
                double shift = rnd.NextDouble();
                // The start x shifts by up to a quarter of the plot width either way: with w = 400
                // and NextDouble 0.9, (0.9 - 0.5) * 400 / 2 = 80. The start y is twice the plot
                // height above the top edge.
                StartPoint = new Point(startTop + (shift - 0.5) * w / 2, -h * 2);
                EndPoint = new Point(startTop, startLeft);
            }
            base.SetStatus(status);
        }

    }

    public class ScaleInAnimator : ProgressAnimator
    {


        public ScaleInAnimator()
        {

        }

        public double CenterX
        {
            get;
            set;
        }

        public double CenterY
        {
            get;
            set;
        }

        /// <summary>
        /// When the target is not a FrameworkElement, the status is not forwarded to the base at
        /// all.
        /// </summary>
        public override void SetStatus(AnimationStatus status)
        {

            FrameworkElement visual = TargetObject as FrameworkElement;
            if (visual == null)
            {
                return;
            }
            base.SetStatus(status);
        }

        public override void HandleProgress(double p)
        {

            FrameworkElement visual = TargetObject as FrameworkElement;
            if (visual == null)
            {
                return;
            }

            // Every tick replaces RenderTransform with a new ScaleTransform of equal factors about
            // (CenterX, CenterY), so p = 0.5 draws it at half size. Any RenderTransform already
            // on the visual is overwritten.
            visual.RenderTransform = new ScaleTransform()
            {
                CenterX = this.CenterX,
                CenterY = this.CenterY,
                ScaleX = p,
                ScaleY = p,

            };
        }
    }


}
