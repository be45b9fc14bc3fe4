/*
 * Wraps one axis label: the constructor formats the coordinate's text, builds either a template
 * visual or a TextBlock, gives it an AxisAnnotationContext as data context and measures it. Rotate
 * applies a render rotation and transforms four reference points, the midpoints of the label's
 * edges. GetEnclosingRect, OccupiedAxisWidth and the Move methods use these points to size the
 * label and anchor it beside an axis point. Rotate must run before GetEnclosingRect or the Move
 * methods, since until then the rotated points all sit at the origin.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// An utility class used for label management when generating axis annotations
    /// </summary>
    internal class AxisCoordinateLabel
    {
        private Coordinate coordinate;
        /// <summary>
        /// Midpoints of the top, right, bottom and left edges of the unrotated label, in that
        /// order.
        /// </summary>
        private Point[] mainPoints;
        private Point[] mainPointsRotated;
        private double angleDegrees;

        public AxisCoordinateLabel(Coordinate coordinate, AxisCoordinates labels)
            : this(coordinate, labels, null)
        {
        }

        public AxisCoordinateLabel(Coordinate coordinate, AxisCoordinates labels, Canvas canvas)
        {
            this.coordinate = coordinate;

            Visual = null;

            // Scale is copied onto the coordinate only when it was explicitly set on the label
            // settings.
            if (Utils.IsSet(AxisCoordinates.ScaleProperty, labels))
            {
                coordinate.Scale = labels.Scale;
            }

            string GetText = coordinate.Text; 

            string formattingString = labels.FormattingString;
            // A formatting string of "g" in any letter case is treated as empty, so the default
            // coordinate text is kept; ToLower requires FormattingString to be non-null.
            if (formattingString.ToLower() == "g")
            {
                formattingString = "";
            }

            if (labels.LabelValueConverter != null)
            {
                // The converter receives the original FormattingString, "g" included, and the
                // culture derived from the chart's Language.
                GetText = (string)labels.LabelValueConverter.Convert(coordinate.Value, typeof(string), labels.FormattingString, Utils.GetCulture(labels.Chart.Language));
            }
            else
            {
                if (!string.IsNullOrEmpty(formattingString))
                {
                    GetText = coordinate.GetText(formattingString);
                }
            }

            // Instantiate either a DataTemplate or a text block.

            if (labels.Template != null)
            {
                // A template visual does not use the computed text; it gets its content from the
                // data context set below.
                Visual = labels.Template.LoadContent() as FrameworkElement;
            }
            else
            {
                TextBlock tb = new TextBlock();
                this.Visual = tb;
                tb.Text = GetText;
                tb.Foreground = labels.ActualFontBrush;
                tb.FontFamily = labels.FontFamily;
                tb.FontSize = labels.FontSize;
                tb.FontWeight = labels.FontWeight;
                tb.FontStyle = labels.FontStyle;

            }

            AxisAnnotationContext ctx = AxisAnnotationContext.CreateContext(coordinate, labels, labels.LabelValueConverter, ComponentArt.Win.DataVisualization.Charting.Utils.GetCulture(labels.Chart.Language));
            // The context gets the adjusted formatting string, so ctx.Text also treats "g" as no
            // formatting.
            ctx.SetFormattingString(formattingString);
            Visual.DataContext = ctx;

            if (canvas != null)
            {
                // With a canvas, the visual joins it before measuring; either way it is measured
                // against 1000 by 1000, so its measured size never exceeds that.
                canvas.Children.Add(Visual);
                Visual.UpdateLayout();
                Visual.Measure(new Size(1000, 1000));
                NativeSize = Utils.MeaningFulSize(Visual);
            }
            else
            {
                Visual.Measure(new Size(1000, 1000));
                NativeSize = Utils.MeaningFulSize(Visual);
            }

            // main rectangle points, normal and rotated
            mainPoints = new Point[] {
                                         new Point(NativeSize.Width / 2,0),
                                         new Point(NativeSize.Width,NativeSize.Height / 2),
                                         new Point(NativeSize.Width / 2,NativeSize.Height),
                                         new Point(0,NativeSize.Height / 2)
                                     };
            mainPointsRotated = new Point[mainPoints.Length];
        }

        /// <summary>
        /// Computes the maximum occupied width on the corresponding axis (width or length) on rotated layout.
        /// </summary>
        /// <param name="axisIsHorizontal">True for horizontal (width) axis and False for vertical (length) axis</param>
        public double OccupiedAxisWidth(bool axisIsHorizontal)
        {
            // Returns how much of the axis direction the rotated label spans, taking the smaller
            // of the limits set by its height and its width. Example: an 80 by 20 label at 45
            // degrees on a horizontal axis gives sin and cos of about 0.707, so min(20/0.707,
            // 80/0.707) is about 28.3. At 0 degrees on a horizontal axis sin is exactly 0 and the
            // width is returned. A vertical axis adds 90 degrees, so at 0 degrees it gives
            // min(20/1, 80/nearly 0), which is the height.
            double angleRad;
            double width = NativeSize.Width;
            double height = NativeSize.Height;

            if (axisIsHorizontal)
                angleRad = angleDegrees * Math.PI / 180;
            else
                angleRad = (angleDegrees + 90) * Math.PI / 180;

            double yPrimeMaxAbs = Math.Abs(Math.Cos(angleRad));
            double xPrimeMaxAbs = Math.Abs(Math.Sin(angleRad));

            if (xPrimeMaxAbs == 0)
                return width;
            else if (yPrimeMaxAbs == 0)
                return height;
            else
                return Math.Min(height / xPrimeMaxAbs, width / yPrimeMaxAbs);
        }

        /// <summary>
        /// Gets the visual associated to this text block
        /// </summary>
        public FrameworkElement Visual { get; private set; }

        /// <summary>
        /// Unrotated size from measuring; rotation does not change it.
        /// </summary>
        public Size NativeSize { get; private set; }

        /// <summary>
        /// Issues rotation for the text block
        /// </summary>
        /// <param name="angleDegrees">An angle in degrees </param>
        public void Rotate(double angleDegrees)
        {
            // The angle is stored for OccupiedAxisWidth. The rotation is about the element's
            // top-left corner, and the reference points go through the same transform so they
            // match where the visual is drawn. A RenderTransform does not change the layout size.
            this.angleDegrees = angleDegrees;
            RotateTransform rt = new RotateTransform();
            rt.Angle = angleDegrees;
            Visual.RenderTransform = rt;
            // rotate all points
            for (int i = 0; i < mainPoints.Length; ++i)
                mainPointsRotated[i] = rt.Transform(mainPoints[i]);
        }

        /// <summary>
        /// Returns a bounding rectangle that encloses the text block post layout adjustment
        /// </summary>
        public Rect GetEnclosingRect()
        {
            // The bounds span the four rotated edge midpoints, not the corners. Example: an
            // unrotated 80 by 20 label has points (40,0), (80,10), (40,20) and (0,10), giving a
            // rect at 0,0 of size 80 by 20.
            double left = double.MaxValue;
            double right = double.MinValue;
            double top = double.MaxValue;
            double bottom = double.MinValue;
            foreach (Point pt in mainPointsRotated)
            {
                left = Math.Min(left, pt.X);
                right = Math.Max(right, pt.X);
                top = Math.Min(top, pt.Y);
                bottom = Math.Max(bottom, pt.Y);
            }

            return new Rect() { X = left, Y = top, Width = (right - left), Height = (bottom - top) };
        }

        public void MoveToTheLeftOf(Point p)
        {
            // find point closest to the right
            Point reference = mainPointsRotated[0];
            // The reference point with the largest X is placed exactly on p, so the label sits to
            // its left; on ties the earliest point is kept because the comparison is strict.
            for (int i = 1; i < mainPoints.Length; ++i)
                if (mainPointsRotated[i].X > reference.X)
                    reference = mainPointsRotated[i];

            double x = p.X - reference.X;
            double y = p.Y - reference.Y;
            // The position is set only when both offsets are finite numbers; otherwise the visual
            // keeps its previous Canvas position.
            if (!Double.IsNaN(x) && !Double.IsInfinity(x) &&
                !Double.IsNaN(y) && !Double.IsInfinity(y))
            {
                Visual.SetValue(Canvas.LeftProperty, p.X - reference.X);
                Visual.SetValue(Canvas.TopProperty, p.Y - reference.Y);
            }
        }

        public void MoveToTheRightOf(Point p)
        {
            // find point closest to the left
            Point reference = mainPointsRotated[0];
            // The point with the smallest X is placed on p, so the label extends to the right of
            // p.
            for (int i = 1; i < mainPoints.Length; ++i)
                if (mainPointsRotated[i].X < reference.X)
                    reference = mainPointsRotated[i];

            Visual.SetValue(Canvas.LeftProperty, p.X - reference.X);
            Visual.SetValue(Canvas.TopProperty, p.Y - reference.Y);
        }

        public void MoveBelow(Point p)
        {
            // find point closest to the top
            Point reference = mainPointsRotated[0];
            // The topmost point is placed on p, so the label hangs below it.
            for (int i = 1; i < mainPoints.Length; ++i)
                if (mainPointsRotated[i].Y < reference.Y)
                    reference = mainPointsRotated[i];

            Visual.SetValue(Canvas.LeftProperty, p.X - reference.X);
            Visual.SetValue(Canvas.TopProperty, p.Y - reference.Y);
        }

        public void MoveAbove(Point p)
        {
            // find point closest to the bottom
            Point reference = mainPointsRotated[0];
            // The bottommost point is placed on p, so the label sits above it.
            for (int i = 1; i < mainPoints.Length; ++i)
                if (mainPointsRotated[i].Y > reference.Y)
                    reference = mainPointsRotated[i];

            Visual.SetValue(Canvas.LeftProperty, p.X - reference.X);
            Visual.SetValue(Canvas.TopProperty, p.Y - reference.Y);
        }
    }
}
