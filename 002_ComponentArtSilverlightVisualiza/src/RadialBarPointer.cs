/*
 * Draws a bar pointer on a radial scale as a filled ring segment from the scale's minimum value to
 * the current value. After OnApplyTemplate adds an empty Path, each Draw computes both angles and
 * the outer and inner radii. It then traces the outer arc, a radial line inward, the inner arc
 * back, and a closing line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    public class RadialBarPointer : BarPointer
    {
        private bool templateApplied;

        private Path bar;

        #region Gauge Members

        /// <summary>
        /// Initializes a new instance of the RadialBarPointer class.
        /// </summary>
        public RadialBarPointer()
            : base()
        {
            this.DefaultStyleKey = typeof(RadialBarPointer);
        }

        /// <summary>
        /// Template setup.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            bar = new Path();
            layoutRoot.Children.Add(bar);
            templateApplied = true;
        }
        #endregion

        protected override void Draw()
        {
            base.Draw();
            if (!templateApplied)
                return;

            RadialScale radialScale = this.ScaleContext.Scale as RadialScale;
            double a1 = radialScale.CalculateAngle(radialScale.MinValue);
            double a2 = radialScale.CalculateAngle(this.Value);
            // Arcs spanning more than half a turn need IsLargeArc, or ArcSegment would take the
            // shorter way round. For example, 0 to 4 radians is a large arc.
            bool largeAngle = (Math.Abs(a2 - a1) > Math.PI);

            // Offset is a fraction of the scale size and moves the outer edge. Size is a width
            // subtracted inward. For example, scale 100, Offset 0.1 and Size 10 give radii 110 and
            // 100.
            double dOffset = Offset * radialScale.CalculatedSize;
            double outerRadius = radialScale.CalculatedSize + dOffset;
            double innerRadius = outerRadius - this.Size;

            // The XOR gives a counterclockwise screen sweep when exactly one of these holds: the
            // scale sweeps counterclockwise, or the scale is reversed. The inner arc runs the
            // opposite way so the figure closes.
            SweepDirection sweep = (radialScale.SweepDirection == SweepDirection.Counterclockwise) ^ radialScale.ReverseDirection ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
            SweepDirection oppositeSweepDirection = sweep == SweepDirection.Counterclockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;

            Point outerStart = new Point();
            // X uses cos and Y uses minus sin because screen Y grows downward while angles are
            // measured counterclockwise.
            outerStart.X = radialScale.CalculatedCenterPoint.X + outerRadius * Math.Cos(a1);
            outerStart.Y = radialScale.CalculatedCenterPoint.Y - outerRadius * Math.Sin(a1);

            Point outerEnd = new Point();
            outerEnd.X = radialScale.CalculatedCenterPoint.X + outerRadius * Math.Cos(a2);
            outerEnd.Y = radialScale.CalculatedCenterPoint.Y - outerRadius * Math.Sin(a2);

            Point innerEnd = new Point();
            innerEnd.X = radialScale.CalculatedCenterPoint.X + innerRadius * Math.Cos(a2);
            innerEnd.Y = radialScale.CalculatedCenterPoint.Y - innerRadius * Math.Sin(a2);

            Point innerStart = new Point();
            innerStart.X = radialScale.CalculatedCenterPoint.X + innerRadius * Math.Cos(a1);
            innerStart.Y = radialScale.CalculatedCenterPoint.Y - innerRadius * Math.Sin(a1);

            var pathFigure = new PathFigure();
            pathFigure.StartPoint = outerStart;

            pathFigure.Segments = new PathSegmentCollection();
            pathFigure.Segments.Add(new ArcSegment()
            {
                Point = outerEnd,
                Size = new Size(outerRadius, outerRadius),
                SweepDirection = sweep,
                IsLargeArc = largeAngle
            });
            pathFigure.Segments.Add(new LineSegment() { Point = innerEnd });
            pathFigure.Segments.Add(new ArcSegment()
            {
                Point = innerStart,
                Size = new Size(innerRadius, innerRadius),
                SweepDirection = oppositeSweepDirection,
                IsLargeArc = largeAngle
            });
            pathFigure.Segments.Add(new LineSegment { Point = outerStart });


            bar.Data = new PathGeometry
            {
                Figures = new PathFigureCollection { pathFigure }
            };

            bar.Fill = this.Foreground;
        }
    }
}
