/*
 * Lays out a single axis label inside one annotation level. The constructor builds the child once
 * and measures it once: either a TextBlock styled from the axis font settings or the content of a
 * data template. Measure and arrange both call UpdateChildLayout and then CalculateRotatedBounds.
 * The first places the rotated child's top-left corner relative to an anchor on the level edge,
 * and the second turns that corner and the child size into a bounding box, whose extent is the
 * cell's desired size. Overlaps compares those boxes shifted by their anchors, so callers can
 * detect collisions between labels.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Linq;
using ComponentArt.Silverlight.Visualization.Data;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class AxisAnnotationCell : Panel
    {
        /// <summary>
        /// Bounding box of the rotated child relative to the anchor, set by CalculateRotatedBounds.
        /// </summary>
        double xMin;
        double yMin;
        double xMax;
        double yMax;
        /// <summary>
        /// Shift into the axis area, set during arrange only.
        /// </summary>
        double xOffset;
        double yOffset;
        /// <summary>
        /// Top-left corner of the unrotated child, which is also the point it is rotated about.
        /// </summary>
        double xOrg;
        double yOrg;
        AxisAnnotationLevel level;
       

        /// <summary>
        /// initialChildSize is the one-time measure from the constructor, childSize is that size
        /// padded by Distance, and rotatedSize is the extent of the rotated bounding box.
        /// </summary>
        Size initialChildSize;
        Size childSize;
        Size rotatedSize;

        /// <summary>
        /// Position of size child rectangle (origin at top-left).
        /// </summary>
        Point childPosition;

        /// <summary>
        /// Size of the unrotated annotation level cell as this level is arranged.
        /// </summary>
        Size levelSize;

        /// <summary>
        /// Creates a new empty AxisAnnotationCell.
        /// </summary>
        public AxisAnnotationCell()
        {
            Inside = false;
            Distance = 3;
        }

        /// <summary>
        /// Constructs a new AxisAnnotationCell.
        /// </summary>
        public AxisAnnotationCell(AxisAnnotationLevel level, DataTemplate dataTemplate, AxisAnnotationContext context)
            : this()
        {
            this.level = level;
            Angle = level.Angle;
            DataContext = context;
            CoordinateSystem cs = Axis.CoordinateSystem; 
            FrameworkElement child;
            if (dataTemplate == null)
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Padding = new Thickness(0);
                textBlock.Margin = new Thickness(0);
                textBlock.HorizontalAlignment = HorizontalAlignment.Left;
                textBlock.VerticalAlignment = VerticalAlignment.Top;
                // Explicit label settings on the axis win; otherwise the palette brush and the
                // axis's actual font size are used.
                if (Axis.LabelsFontBrush != null)
                    textBlock.Foreground = Axis.LabelsFontBrush;
                else
                    textBlock.Foreground = Axis.Chart.Palette.AxisAnnotationFontBrush;
                if (Utils.IsSet(Axis.LabelsFontSizeProperty, Axis))
                    textBlock.FontSize = Axis.LabelsFontSize;
                else
                    textBlock.FontSize = Axis.ActualFontSize;
                textBlock.FontFamily = Axis.ActualFontFamily;
                textBlock.FontStretch = Axis.FontStretch;
                textBlock.FontStyle = Axis.FontStyle;
                textBlock.FontWeight = Axis.FontWeight;
                IValueConverter valueConverter = level.ActualAnnotationValueConverter;
                string formattingString = level.ActualFormattingString;
                if (valueConverter != null)
                {
                    // The converter receives the formatting string as its parameter, along with
                    // the culture recorded in the chart assembly's name. The (string) cast
                    // requires it to return a string or null.
                    string assemblyName = typeof(Chart).Assembly.FullName;
                    AssemblyName assemblyInfo = new AssemblyName(assemblyName);
                    CultureInfo cultureInfo = assemblyInfo.CultureInfo;
                    textBlock.Text = (string)valueConverter.Convert(context.Value, typeof(string), formattingString, cultureInfo);
                }
                else
                {
                    // Without a converter, the formatting string is pushed into the context before
                    // its Text is read.
                    if (!string.IsNullOrEmpty(formattingString))
                        context.SetFormattingString(formattingString);
                    textBlock.Text = context.Text;
                }
                child = textBlock;
            }
            else
            {
                child = dataTemplate.LoadContent() as FrameworkElement;
                if (child == null)
                    throw new Exception("Data template for an axis annotation level is not a FrameworkElement.");
                // Template content is stretched along the axis direction only.
                if (Axis.IsHorizontal)
                    child.HorizontalAlignment = HorizontalAlignment.Stretch;
                else
                    child.VerticalAlignment = VerticalAlignment.Stretch;
            }
            // MeasureOverride reuses this size rather than measuring the child again.
            initialChildSize = level.Axis.Chart.Measure(child);
            Child = child;
        }

        AxisAnnotationContext Context
        {
            get
            {
                return DataContext as AxisAnnotationContext;
            }
        }

        Axis Axis
        {
            get
            {
                return level.Axis; 
            }
        }
        /// <summary>
        /// Left or Top (depends on orientation) corner location of assignment range in device units.
        /// </summary>
        internal double RangeStart { get; set; }
        
        /// <summary>
        /// Length (or height depending on orientation) of assignment range in device units.
        /// </summary>
        internal double RangeLength { get; set; }
        
        /// <summary>
        /// Reference value.
        /// </summary>
        internal double ReferenceValue { get; set; }

        /// <summary>
        /// Arrange rectangle.
        /// </summary>
        internal Rect ArrangeRectangle
        {
            get
            {
                return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
            }
        }

        /// <summary>
        /// Both boxes are shifted by their own anchors into level coordinates. Because m is 0, the
        /// test is strictly greater than zero, so boxes that only touch do not overlap: x ranges
        /// 0..10 and 10..20 give a length of 0, which returns false.
        /// </summary>
        internal bool Overlaps(AxisAnnotationCell cell)
        {
            int m = 0;
            Rect r1 = ArrangeRectangle;
            Rect r2 = cell.ArrangeRectangle;
            Point anchorPoint1 = AnchorPoint();
            Point anchorPoint2 = cell.AnchorPoint();
            double overlapXmin = Math.Max(r1.X + anchorPoint1.X, r2.X + anchorPoint2.X);
            double overlapXmax = Math.Min(r1.X + anchorPoint1.X + r1.Width, r2.X + anchorPoint2.X + r2.Width);
            double overlapXlength = overlapXmax - overlapXmin;
            if (overlapXlength > -m)
            {
                double overlapYmin = Math.Max(r1.Y + anchorPoint1.Y, r2.Y + anchorPoint2.Y);
                double overlapYmax = Math.Min(r1.Y + anchorPoint1.Y + r1.Height, r2.Y + anchorPoint2.Y + r2.Height);
                double overlapYlength = overlapYmax - overlapYmin;
                if (overlapYlength > -m)
                    return true;
            }
            return false;
        }
        
        protected override Size MeasureOverride(Size availableSize)
        {
            // Width is padded by Distance and both sides are floored: a 40.7 by 12.4 text with
            // Distance 3 gives 43 by 12.
            childSize = new Size(Math.Floor(initialChildSize.Width + Distance), Math.Floor(initialChildSize.Height));

            // UpdateChildLayout must run first, because CalculateRotatedBounds reads the xOrg and
            // yOrg it sets.
            UpdateChildLayout();
            CalculateRotatedBounds();
            return rotatedSize;
        }

        private void CalculateRotatedBounds()
        {
            xMin = double.MaxValue;
            yMin = double.MaxValue;
            xMax = double.MinValue;
            yMax = double.MinValue;
            double cosBeta = Math.Cos(this.Angle * Math.PI / 180);
            double sinBeta = Math.Sin(this.Angle * Math.PI / 180);
            // Same 180 degree turn as in UpdateChildLayout.
            if (cosBeta < -0.01)
            {
                cosBeta = -cosBeta;
                sinBeta = -sinBeta;
            }
            // Rotates the four corners of the child about (xOrg, yOrg) and keeps the extremes. For
            // a 40 by 10 child at 90°, cos is 0 and sin is 1, so x spans xOrg-10..xOrg and y spans
            // yOrg..yOrg+40, giving a rotated size of 10 by 40.
            for (int i = 0; i < 2; ++i)
                for (int j = 0; j < 2; ++j)
                {
                    double xp = i * childSize.Width;
                    double yp = j * childSize.Height;
                    double x = xOrg + xp * cosBeta - yp * sinBeta;
                    double y = yOrg + xp * sinBeta + yp * cosBeta;
                    xMin = Math.Min(xMin, x);
                    yMin = Math.Min(yMin, y);
                    xMax = Math.Max(xMax, x);
                    yMax = Math.Max(yMax, y);
                }
            rotatedSize = new Size(xMax - xMin, yMax - yMin);
        }

        bool IsAngleHorizontal()
        {
            // IEEERemainder maps the angle into [-90, 90], so 0, 180 and -180 all count as
            // horizontal.
            return Math.Abs(Math.IEEERemainder(Angle, 180.0)) < 0.01;
        }

        bool IsAngleVertical()
        {
            // Shifting by 90 first makes 90, 270 and -90 count as vertical.
            return Math.Abs(Math.IEEERemainder(Angle - 90.0, 180.0)) < 0.01;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // AnchorPoint reads levelSize for Left and Top axes, so measure passes that run before
            // the first arrange see a zero level size.
            this.levelSize = finalSize;
            xOffset = 0;
            yOffset = 0;
            // Horizontal axes shift by the width of the left axis area, and vertical axes by the
            // height of the top axis area.
            if (Axis.IsHorizontal)
                xOffset = Axis.CoordinateSystem.LeftAxisAreaWidth;
            else
                yOffset = Axis.CoordinateSystem.TopAxisAreaHeight;
            UpdateChildLayout();
            CalculateRotatedBounds();
            // The child gets a square slot as large as the larger final dimension, placed at the
            // layout origin plus the axis-area offset. Its rotation comes from the
            // RenderTransform, not from this slot.
            double stretchSize = Math.Max(finalSize.Width, finalSize.Height);
            childPosition = new Point(xOrg + xOffset, yOrg + yOffset);
            Child.Arrange(new Rect(xOrg + xOffset, yOrg + yOffset, stretchSize, stretchSize));
            return finalSize;
        }

        /// <summary>
        /// The cell holds exactly one child. The setter replaces it, and the getter indexes
        /// Children[0], which fails while the cell is empty.
        /// </summary>
        FrameworkElement Child
        {
            set
            {
                Children.Clear();
                Children.Add(value);
            }
            get
            {
                return Children[0] as FrameworkElement;
            }
        }
        
        /// <summary>
        /// Angle.
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// Whether the labels are inside the axis.
        /// </summary>
        public bool Inside { get; set; }
        
        /// <summary>
        /// Distance of the equidistant line along which the labels are positioned from the axis line.
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// Rotated size.
        /// </summary>
        public Size RotatedSize { get { return rotatedSize; } }

        internal double XMin { get { return xMin; } }

        internal double XMax { get { return xMax; } }

        internal double YMin { get { return yMin; } }

        internal double YMax { get { return yMax; } }

        /// <summary>
        /// Picks the point on the level edge nearest the axis line, with ReferenceValue along the
        /// axis. Left axes use the right edge, Right axes the left edge, Top axes the bottom edge
        /// and Bottom axes the top edge.
        /// </summary>
        Point AnchorPoint()
        {
            switch (Axis.Position)
            {
                case AxisPosition.Left:
                    return new Point(levelSize.Width, ReferenceValue);
                case AxisPosition.Right:
                    return new Point(0, ReferenceValue);
                case AxisPosition.Top:
                    return new Point(ReferenceValue, levelSize.Height);
                case AxisPosition.Bottom:
                    return new Point(ReferenceValue, 0);
                default:
                    return new Point(0, 0);
            }
        }

        internal void UpdateChildLayout()
        {
            FrameworkElement child = Child;
            Point anchorPoint = AnchorPoint();
            Size size = childSize;
            double angle = Angle;
            double distance = Distance;
            AxisPosition position = Axis.Position;
            bool inside = Inside;

            // With no child or an invalid size, the method returns early, and xOrg, yOrg and the
            // transform keep their previous values.
            if (child == null || !Utils.IsValidSize(size))
                return;

            double anchorX = anchorPoint.X;
            double anchorY = anchorPoint.Y;

            double cosBeta = Math.Cos(angle * Math.PI / 180);
            double sinBeta = Math.Sin(angle * Math.PI / 180);
            // Angles whose cosine is negative are turned by 180° so text is never drawn upside
            // down; for example, 135° becomes 315°. CalculateRotatedBounds applies the same turn
            // so its box matches.
            if (cosBeta < -0.01)
            {
                cosBeta = -cosBeta;
                sinBeta = -sinBeta;
                angle = angle + 180.0;
            }

            double absCosBeta = Math.Abs(cosBeta);
            double absSinBeta = Math.Abs(sinBeta);

            // Distance is divided by the sine (or, for vertical axes, the cosine) so that its
            // component across the axis stays near Distance. The 0.5 floor caps it at double: on a
            // bottom axis at 30°, 3 / 0.5 gives 6, and yDist is 0.5 × 6 = 3.
            if (position == AxisPosition.Bottom || position == AxisPosition.Top)
                distance = distance / Math.Max(0.5, absSinBeta);
            else
                distance = distance / Math.Max(0.5, absCosBeta);

            // The offset runs along the rotated baseline; (xAxis, yAxis) is the rotated width
            // vector and (xHeight, yHeight) the rotated height vector.
            double xDist = cosBeta * distance;
            double yDist = sinBeta * distance;

            double xAxis = cosBeta * size.Width;
            double yAxis = sinBeta * size.Width;
            double xHeight = (-sinBeta) * size.Height;
            double yHeight = cosBeta * size.Height;

            // By default the label centre moves along its own baseline by the distance plus half
            // its width.
            double deltaX = xDist + xAxis / 2;
            double deltaY = yDist + yAxis / 2;

            bool flip = false;
            switch (position)
            {
                case AxisPosition.Left:
                    // When the text runs across the axis, the offset instead becomes the distance
                    // plus half the text height, measured away from the axis.
                    if (absCosBeta < 0.01)
                    {
                        deltaX = xDist + size.Height / 2;
                        deltaY = 0;
                    }
                    // Negates the offset when it points to the wrong side for the Inside setting.
                    // On a Left axis outside at 0°, deltaX is 3 plus half the width, which is
                    // positive, so it flips and the label moves left of the anchor.
                    flip = (inside && deltaX < 0) || (!inside && deltaX > 0);
                    break;
                case AxisPosition.Right:
                    if (absCosBeta < 0.01)
                    {
                        deltaY = 0;
                        deltaX = xDist + size.Height / 2;
                    }
                    flip = (inside && deltaX > 0) || (!inside && deltaX < 0);
                    break;
                case AxisPosition.Top:
                    if (absSinBeta < 0.01)
                    {
                        deltaX = 0;
                        deltaY = yDist + size.Height / 2;
                    }
                    flip = (inside && deltaY < 0) || (!inside && deltaY > 0);
                    break;
                case AxisPosition.Bottom:
                    if (absSinBeta < 0.01)
                    {
                        deltaX = 0;
                        deltaY = yDist + size.Height / 2;
                    }
                    flip = (inside && deltaY > 0) || (!inside && deltaY < 0);
                    break;
            }
            if (flip)
            {
                deltaX = -deltaX;
                deltaY = -deltaY;
            }

            // Converts the desired centre into the top-left origin by subtracting half the rotated
            // diagonal. For a Bottom axis at 0° with a 43 by 12 child and anchor (100, 0): deltaY
            // is 0 + 6, with no flip, so xOrg is 100 - 21.5 = 78.5 and yOrg is 6 - 6 = 0.
            deltaX = anchorX + deltaX - (xAxis + xHeight) / 2;
            deltaY = anchorY + deltaY - (yAxis + yHeight) / 2;

            // A RotateTransform with no centre turns about the child's top-left corner, which
            // matches the point CalculateRotatedBounds rotates about.
            RotateTransform rotation = new RotateTransform();
            rotation.Angle = angle;
            child.RenderTransform = rotation;
            this.xOrg = deltaX;
            this.yOrg = deltaY;
        }

        /// <summary>
        /// Reads Context.Text, so DataContext must be an AxisAnnotationContext. X and Y ranges are
        /// shown shifted by the anchor, as in Overlaps.
        /// </summary>
        public override string ToString()
        {
            Rect arrangeRect = this.ArrangeRectangle;
            Point anchor = AnchorPoint();

            return "{XAnnCell '" + this.Context.Text + "' X=["
                + (anchor.X + arrangeRect.X).ToString("0.#")
                + "," +
                (anchor.X + arrangeRect.X + arrangeRect.Width).ToString("0.#") + "] Y=["
                + (anchor.Y + arrangeRect.Y).ToString("0.#")
                + "," +
                (anchor.Y + arrangeRect.Y + arrangeRect.Height).ToString("0.#") +
                "] Device Range: [" + RangeStart.ToString("0.0") + "," + (RangeStart + RangeLength).ToString("0.0") + "] "
                + "Ref: " + ReferenceValue.ToString("0.0")
                + " Init Size: " + initialChildSize.Width.ToString("0.0") + "," + initialChildSize.Height.ToString("0.0")
                + "}";
        }
    }
}
