/*
 * Builds and places the text labels for one row of an axis. AxisCoordinateLabel creates a label
 * visual from a template or a TextBlock and measures it. It keeps the midpoints of the four edges
 * of its unrotated box, so that after Rotate it can compute the rotated bounds, the space it takes
 * along the axis, and where to anchor it on a canvas. AxisCoordinateLevel.PopulateCanvas creates
 * one label per in-range coordinate and merges neighbours that share a property value. It can
 * abandon the row when two labels come closer than the gap. It then sizes the canvas and places
 * each label according to the axis side.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Globalization;
using System.Linq;
using ComponentArt.Win.DataVisualization.Charting;
using ComponentArt.Win.DataVisualization;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class AxisCoordinateLabel 
    {
        private Coordinate coordinate;        
        private Point[] mainPoints;
        private Point[] mainPointsRotated;
        private double angleDegrees;
        /// <summary>
        /// Passes a null canvas, so the label is measured without first being added to a panel.
        /// </summary>
        public AxisCoordinateLabel(Coordinate coordinate, AxisCoordinates labels)
            : this(coordinate, labels, null)
        { 
        }
        public AxisCoordinateLabel(Coordinate coordinate, AxisCoordinates labels, Canvas canvas)
        {
            this.coordinate = coordinate;
            this.Visual = null;
            // Scale is copied onto the coordinate only when it was set explicitly on the labels;
            // otherwise the coordinate keeps its own scale.
            if (Utils.IsSet(AxisCoordinates.ScaleProperty, labels))
                coordinate.Scale = labels.Scale;            
            string txt = coordinate.Text;            
            string formatString = labels.FormattingString;
            // "g" in any letter case counts as no format, so coordinate.Text is kept unless a
            // converter is present. The converter still receives the unaltered
            // labels.FormattingString.
            if (formatString.ToLower() == "g") formatString = "";
            if (labels.LabelValueConverter != null)
                txt = (string)labels.LabelValueConverter.Convert(coordinate.Value, typeof(string), labels.FormattingString, CultureInfo.CurrentCulture);
            else if(!String.IsNullOrEmpty(formatString))
                txt = coordinate.GetText(formatString);
            // With a template, the computed txt is not used; the templated visual gets its content
            // through the DataContext set below.
            if (labels.Template != null)
                this.Visual = labels.Template.LoadContent() as FrameworkElement;
            else
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = txt;
                textBlock.Foreground = labels.ActualFontBrush;
                textBlock.FontFamily = labels.FontFamily;
                textBlock.FontSize = labels.FontSize;
                textBlock.FontWeight = labels.FontWeight;
                textBlock.FontStyle = labels.FontStyle;
                this.Visual = textBlock;
            }            
            // The context carries the possibly blanked formatString, so its Text matches the
            // TextBlock path when no converter is set.
            var context = AxisAnnotationContext.CreateContext(coordinate, labels, labels.LabelValueConverter);
            context.SetFormattingString(formatString);
            this.Visual.DataContext = context;
            if (canvas != null)
            {
                // The visual is added to the canvas before measuring, so it is measured while
                // inside the panel. 1000×1000 is the size limit passed to Measure.
                canvas.Children.Add(this.Visual);
                this.Visual.UpdateLayout();
                this.Visual.Measure(new Size(1000, 1000));
                this.NativeSize = Utils.MeaningFulSize(this.Visual);
            }
            else
            {
                this.Visual.Measure(new Size(1000, 1000));
                this.NativeSize = Utils.MeaningFulSize(this.Visual);
            }
            double w = this.NativeSize.Width;
            double h = this.NativeSize.Height;
            // Stores the midpoints of the top, right, bottom and left edges. For example, w=40 and
            // h=10 give (20,0), (40,5), (20,10) and (0,5).
            mainPoints = new Point[]
                { 
                    new Point(w / 2, 0), 
                    new Point(w, h / 2),
                    new Point(w / 2, h),  
                    new Point(0, h / 2)
                };
            mainPointsRotated = new Point[mainPoints.Length];
        }
        /// <summary>
        /// Returns the length the label takes along the axis after rotation. A vertical axis adds
        /// 90°. For example, w=40, h=10 at 45° on a horizontal axis gives min(10/0.707, 40/0.707),
        /// which is about 14.1. The exact-zero checks avoid dividing by zero at 0° and 180°.
        /// </summary>
        public double OccupiedAxisWidth(bool axisIsHorizontal)
        {
            double fAlphaDer;
            double fWidth = this.NativeSize.Width;
            double fHeight = this.NativeSize.Height;
            if (axisIsHorizontal)
                fAlphaDer = this.angleDegrees * Math.PI / 180;
            else
                fAlphaDer = (this.angleDegrees +90) * Math.PI / 180;
            double fCosAlpha = Math.Abs(Math.Cos(fAlphaDer));
            double fSinAlpha = Math.Abs(Math.Sin(fAlphaDer));

            if (fSinAlpha == 0)
                return fWidth;
            if (fCosAlpha == 0)
                return fHeight;
            return Math.Min(fHeight / fSinAlpha, fWidth / fCosAlpha);
        }
        public FrameworkElement Visual { get; private set; }
        public Size NativeSize { get; private set; }
        /// <summary>
        /// The RotateTransform has no center set, and the same transform is applied to the stored
        /// midpoints so that the later geometry matches what is drawn. Call this before
        /// GetEnclosingRect or any Move method; until then every rotated point is (0,0).
        /// </summary>
        public void Rotate(double angleDegrees)
        {
            this.angleDegrees = angleDegrees;
            RotateTransform rtfm = new RotateTransform();            
            rtfm.Angle = angleDegrees;
            Visual.RenderTransform = rtfm;
            for (int i = 0; i < mainPoints.Length; i++)
                mainPointsRotated[i] = rtfm.Transform(mainPoints[i]);
        }
        /// <summary>
        /// The box spans the four rotated edge midpoints, not the corners. At 0° with w=40 and h=10
        /// it covers 0..40 by 0..10.
        /// </summary>
        public Rect GetEnclosingRect()
        {
            double _minX = double.MaxValue, _maxX = double.MinValue;
            double _minY = double.MaxValue, _maxY = double.MinValue;
            foreach (Point p in this.mainPointsRotated)
            {
                _minX = Math.Min(_minX, p.X); _maxX = Math.Max(_maxX, p.X);
                _minY = Math.Min(_minY, p.Y); _maxY = Math.Max(_maxY, p.Y);
            }
            return new Rect() { X = _minX, Y = _minY, Width = _maxX - _minX, Height = _maxY - _minY };
        }
        public void MoveToTheLeftOf(Point p)
        {
            // Finds the rightmost rotated midpoint and sets Canvas.Left and Canvas.Top so that it
            // lands on p. For example, p=(50,30) with a rightmost point of (40,5) gives Left 10
            // and Top 25.
            Point i = mainPointsRotated[0];
            for (int j = 1; j < mainPoints.Length; j++)
                if (mainPointsRotated[j].X > i.X)
                    i = mainPointsRotated[j];
            double xDist = p.X - i.X;
            double yDist = p.Y - i.Y;
            // Non-finite offsets leave the label where it was.
            if (!Double.IsNaN(xDist) && !Double.IsInfinity(xDist) && !Double.IsNaN(yDist) && !Double.IsInfinity(yDist))
            {
                Visual.SetValue(Canvas.LeftProperty, xDist);
                Visual.SetValue(Canvas.TopProperty, yDist);
            }
        }
        public void MoveToTheRightOf(Point p)
        {
            // Puts the leftmost rotated midpoint on p, so the label extends to the right of p.
            Point i = mainPointsRotated[0];
            for (int j = 1; j < mainPoints.Length; j++)
                if (mainPointsRotated[j].X < i.X)
                    i = mainPointsRotated[j];
            Visual.SetValue(Canvas.LeftProperty, p.X - i.X);
            Visual.SetValue(Canvas.TopProperty, p.Y - i.Y);
        }
        public void MoveBelow(Point p)
        {
            // Puts the topmost rotated midpoint (smallest Y) on p, so the label hangs below p.
            Point i = mainPointsRotated[0];
            for (int j = 1; j < mainPoints.Length; j++)
                if (mainPointsRotated[j].Y < i.Y)
                    i = mainPointsRotated[j];
            Visual.SetValue(Canvas.LeftProperty, p.X - i.X);
            Visual.SetValue(Canvas.TopProperty, p.Y - i.Y);
        }
        public void MoveAbove(Point p)
        {
            // Puts the lowest rotated midpoint (largest Y) on p, so the label sits above p.
            Point i = mainPointsRotated[0];
            for (int j = 1; j < mainPoints.Length; j++)
                if (mainPointsRotated[j].Y > i.Y)
                    i = mainPointsRotated[j];
            Visual.SetValue(Canvas.LeftProperty, p.X - i.X);
            Visual.SetValue(Canvas.TopProperty, p.Y - i.Y);
        }
    }
    internal class AxisCoordinateLevel
    {
        /// <summary>
        /// Returns false when there are no coordinate values, or when breakIfOverlapping is set and
        /// an overlap is found; the canvas is emptied in the overlap case. Returns true once the
        /// surviving labels are placed.
        /// </summary>
        internal bool PopulateCanvas(Canvas localCanvas, AxisCoordinates axisCoordinates, Coordinates coordinates, bool breakIfOverlapping, string mergingPropertyName)
        {
            Collection<AxisCoordinateLabel> labels = new Collection<AxisCoordinateLabel>();
            Collection<double> efficientLogicalValues = new Collection<double>();
            System.Reflection.PropertyInfo propertyInfo = null;
            double w = 0, h = 0;
            localCanvas.Children.Clear();
            double margin = axisCoordinates.LabelMargin;
            double gap = axisCoordinates.LabelGap;
            // Starting at NaN means the first label can never count as overlapping, because the
            // check at the overlap test requires a finite previousLeft.
            double previousLeft = Double.NaN;
            double previousRight = Double.NaN;
            var coords = coordinates.GetCoordinateValues();            
            var mapping = axisCoordinates.AxisMapping;
            var prevValues = new Collection<object>();
            if (coords == null || coords.Count == 0)
                return false;
            for (int i = 0; i < coords.Count; i++)
            {
                double pos = coordinates.LogicalLabelReferenceValue(coords[i]);
                // Coordinates outside the mapping's actual logical range get no label at all.
                if (mapping.ActualLogicalMinValue <= pos && pos <= mapping.ActualLogicalMaxValue)
                {
                    var coordinateLabel = new AxisCoordinateLabel(coords[i], axisCoordinates, localCanvas);
                    // The merging property is looked up once, by reflection, on the first label's
                    // DataContext type. That type is AxisAnnotationContext or
                    // DateTimeAxisAnnotationContext, so names such as MonthName resolve only on
                    // date-time axes.
                    if (propertyInfo == null && !String.IsNullOrEmpty(mergingPropertyName) && coordinateLabel.Visual != null && coordinateLabel.Visual.DataContext != null)
                    {
                        var t = coordinateLabel.Visual.DataContext.GetType();
                        propertyInfo = t.GetProperty(mergingPropertyName);
                    }
                    bool skipLabel = false;
                    if (propertyInfo != null && labels.Count > 0)
                    {
                        var previousLabel = labels[labels.Count - 1];
                        var previousData = propertyInfo.GetValue(previousLabel.Visual.DataContext, null);
                        var currentData = propertyInfo.GetValue(coordinateLabel.Visual.DataContext, null);
                        // A label whose property value equals the previous kept label's value is
                        // dropped. The kept label's position moves to the middle of the merged
                        // span: the low edge (0) of the first kept value and the high edge (1) of
                        // the current value. For example, 3 and 5 give 4. prevValues holds only
                        // kept values, so a run of three spans from the first value to the third.
                        if (object.Equals(previousData, currentData))
                        {
                            skipLabel = true;
                            efficientLogicalValues[efficientLogicalValues.Count - 1] =
                            (mapping.Data2Logical(prevValues[prevValues.Count - 1], 0) + mapping.Data2Logical(coords[i].Value, 1)) * 0.5;
                            // The constructor already added the dropped visual to the canvas, so
                            // it is removed from there.
                            Utils.Detach(coordinateLabel.Visual);
                        }
                    }
                    {
                        if (!skipLabel)
                        {
                            pos = coordinates.LogicalLabelReferenceValue(coords[i]);
                            efficientLogicalValues.Add(pos);
                            labels.Add(coordinateLabel);
                            prevValues.Add(coords[i].Value);
                            // Rotation must happen before GetEnclosingRect. The largest width and
                            // height seen set the canvas size and the anchor line below.
                            coordinateLabel.Rotate(axisCoordinates.Angle);
                            Rect enclosingRect = coordinateLabel.GetEnclosingRect();
                            w = Math.Max(w, enclosingRect.Width);
                            h = Math.Max(h, enclosingRect.Height);
                            if (breakIfOverlapping)
                            {
                                double newLeft, newRight, calibratedOverlap;
                                if (axisCoordinates.AxisStackPanel.Position != AxisPosition.Bottom)
                                    mapping.Logical2Device(pos, 1);
                                else
                                    mapping.Logical2Device(pos, 0);
                                // The new label occupies the device interval from newLeft to
                                // newLeft plus its extent along the axis. Overlap is the
                                // intersection length of this interval and the previous one, and
                                // any value above -gap aborts. For example, with gap 5 and a
                                // previous interval of [100,140], a new interval of [142,182]
                                // gives -2 and aborts, while [150,190] gives -10 and passes.
                                newLeft = axisCoordinates.AxisMapping.Logical2Device(pos, 1);
                                newRight = newLeft + coordinateLabel.OccupiedAxisWidth(axisCoordinates.AxisStackPanel.Position == AxisPosition.Top || axisCoordinates.AxisStackPanel.Position == AxisPosition.Bottom);
                                calibratedOverlap = Math.Min(previousRight, newRight) - Math.Max(previousLeft, newLeft);
                                bool result = calibratedOverlap > -gap && !Double.IsNaN(previousLeft);
                                if (result)
                                {
                                    localCanvas.Children.Clear();
                                    return false;
                                }
                                else
                                {
                                    previousLeft = newLeft;
                                    previousRight = newRight;
                                }
                            }
                        }
                    }
                }
            }
            // Along the axis the canvas spans the full target length. Across the axis it is as
            // deep as the largest label plus the margin.
            if (mapping.IsHorizontal)
            {
                localCanvas.Height = h + margin;
                localCanvas.Width = mapping.TargetLength;
            }
            else
            {
                localCanvas.Width = w + margin;
                localCanvas.Height = mapping.TargetLength;
            }
            for (int i = 0; i < labels.Count; i++)
            {
                var coordinateLabel = labels[i];
                double effectiveValue = efficientLogicalValues[i];
                // Left labels end at x=w and Top labels end at y=h, so both align against the edge
                // nearest the axis. Right and Bottom labels start at the margin. Bottom uses depth
                // 0; the other sides use mapping.Depth.
                switch (axisCoordinates.AxisStackPanel.Position)
                {
                    case AxisPosition.Left: coordinateLabel.MoveToTheLeftOf(new Point(w, mapping.Logical2Device(effectiveValue, mapping.Depth)));
                        break;
                    case AxisPosition.Right: coordinateLabel.MoveToTheRightOf(new Point(margin, mapping.Logical2Device(effectiveValue, mapping.Depth)));
                        break;
                    case AxisPosition.Top: coordinateLabel.MoveAbove(new Point(mapping.Logical2Device(effectiveValue, mapping.Depth), h));
                        break;
                    case AxisPosition.Bottom: coordinateLabel.MoveBelow(new Point(mapping.Logical2Device(effectiveValue, 0), margin));
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// For date-time coordinates finer than Day, the label sits at the value's own logical
        /// position. Otherwise it sits midway between the value's edges 0 and 1, for example
        /// halfway across a day cell.
        /// </summary>
        private double LogicalLabelReferenceValue(Coordinates coordinates, Coordinate coord)
        {
            DateTimeCoordinates c = coordinates as DateTimeCoordinates;
            if (c != null && (int)c.ActualDateLevel < (int)DateTimeLevel.Day)
                return coordinates.Axis.AxisMapping.Data2Logical(coord.Value);
            return 0.5 * (coordinates.Axis.AxisMapping.Data2Logical(coord.Value, 0) + coordinates.Axis.AxisMapping.Data2Logical(coord.Value, 1));
        }
    }
}
