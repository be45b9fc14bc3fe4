using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Resources;
using ComponentArt.Win.DataVisualization.Charting;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Provides system-independent access to a chart coordinate mapping
    /// </summary>
    public class ChartCoordinatesMapping : DependencyObject
    {
        double width, height;
        bool is3D;
        bool isHorizontal;
        double allowMaximumPieShift = 0;
        double pieRadiusReduction = 0;
        double? pieThickness;

        /// <summary>Custom .ctor
        /// </summary>
        public ChartCoordinatesMapping()
        {
            // The default pie covers the full circle at 90 percent of the half-size, with an inner
            // radius of a quarter of the outer radius.
            PieAngleBegin = 0;
            PieAngleEnd = 360;
            RelativeOuterCircleRadius = 0.9;
            RelativeInnerCircleRadius = 0.25;
            Depth = 10;
            AxisMappingCollection = new System.Collections.ObjectModel.Collection<AxisCoordinatesMapping>();
        }

        /// <summary>Initializes pie/doughnut chart parameters</summary>
        internal void PreparePieDounutParameters(ChartBase OwningChart)
        {
            // Width and Height are set one after the other, and each assignment recomputes the pie
            // geometry.
            Size innerGridSize = Utils.MeaningFulSize(OwningChart.InnerGrid);
            Width = innerGridSize.Width;
            Height = innerGridSize.Height;

            Thickness margins = OwningChart.GetInnerMarginsCorrectedForLegendSize();
            // The label area extends past the inner grid by the legend-corrected margins, so its
            // origin can be negative.
            PieLabelTargetRangeX0 = -margins.Left;
            PieLabelTargetRangeX1 = innerGridSize.Width + margins.Right;
            PieLabelTargetRangeY0 = -margins.Top;
            PieLabelTargetRangeY1 = innerGridSize.Height + margins.Bottom;
        }

        /// <summary>Initializes computed minimum and maximum values for all axes
        /// </summary>
        internal void InitializeComputedMinMaxValues()
        {
            foreach (AxisCoordinatesMapping axisMapping in AxisMappingCollection)
            {
                axisMapping.InitializeComputedMinMaxValues();
            }
        }
        /// <summary>Gets perspective transformation mapping</summary>
        internal PerspectiveMapping PerspectiveMapping { get; private set; }

        /// <summary>Recalculates perspective transformation mapping</summary>
        private void AdjustPerspectiveMapping()
        {
            // A perspective mapping is only built for a positive size. Until then PieDevicePoint
            // returns flat points without center offsets.
            if (width > 0 && height > 0)
            {
                if (this.PerspectiveMapping == null)
                {
                    // The mapping is created once and only resized afterwards, so later size
                    // changes keep the same instance.
                    this.PerspectiveMapping = new PerspectiveMapping(width, height, 0.5, -1.5, 1.5);
                }
                else
                {
                    this.PerspectiveMapping.UpdateMapping(width, height);
                }
            }
        }

        /// <summary>Gets all axes coordinate mapping objects of the chart</summary>
        internal System.Collections.ObjectModel.Collection<AxisCoordinatesMapping> AxisMappingCollection
        {
            get;
            private set;
        }

        /// <summary>Populates the <see cref="AxisMappingCollection"/> collection</summary>
        internal void AddAxisMapping(AxisCoordinatesMapping axisMapping)
        {
            AxisMappingCollection.Add(axisMapping);
            // A newly added axis gets its ranges at once from the current size and depth.
            AdjustAxisLenght(axisMapping);
        }
        /// <summary>Gets X-axis coordinate mapping</summary>
        internal AxisCoordinatesMapping XAxisMapping
        {
            get;
            set;
        }
        /// <summary>Gets Y-axis coordinate mapping</summary>
        internal AxisCoordinatesMapping YAxisMapping
        {
            get;
            set;
        }
        /// <summary>Gets or sets the width of the drawing area</summary>
        public double Width
        {
            get { return width; }
            set
            {
                // Each size change recomputes the perspective and the pie geometry. Setting Width
                // and then Height runs both steps twice, the first time with the old height.
                width = value;
                AdjustPerspectiveMapping();
                ComputePieParameters();
            }
        }
        /// <summary>Gets or sets the height of the drawing area</summary>
        public double Height
        {
            get { return height; }
            set
            {
                height = value;
                AdjustPerspectiveMapping();
                ComputePieParameters();
            }
        }
        /// <summary>Gets or sets the depth of the drawing area in case of 3D charts
        /// </summary>
        public double Depth { get; set; }

        /// <summary>Gets the actual depth of the drawing area in pixels</summary>
        public double ActualDepth 
        {
            get
            {
                // Depth counts only for 3D charts. Otherwise all depth-based insets in the axis
                // ranges are 0.
                if (!Is3D) return 0;
                return this.Depth;
            }
        }
        /// <summary>Gets or sets if the ordinate axes are charted on X axis</summary>
        public bool IsHorizontal
        {
            get { return isHorizontal; }
            set
            {
                isHorizontal = value;
                if (XAxisMapping != null && YAxisMapping != null)
                {
                    // In a horizontal chart the X axis runs vertically and the Y axis
                    // horizontally. The axis lengths are refreshed right away because the ranges
                    // depend on orientation. Nothing changes until both mappings exist.
                    XAxisMapping.IsHorizontal = !isHorizontal;
                    YAxisMapping.IsHorizontal = isHorizontal;
                    AdjustAxisLenght(XAxisMapping);
                    AdjustAxisLenght(YAxisMapping);
                }
            }
        }
        /// <summary>Gets or sets if the chart is a 3D chart</summary>
        public bool Is3D { get { return is3D; } set { is3D = value; } }
        /// <summary>Gets or sets if the chart is a radar/polar chart</summary>
        public bool IsRadar { get; set; }
        /// <summary>Gets if the chart is negative</summary>
        public bool IsNegative
        {
            get
            {
                bool result = false;
                // Each of horizontal orientation, a reversed X axis and a reversed Y axis flips
                // the result. Two reversals therefore cancel. Both axis mappings must be set
                // before this is read.
                if (IsHorizontal) result = true;
                if (XAxisMapping.Reversed) result = !result;
                if (YAxisMapping.Reversed) result = !result;
                return result;
            }
        }

        /// <summary>Transform data coordinates to the logical coordinates
        /// </summary>
        /// <param name="x">X data value</param>
        /// <param name="y">Y data value</param>
        /// <returns>Point in logical coordinates</returns>
        public Point Data2Logical(object x, object y)
        {
            return new Point(XAxisMapping.Data2Logical(x), YAxisMapping.Data2Logical(y));
        }

        /// <summary>Transform data coordinates to the logical coordinates
        /// </summary>
        /// <param name="x">X data value</param>
        /// <param name="xWidthFraction">The cosmetic extent of the X-axis data value inside its data range</param>
        /// <param name="y">Y data value</param>
        /// <param name="yWidthFraction">The cosmetic extent of the Y-axis data value inside its data range</param>
        /// <returns>Point in logical coordinates</returns>
        public Point Data2Logical(object x, double xWidthFraction, object y, double yWidthFraction)
        {
            return new Point(XAxisMapping.Data2Logical(x, xWidthFraction), YAxisMapping.Data2Logical(y, yWidthFraction));
        }

        /// <summary>Transform data coordinates to the target coordinates
        /// </summary>
        /// <param name="x">X data value</param>
        /// <param name="y">Y data value</param>
        /// <returns>Point in target coordinates</returns>
        public Point Data2Target(object x, object y)
        {
            Point p = Data2Logical(x, y);
            return Logical2Target(p.X, p.Y);
        }
        /// <summary>Transform data coordinates to the target coordinates
        /// </summary>
        /// <param name="x">X data value</param>
        /// <param name="xWidthFraction">The cosmetic extent of the X-axis data value inside its data range</param>
        /// <param name="y">Y data value</param>
        /// <param name="yWidthFraction">The cosmetic extent of the Y-axis data value inside its data range</param>
        /// <returns>Point in target coordinates</returns>
        public Point Data2Target(object x, double xWidthFraction, object y, double yWidthFraction)
        {
            Point p = Data2Logical(x, xWidthFraction, y, yWidthFraction);
            return Logical2Target(p.X, p.Y);
        }
        /// <summary>Transform data coordinates to the device coordinates
        /// </summary>
        /// <param name="x">X data value</param>
        /// <param name="y">Y data value</param>
        /// <param name="z">Z device coordinate</param>
        /// <returns>Point in Device coordinates</returns>
        public Point Data2Device(object x, object y, double z)
        {
            Point p = Data2Target(x, y);
            return Target2Device(p.X, p.Y, z);
        }
        /// <summary>Transform data coordinates to the device coordinates
        /// </summary>
        /// <param name="x">X data value</param>
        /// <param name="xWidthFraction">The cosmetic extent of the X-axis data value inside its data range</param>
        /// <param name="y">Y data value</param>
        /// <param name="yWidthFraction">The cosmetic extent of the Y-axis data value inside its data range</param>
        /// <param name="z">Z device coordinate</param>
        /// <returns>Point in Device coordinates</returns>
        public Point Data2Device(object x, double xWidthFraction, object y, double yWidthFraction, double z)
        {
            Point p = Data2Target(x, xWidthFraction, y, yWidthFraction);
            return Target2Device(p.X, p.Y, z);
        }

        /// <summary>Transform logical coordinates to the target coordinates
        /// </summary>
        /// <param name="x">Logical X coordinate</param>
        /// <param name="y">Logical Y coordinate</param>
        /// <returns>Point in target coordinates</returns>
        public Point Logical2Target(double x, double y)
        {
            return new Point(XAxisMapping.Logical2Target(x), YAxisMapping.Logical2Target(y));
        }

        /// <summary>Transform logical coordinates to the device coordinates
        /// </summary>
        /// <param name="x">Logical X coordinate</param>
        /// <param name="y">Logical Y coordinate</param>
        /// <param name="z">Z device coordinate</param>
        /// <returns>Point in Device coordinates</returns>
        public Point Logical2Device(double x, double y, double z)
        {
            Point p = Logical2Target(x, y);
            return Target2Device(p.X, p.Y, z);
        }

        /// <summary>Transform the target coordinates of the specified point to the device coordinates
        /// </summary>
        /// <param name="p">Target coordinates</param>
        /// <param name="z">Device z coordinate</param>
        /// <returns>The point with device coordinates</returns>
        public Point Target2Device(Point p, double z)
        {
            return Target2Device(p.X, p.Y, z);
        }

        /// <summary>Transform the target coordinates to the device coordinates
        /// </summary>
        /// <param name="x">Target x coordinate</param>
        /// <param name="y">Target y coordinate</param>
        /// <param name="z">Device z coordinate</param>
        /// <returns>The point with device coordinates</returns>
        public Point Target2Device(double x, double y, double z)
        {
            if (IsHorizontal)
            {
                // For horizontal charts the device X comes from the Y axis and the device Y from
                // the X axis, which is the inverse of the swap in XCoordinate and YCoordinate.
                return new Point(YAxisMapping.Target2Device(y, z), XAxisMapping.Target2Device(x, z));
            }
            else
            {
                return new Point(XAxisMapping.Target2Device(x, z), YAxisMapping.Target2Device(y, z));
            }
        }

        /// <summary>Calculate the x-axis data value from the specified device point</summary>
        /// <param name="devicePoint">Device point on the chart</param>
        /// <returns>The associated x-axis data value</returns>
        internal object XCoordinate(Point devicePoint)
        {
            if (XAxisMapping == null) return null;
            // The device coordinate is read along whichever screen direction the X axis runs in.
            // Null is returned when no X mapping is set yet.
            return XAxisMapping.Device2Data(IsHorizontal ? devicePoint.Y : devicePoint.X);
        }

        /// <summary>Calculate the y-axis data value from the specified device point</summary>
        /// <param name="devicePoint">Device point on the chart</param>
        /// <returns>The associated y-axis data value</returns>
        public object YCoordinate(Point devicePoint)
        {
            if (YAxisMapping == null) return null;
            // Mirrors XCoordinate, so the Y axis reads device X in horizontal charts.
            return YAxisMapping.Device2Data(IsHorizontal ? devicePoint.X : devicePoint.Y);
        }
        /// <summary>Gets the view point in target coordinates</summary>
        public Point GetTargetViewPoint()
        {
            if (IsHorizontal)
            {
                // The view point sits at the horizontal center, half a drawing extent beyond the
                // far edge. Width and height trade places in horizontal charts.
                return new Point(height * 0.5, width * 1.5);
            }
            else
            {
                return new Point(width * 0.5, height * 1.5);
            }
        }
        /// <summary>Adjust the lengths of the X and Y axes
        /// </summary>
        internal void AdjustAxisLengths()
        {
            AdjustAxisLenght(XAxisMapping);
            AdjustAxisLenght(YAxisMapping);
        }

        /// <summary>Adjust the lengths of all axes relatated to the chart
        /// </summary>
        /// <param name="allAxes">All axes on the chart</param>
        internal void AdjustAxisLengths(AxisCollection allAxes)
        {
            if (allAxes == null) return;
            foreach (Axis axis in allAxes)
            {
                AdjustAxisLenght(axis.AxisMapping);
            }
        }

        /// <summary>
        /// Requires a non-null axisMapping. Its IsHorizontal flag decides which of the two range
        /// layouts is used.
        /// </summary>
        internal void AdjustAxisLenght(AxisCoordinatesMapping axisMapping)
        {
            // Depth and drawing height are copied from this object on every call. Changes to Is3D,
            // Depth or Height reach an axis only when its length is adjusted again.
            axisMapping.Depth = ActualDepth;
            axisMapping.DrawingHeight = height;

            if (axisMapping.IsHorizontal)
            {
                // A horizontal axis spans the full width. The second pair is inset by half the 3D
                // depth at each end. For example, Width 400 and depth 10 give 0, 400, 5 and 395.
                axisMapping.SetTargetRanges(0, this.Width, ActualDepth / 2, this.Width - ActualDepth / 2);
            }
            else
            {
                // A vertical axis stops half a depth short of the bottom, and its second pair runs
                // from depth to Height. For example, Height 300 and depth 10 give 0, 295, 10 and
                // 300.
                axisMapping.SetTargetRanges(0, Height - ActualDepth / 2, ActualDepth, Height);
            }
        }
        internal double RadarCenterX { get { return width * 0.5; } }
        internal double RadarCenterY { get { return height * 0.5; } }
        /// <summary>
        /// With a zero margin the radar fills the smaller side. For example, 400x300 gives a radius
        /// of 150 centered at (200, 150).
        /// </summary>
        internal double RadarRadius { get { return Math.Min(width, height) * 0.5 - RadarMargin; } }
        internal double RadarMargin { get { return 0; } }
        private Point Target2Radar(double targetX, double targetY)
        {
            double angle = TargetX2Angle(targetX);
            double radius = TargetY2Radius(targetY);
            return new Point(RadarCenterX + radius * Math.Cos(angle),
                             RadarCenterY + radius * Math.Sin(angle));
        }
        internal Point Logical2Radar(double logicalX, double logicalY)
        {
            // Shifts logical X so that the axis minimum maps to the start angle, not to logical 0.
            double zeroLogicalRange = XAxisMapping.Data2Logical(XAxisMapping.ActualMinValue);
            Point pTarget = this.Logical2Target(logicalX - zeroLogicalRange, logicalY);
            return Target2Radar(pTarget.X, pTarget.Y);
        }
        internal double LogicalY2Radius(double logicalY)
        {
            return TargetY2Radius(YAxisMapping.Logical2Target(logicalY));
        }
        internal double TargetY2Radius(double targetY)
        {
            // The radius grows linearly with target Y. A targetY equal to the axis TargetLength
            // reaches RadarRadius, and 0 sits at the center.
            return RadarRadius * targetY / YAxisMapping.TargetLength;
        }
        internal double LogicalX2Angle(double logicalX)
        {
            return TargetX2Angle(XAxisMapping.Logical2Target(logicalX));
        }

        /// <summary>Gets the angle (in radians) associated with the specified target x coordinate.
        /// </summary>
        /// <param name="targetX">Target x coordinate</param>
        internal double TargetX2Angle(double targetX)
        {
            DataDimension dim = XAxisMapping.Dimension as DataDimensionDateTime;
            double dateLenghtFactor = 0;

            if (dim != null)
            {
                // For DateTime axes the angle origin is the logical midpoint of the registered
                // minimum's span rather than its start. For other dimensions the origin stays at
                // logical 0.
                dateLenghtFactor = (dim.LogicalMin(XAxisMapping.ActualRegisteredMinValue) + dim.LogicalMax(XAxisMapping.ActualRegisteredMinValue)) * 0.5;
            }
            

            // x0 and x1 take the minimum at width fraction 0 and the maximum at width fraction 1,
            // so the full turn covers the whole extent of both end values.
            double x0 = XAxisMapping.Data2Target(XAxisMapping.ActualMinValue, 0);            
            double x0_ = XAxisMapping.Logical2Target(dateLenghtFactor);
            double x1 = XAxisMapping.Data2Target(XAxisMapping.ActualMaxValue, 1);
            // Maps the span x1 - x0 onto a full turn of 2*pi radians. The + 0.5 adds a quarter
            // turn, so targetX = x0_ gives pi/2. Half the span past x0_ gives 1.5*pi.
            double angle = Math.PI * (2.0 * (targetX - x0_) / (x1 - x0) + 0.5);

            return angle;
        }
        internal double PieLabelTargetRangeX0 { get; set; }
        internal double PieLabelTargetRangeX1 { get; set; }
        internal double PieLabelTargetRangeY0 { get; set; }
        internal double PieLabelTargetRangeY1 { get; set; }
        /// <summary>Gets or sets the outer circle size of the pie chart as a fraction of the minimum of chart 
        /// width and height
        /// </summary>
        internal double RelativeOuterCircleRadius { get; set; }
        /// <summary>Gets or sets the inner circle size of the pie chart as a fraction of the outer 
        /// circle size
        /// </summary>
        internal double RelativeInnerCircleRadius { get; set; }
        /// <summary>Gets or sets allowed maximum shift of pie slice</summary>
        internal double AllowMaximumPieShift { get { return allowMaximumPieShift; } set { allowMaximumPieShift = value; ComputePieParameters(); } }
        
        /// <summary>Gets or sets pie radius reduction</summary>
        internal double PieRadiusReduction { get { return pieRadiusReduction; } set { pieRadiusReduction = value; ComputePieParameters(); } }
        /// <summary>Gets or sets angle of unrotated pie slice first pie of the pie chart</summary>
        public double PieAngleBegin { get; set; }

        /// <summary>Gets or sets angle of unrotated last pie of the pie chart</summary>
        public double PieAngleEnd { get; set; }
        /// <summary>Gets center offset in X axis</summary>
        public double CenterOffsetX { get; internal set; }
        /// <summary>Gets center offset in Y axis</summary>
        public double CenterOffsetY { get; internal set; }
        /// <summary>Gets pie thickness</summary>
        public double? PieThickness
        {
            get { return pieThickness; }
            // Setting the thickness recomputes the radius and the vertical offset, because the
            // lower rim moves with it.
            internal set { pieThickness = value; ComputePieParameters(); }
        }
        /// <summary>
        /// Gets the center of pie/doughnut chart
        /// </summary>
        public Point PieCenter
        {
            get
            {
                double x = Width * 0.5;
                double y = Height * 0.5;
                return new Point(x, y);
            }
        }
        internal void ComputePieParameters()
        {
            // The radius is the half of the smaller side, scaled by the relative outer radius,
            // then shrunk by the allowed explode shift and the extra reduction. For example,
            // 400x300 with 0.9, shift 10 and reduction 0 gives 150 * 0.9 - 10 = 125.
            this.PieRadius = Math.Min(Width, Height) * 0.5;
            this.PieRadius *= RelativeOuterCircleRadius;
            this.PieRadius -= AllowMaximumPieShift;
            this.PieRadius -= PieRadiusReduction;
            // The radius never drops below 10 pixels, even when the shift and reduction are larger
            // than the available half-size.
            this.PieRadius = Math.Max(10, this.PieRadius);
            // The offset is cleared first because PieDevicePoint adds CenterOffsetY to every 3D
            // point. Leaving the old value in place would skew the pTop/pBottom measurement below.
            CenterOffsetY = 0;

            Point pTop = PieDevicePoint(PieRadius, 90, 0, 0, 0);
            Point pBottom = PieDevicePoint(PieRadius, 270, ActualPieThickness, 0, 0);
            // Centers the pie vertically in perspective: pTop is the far rim at base level and
            // pBottom is the near rim lifted by the thickness, so the offset moves their midpoint
            // to Height / 2. For example, pTop.Y = 40, pBottom.Y = 300 and Height = 300 give an
            // offset of -20.
            CenterOffsetY = -(pTop.Y + pBottom.Y - Height) * 0.5;
        }

        /// <summary>Gets actual pie thickness
        /// </summary>
        public double ActualPieThickness
        {
            get
            {
                if (!Is3D) return 0;
                if (PieThickness != null) return PieThickness.Value;
                // When no thickness is given, a 3D pie is 15 percent of the smaller side thick.
                // For example, 400x300 gives 45. Flat pies are always 0 thick.
                return 0.15 * Math.Min(Width, Height);
            }
        }

        /// <summary>Gets pie radius</summary>
        public double PieRadius { get; internal set; }

        /// <summary>Compute a device point for pie and doughnut charts
        /// </summary>
        /// <param name="radius">Radius of the point from the center</param>
        /// <param name="angle">Angle of the point</param>
        /// <param name="height">Height above the base level</param>
        /// <param name="shiftAngle">Shift angle for exploded pies</param>
        /// <param name="shift">Shift of the pie slice</param>
        /// <returns>device point</returns>
        public Point PieDevicePoint(double radius, double angle, double height, double shiftAngle, double shift)
        {
            Point pieCenter = PieCenter;
            // The slice origin moves by shift pixels along shiftAngle in degrees, which pulls an
            // exploded slice out of the center.
            double x0 = pieCenter.X + Math.Cos(shiftAngle * Math.PI / 180) * shift;
            double y0 = pieCenter.Y + Math.Sin(shiftAngle * Math.PI / 180) * shift;

            double cos = Math.Cos(angle * Math.PI / 180);
            double sin = Math.Sin(angle * Math.PI / 180);
            double x = x0 + radius * cos;
            double y = y0 + radius * sin;

            // The perspective is applied with height as the lift above the base, and then the
            // centering offsets are added. Both happen only for 3D pies.
            if (is3D && this.PerspectiveMapping != null)
            {
                Point p = this.PerspectiveMapping.MapPerspective(x, y, height);
                return new Point(p.X + CenterOffsetX, p.Y + CenterOffsetY);
            }
            return new Point(x, y);
        }
    }
}
