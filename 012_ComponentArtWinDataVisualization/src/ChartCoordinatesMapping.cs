/*
 * Maps chart values through three spaces. Data values become logical values through the X and Y
 * axis mappings, logical values become target positions inside the plot frame, and target
 * positions become device positions. On the way to device positions a horizontal chart swaps the
 * two axes and a 3D chart adds a depth offset. AdjustAxisLenght pushes Width, Height, depth and
 * the frame into each axis mapping, and every Width or Height change also rebuilds the perspective
 * mapping and recomputes the pie layout. Radar charts reuse target space, turning target X into an
 * angle and target Y into a radius around the plot centre. Pie and doughnut charts keep their own
 * centre, radius and thickness, computed either around a fixed centre or by fitting the swept arc
 * into the plot.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Media3D;
    using System.Collections.ObjectModel;
    using ComponentArt.Win.DataVisualization.Common;

    /// <summary>
    /// Holds the plot size, orientation and 3D flags that every axis mapping in
    /// AxisMappingCollection is sized from. XAxisMapping and YAxisMapping are the pair used by the
    /// point conversions.
    /// </summary>
    public class ChartCoordinatesMapping : DependencyObject
    {
        #region fields
        double width;
        double height;
        bool is3D;
        bool isHorizontal;

        double allowMaximumPieShift;
        double pieRadiusReduction;
        double? pieThickness;
        double centerOffsetX;
        double centerOffsetY;
        /// <summary>
        /// NaN means the pie centre is not yet computed, and PieCenter then falls back to the
        /// middle of the drawing area.
        /// </summary>
        double xcPie = double.NaN;
        double ycPie = double.NaN;
        #endregion

        #region .ctors
        /// <summary>
        /// The defaults give a full 0 to 360 degree pie with outer and inner radius factors of 0.9
        /// and 0.25. The depth of 10 only takes effect through ActualDepth when Is3D is true.
        /// </summary>
        public ChartCoordinatesMapping()
        {
            this.PieAngleBegin = 0;
            this.PieAngleEnd = 360;
            this.RelativeOuterCircleRadius = 0.9;
            this.RelativeInnerCircleRadius = 0.25;
            this.Depth = 10;
            this.AxisMappingCollection = new System.Collections.ObjectModel.Collection<AxisCoordinatesMapping>();
        }
        #endregion

        /// <summary>
        /// Chooses the pie layout in ComputePieParameters. True fits the swept arc into the area
        /// and moves the centre. False keeps the centre and centres a 3D pie vertically through
        /// centerOffsetY.
        /// </summary>
        internal bool AllowMovingPieCenter = true;
        /// <summary>
        /// Sizes the mapping from the chart's inner grid, and setting Width and then Height
        /// recomputes the pie each time. The label target range extends past the grid by the
        /// legend-corrected margins, so with a 20-pixel left margin labels may start at X = -20.
        /// </summary>
        internal void PreparePieDounutParameters(ChartBase OwningChart)
        {
            Size size = Utils.MeaningFulSize(OwningChart.InnerGrid);
            this.Width = size.Width;
            this.Height = size.Height;
            Thickness thickness = OwningChart.GetInnerMarginsCorrectedForLegendSize();

            this.PieLabelTargetRangeX0 = -thickness.Left;
            this.PieLabelTargetRangeX1 = size.Width + thickness.Right;
            this.PieLabelTargetRangeY0 = -thickness.Top;
            this.PieLabelTargetRangeY1 = size.Height + thickness.Bottom;
        }

        /// <summary>
        /// Resets the computed minimum and maximum on every registered axis mapping, not only the X
        /// and Y pair.
        /// </summary>
        internal void InitializeComputedMinMaxValues()
        {
            foreach (AxisCoordinatesMapping item in this.AxisMappingCollection)
            {
                item.InitializeComputedMinMaxValues();
            }
        }

        internal PerspectiveMapping PerspectiveMapping
        {
            get;
            private set;
        }
        /// <summary>
        /// Only builds or updates the perspective when both sizes are positive. A zero-sized chart
        /// therefore keeps its previous PerspectiveMapping, or none, and PieDevicePoint then falls
        /// back to flat coordinates.
        /// </summary>
        void AdjustPerspectiveMapping()
        {

            if (this.width > 0 && this.height > 0)
            {
                if (this.PerspectiveMapping == null)
                {
                    this.PerspectiveMapping = new PerspectiveMapping(this.width, this.height, 0.5, -1.5, 1.5);
                }
                else
                {
                    this.PerspectiveMapping.UpdateMapping(this.width, this.height);
                }
            }
        }
        internal Collection<AxisCoordinatesMapping> AxisMappingCollection
        {
            get;
            private set;
        }

        /// <summary>
        /// Registers the mapping and immediately sizes it from the current Width, Height, depth and
        /// frame.
        /// </summary>
        internal void AddAxisMapping(AxisCoordinatesMapping axisMapping)
        {
            this.AxisMappingCollection.Add(axisMapping);
            this.AdjustAxisLenght(axisMapping);
        }
        internal AxisCoordinatesMapping XAxisMapping { get; set; }
        internal AxisCoordinatesMapping YAxisMapping { get; set; }

        #region properties
        #region target range dimensions
        /// <summary>
        /// Width of the drawing area.
        /// </summary>
        public double Width
        {
            get { return this.width; }
            set
            {
                this.width = value;
                // Each size change rebuilds the perspective and recomputes the pie. Setting Width
                // and then Height therefore computes the pie twice, the first time with the old
                // height.
                this.AdjustPerspectiveMapping();
                this.ComputePieParameters();
            }
        }

        /// <summary>
        /// Height of the drawing area.
        /// </summary>
        public double Height
        {
            get { return this.height; }
            set
            {
                this.height = value;
                this.AdjustPerspectiveMapping();
                this.ComputePieParameters();
            }
        }
        public double Depth { get; set; }

        /// <summary>
        /// Depth used for drawing; zero when the chart is not 3D.
        /// </summary>
        public double ActualDepth
        {
            get
            {
                // A 2D chart reports zero depth, which removes the depth offsets from the axis
                // target ranges and from constant lines.
                if (!this.Is3D)
                {
                    return 0;
                }
                return this.Depth;
            }
        }

        public bool IsHorizontal
        {
            get { return this.isHorizontal; }
            set
            {
                this.isHorizontal = value;
                // Nothing is pushed while either axis mapping is still null. Otherwise the X axis
                // runs horizontally only when the chart is not horizontal, and both target ranges
                // are rebuilt for the new direction.
                if (this.XAxisMapping != null && this.YAxisMapping != null)
                {
                    this.XAxisMapping.IsHorizontal = !this.isHorizontal;
                    this.YAxisMapping.IsHorizontal = this.isHorizontal;
                    this.AdjustAxisLenght(this.XAxisMapping);
                    this.AdjustAxisLenght(this.YAxisMapping);
                }
            }
        }
        public bool Is3D
        {
            get { return this.is3D; }
            set
            {
                this.is3D = value;
            }
        }
        public bool IsRadar { get; set; }
        public bool IsNegative 
        { 
            get 
            {
                // Each of the three conditions flips the result. A horizontal chart with a
                // reversed X axis gives false, and a horizontal chart with both axes reversed
                // gives true.
                bool isNegative = false;
                if (this.IsHorizontal) isNegative = true;
                if (this.XAxisMapping.Reversed) isNegative = !isNegative;
                if (this.YAxisMapping.Reversed) isNegative = !isNegative;
                return isNegative;
            }
        }
        #endregion

        #region main methods
        /// <summary>
        /// Converts data values to logical coordinates.
        /// </summary>
        public Point Data2Logical(object x, object y)
        {
            return new Point
            ( this.XAxisMapping.Data2Logical(x)
            , this.YAxisMapping.Data2Logical(y)
            );
        }
        
        /// <summary>
        /// Passes each fraction to its own axis mapping; ConstantRange passes 0 for a band's start
        /// and 1 for its end on string axes.
        /// </summary>
        public System.Windows.Point Data2Logical(object x, double xWidthFraction, object y, double yWidthFraction)
        {
            return new System.Windows.Point
            (this.XAxisMapping.Data2Logical(x, xWidthFraction)
            , this.YAxisMapping.Data2Logical(y, yWidthFraction)
            );
        }

        public System.Windows.Point Data2Target(object x, object y)
        {
            Point point = this.Data2Logical(x, y);
            return this.Logical2Target(point.X, point.Y);
        }
        public System.Windows.Point Data2Target(object x, double xWidthFraction, object y, double yWidthFraction)
        {
            Point point = this.Data2Logical(x, xWidthFraction, y, yWidthFraction);
            return this.Logical2Target(point.X, point.Y);
        }

        /// <summary>
        /// Runs the full chain from data to logical to target to device, and z is handed to each
        /// axis mapping's Target2Device.
        /// </summary>
        public System.Windows.Point Data2Device(object x, object y, double z)
        {
            Point point = this.Data2Target(x, y);
            return this.Target2Device(point.X, point.Y, z);
        }

        public System.Windows.Point Data2Device(object x, double xWidthFraction, object y, double yWidthFraction, double z)
        {
            Point point = this.Data2Target(x, xWidthFraction, y, yWidthFraction);
            return this.Target2Device(point.X, point.Y, z);
        }

        /// <summary>
        /// Converts logical coordinates to target coordinates.
        /// </summary>
        public Point Logical2Target(double x, double y)
        {
            return new Point
              ( this.XAxisMapping.Logical2Target(x)
              , this.YAxisMapping.Logical2Target(y)
              );
        }

        /// <summary>
        /// Converts logical coordinates to device coordinates, using target space as intermediate step.
        /// </summary>
        public System.Windows.Point Logical2Device(double x, double y, double z)
        {
            Point target = this.Logical2Target(x, y);
            return this.Target2Device(target.X, target.Y, z);
        }

        /// <summary>
        /// Converts target coordinates to device coordinates.
        /// </summary>
        public System.Windows.Point Target2Device(Point p, double z)
        {
            return this.Target2Device(p.X, p.Y, z);
        }

        /// <summary>
        /// Converts target coordinates to device coordinates.
        /// </summary>
        public System.Windows.Point Target2Device(double x, double y, double z)
        {
            // In a horizontal chart the Y axis supplies device X and the X axis supplies device Y,
            // matching the IsHorizontal flags set on the axis mappings.
            if (this.IsHorizontal)
            {
                return new System.Windows.Point
                    ( this.YAxisMapping.Target2Device(y, z) 
                    , this.XAxisMapping.Target2Device(x, z) 
                    );
            }
            else
            {
                return new System.Windows.Point
                    ( this.XAxisMapping.Target2Device(x, z) 
                    , this.YAxisMapping.Target2Device(y, z) 
                    );
            }
        }

        /// <summary>
        /// Turns a device point back into an X data value and reads device Y in a horizontal chart.
        /// Returns null while no X axis mapping is set; YCoordinate below mirrors this for the Y
        /// axis.
        /// </summary>
        internal object XCoordinate(System.Windows.Point devicePoint)
        {
            if (this.XAxisMapping == null)
            {
                return null;
            }
            if (this.IsHorizontal) return this.XAxisMapping.Device2Data(devicePoint.Y);
            return this.XAxisMapping.Device2Data(devicePoint.X);
        }


        public object YCoordinate(System.Windows.Point devicePoint)
        {
            if (this.YAxisMapping == null)
            {
                return null;
            }
            if (this.IsHorizontal) return this.YAxisMapping.Device2Data(devicePoint.X);
            return this.YAxisMapping.Device2Data(devicePoint.Y);
        }
        #endregion

        /// <summary>
        /// Returns half the width and one and a half times the height, with the two sizes swapped
        /// in a horizontal chart. For a 400 by 300 area this is (200, 450).
        /// </summary>
        public System.Windows.Point GetTargetViewPoint()
        {
            if (this.IsHorizontal)
            {
                return new Point(this.Height * 0.5, this.Width * 1.5);
            }
            return new System.Windows.Point(this.Width * 0.5, this.Height * 1.5);
        }

        internal void AdjustAxisLengths()
        {
            this.AdjustAxisLenght(this.XAxisMapping);
            this.AdjustAxisLenght(this.YAxisMapping);
        }

        internal Thickness CoordinateSystemFrameThickness { get; set; }

        /// <summary>
        /// Sizes every axis in the collection, secondary ones included; a null collection is
        /// ignored.
        /// </summary>
        internal void AdjustAxisLengths(AxisCollection allAxes)
        {
            if (allAxes != null)
            {
                foreach (Axis axis in allAxes)
                {
                    this.AdjustAxisLenght(axis.AxisMapping);
                }
            }
        }

        internal void AdjustAxisLenght(AxisCoordinatesMapping axisMapping)
        {
            axisMapping.Depth = this.ActualDepth;
            axisMapping.DrawingHeight = this.Height;
            Thickness frame = this.CoordinateSystemFrameThickness;
            double targetMinX = frame.Left;
            double targetMaxX = this.Width - frame.Right;
            double targetMinY = frame.Bottom;
            double targetMaxY = this.Height - frame.Top;

            // If the frame leaves no room, the previous target ranges stay in place, although
            // depth and drawing height were already updated above.
            if (targetMinX >= targetMaxX || targetMinY >= targetMaxY)
            {
                return;
            }
            if (axisMapping.IsHorizontal)
            {
                // Example: width 400, frame left 40 and right 10, depth 10 in 3D give (40, 390,
                // 45, 385). Half the depth is trimmed from each end of the second pair.
                axisMapping.SetTargetRanges(targetMinX, targetMaxX, targetMinX + 0.5 * this.ActualDepth, targetMaxX - 0.5 * this.ActualDepth);
            }
            else
            {
                // Example: height 300, frame bottom 30 and top 10, depth 10 give (30, 285, 40,
                // 290). The first pair loses half the depth at its top and the second pair a full
                // depth at its bottom.
                axisMapping.SetTargetRanges(targetMinY, targetMaxY - 0.5 * this.ActualDepth, targetMinY + this.ActualDepth, targetMaxY);
            }
        }

        #region polar
        internal double RadarCenterX
        {
            get { return this.Width / 2.0; }
        }
        internal double RadarCenterY
        {
            get { return this.Height / 2.0; }
        }
        /// <summary>
        /// Radius of the largest circle centred in the area. For 400 by 300 this is 150, since
        /// RadarMargin is 0.
        /// </summary>
        internal double RadarRadius
        {
            get { return Math.Min(this.Width, this.Height) / 2.0 - this.RadarMargin; }
        }

        internal double RadarMargin
        {
            get { return 0; }
        }

        /// <summary>
        /// Polar placement: target X chooses the angle and target Y the distance from the radar
        /// centre.
        /// </summary>
        Point Target2Radar(double targetX, double targetY)
        {
            double angle = this.TargetX2Angle(targetX);
            double radius = this.TargetY2Radius(targetY);
            return new Point
                  ( RadarCenterX + radius * Math.Cos(angle)
                  , RadarCenterY + radius * Math.Sin(angle)
                  );
        }

        /// <summary>
        /// Shifts logical X by the logical value of the X axis minimum before mapping it to target
        /// space.
        /// </summary>
        internal Point Logical2Radar(double logicalX, double logicalY)
        {
            double logicalXMin = this.XAxisMapping.Data2Logical(this.XAxisMapping.ActualMinValue);
            Point target = this.Logical2Target(logicalX - logicalXMin, logicalY);
            return this.Target2Radar(target.X, target.Y);
        }
        internal double LogicalY2Radius(double logicalY)
        {
            return this.TargetY2Radius(this.YAxisMapping.Logical2Target(logicalY));
        }
        /// <summary>
        /// Scales linearly so the full Y target length reaches RadarRadius. With radius 150, a
        /// target Y of half the length gives 75.
        /// </summary>
        internal double TargetY2Radius(double targetY)
        {
            return this.RadarRadius * targetY / this.YAxisMapping.TargetLength;
        }

        internal double LogicalX2Angle(double logicalX)
        {
            return this.TargetX2Angle(this.XAxisMapping.Logical2Target(logicalX));
        }
        internal double TargetX2Angle(double targetX)
        {

            double logicalMin = this.XAxisMapping.Dimension.GetRadarLogicalMin(this.XAxisMapping.ActualRegisteredMinValue);
            double targetMin = this.XAxisMapping.Data2Target(this.XAxisMapping.ActualMinValue, 0);
            double targetMin2 = this.XAxisMapping.Logical2Target(logicalMin);
            double targetMax = this.XAxisMapping.Data2Target(this.XAxisMapping.ActualMaxValue, 1);
            // The span between the minimum value at fraction 0 and the maximum value at fraction 1
            // maps to a full turn of 2π, measured from targetMin2 and shifted by π/2. A targetX
            // equal to targetMin2 gives π/2, and a point halfway along the span gives 3π/2.
            return Math.PI * (2 * (targetX - targetMin2) / (targetMax - targetMin) + 0.5);
        }
        #endregion

        internal double PieLabelTargetRangeX0 { get; set; }
        internal double PieLabelTargetRangeX1 { get; set; }
        internal double PieLabelTargetRangeY0 { get; set; }
        internal double PieLabelTargetRangeY1 { get; set; }
        internal double RelativeOuterCircleRadius { get; set; }
        internal double RelativeInnerCircleRadius { get; set; }
        /// <summary>
        /// Both the shift allowance and the radius reduction are subtracted from the pie radius, so
        /// changing either recomputes the pie.
        /// </summary>
        internal double AllowMaximumPieShift
        {
            get { return this.allowMaximumPieShift; }
            set
            {
                this.allowMaximumPieShift = value;
                this.ComputePieParameters();
            }
        }

        internal double PieRadiusReduction
        {
            get { return this.pieRadiusReduction; }
            set
            {
                this.pieRadiusReduction = value;
                this.ComputePieParameters();
            }
        }

        public double PieAngleBegin { get; set; }
        public double PieAngleEnd { get; set; }

        public double? PieThickness
        {
            get { return this.pieThickness; }
            internal set 
            {
                this.pieThickness = value;
                this.ComputePieParameters();
            }
        }

        public System.Windows.Point PieCenter
        {
            get
            {
                // Lazily defaults the centre to the middle of the area and stores it. It moves
                // again only when the moving-centre computation overwrites it or
                // InitializePieCoordinates clears it.
                if (double.IsNaN(this.xcPie) || double.IsNaN(this.ycPie))
                {
                    this.xcPie = this.Width * 0.5;
                    this.ycPie = this.Height * 0.5;
                }
                return new Point(this.xcPie, this.ycPie);
            }
        }

        internal void InitializePieCoordinates()
        {
            // The centre is cleared before PieRadiusReduction is set to 0, because that setter
            // recomputes the pie. A fixed-centre layout therefore starts again from the middle of
            // the area.
            this.xcPie = double.NaN;
            this.ycPie = double.NaN;
            this.PieRadiusReduction = 0;
        }

        internal void ComputePieParameters()
        {
            if (this.AllowMovingPieCenter)
            {
                this.ComputePieParametersWithMovingCenter();
            }
            else
            {
                this.ComputePieParametersWithFixedCenter();
            }
        }

        internal void ComputePieParametersWithFixedCenter()
        {
            // The radius is half the smaller side times RelativeOuterCircleRadius, minus the shift
            // allowance and reduction, and never below 10. For 400 by 300 with 0.9 and nothing
            // subtracted this is 135.
            this.PieRadius = Math.Min(this.Width, this.Height) * 0.5;
            this.PieRadius *= this.RelativeOuterCircleRadius;
            this.PieRadius -= this.AllowMaximumPieShift;
            this.PieRadius -= this.PieRadiusReduction;
            this.PieRadius = Math.Max(10, this.PieRadius);

            // centerOffsetY is zeroed first because PieDevicePoint adds it to the two points
            // measured next.
            this.centerOffsetY = 0;
            Point point0 = this.PieDevicePoint(this.PieRadius, 90, 0, 0, 0);
            Point point1 = this.PieDevicePoint(this.PieRadius, 270, this.ActualPieThickness, 0, 0);
            // Moves the pie vertically so the midpoint between the rim point at 90 degrees and the
            // point at 270 degrees with the full thickness lands at half the height.
            this.centerOffsetY = - (point0.Y + point1.Y - this.Height) * 0.5;
        }

        internal void ComputePieParametersWithMovingCenter()
        {
            // Samples 21 angles across the swept arc to find the bounding box of the unit arc. The
            // box is seeded at 0, so the centre always lies inside it, and the box is then scaled
            // to fit the area.
            double minSinus = 0;
            double maxSinus = 0;
            double minCosinus = 0;
            double maxCosinus = 0;
            int slices = 20;
            double angleShift = ((this.PieAngleEnd - this.PieAngleBegin) / slices) * (Math.PI / 180.0);
            double angle = this.PieAngleBegin * (Math.PI / 180.0);
            for (int i = 0; i <= slices; i++)
            {
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                minCosinus = Math.Min(minCosinus, cos);
                maxCosinus = Math.Max(maxCosinus, cos);
                minSinus = Math.Min(minSinus, sin);
                maxSinus = Math.Max(maxSinus, sin);
                angle += angleShift;
            }
            double dx = (maxCosinus - minCosinus);
            double dy = (maxSinus - minSinus);
            double scaleX = this.Width * this.RelativeOuterCircleRadius / dx;
            double scaleY = this.Height * this.RelativeOuterCircleRadius / dy;
            double scale = Math.Min(scaleX, scaleY);
            double targetWidth = dx * scale;
            double targetHeight = dy * scale;
            
            // Example: a 0 to 180 degree pie in 400 by 300 with factor 0.9 gives dx 2, dy 1 and
            // scale min(180, 270) = 180. The centre is then (20 + 180, 60 - 0) = (200, 60), and
            // the half disc spans Y 60 to 240. A full 360 degree pie gives dx = dy = 2 and a
            // centre in the middle of the area.
            this.xcPie = (this.Width - targetWidth) / 2 - scale * minCosinus;
            this.ycPie = (this.Height - targetHeight) / 2 - scale * minSinus;

            // The fitted scale is the outer radius before the allowance and reduction are
            // subtracted, and the floor of 10 stops a small area from giving a zero or negative
            // radius.
            this.PieRadius = scale;
            this.PieRadius -= this.AllowMaximumPieShift;
            this.PieRadius -= this.PieRadiusReduction;
            this.PieRadius = Math.Max(10, this.PieRadius);

            Point point0 = this.PieDevicePoint(this.PieRadius, 90, 0, 0, 0);
            Point point1 = this.PieDevicePoint(this.PieRadius, 270, this.ActualPieThickness, 0, 0);
        }

        public double ActualPieThickness
        {
            get
            {
                // Zero in 2D. In 3D an explicit PieThickness wins, otherwise 15 percent of the
                // smaller side is used, which is 45 for a 400 by 300 area.
                if (!this.Is3D) return 0;
                if (this.PieThickness.HasValue)
                {
                    return this.PieThickness.Value;
                }
                return 0.15 * Math.Min(this.Width, this.Height);
            }
        }
        public double PieRadius { get; internal set; }

        public System.Windows.Point PieDevicePoint(double radius, double angle, double height, double shiftAngle, double shift)
        {
            // The point sits at the given angle in degrees and radius around the centre, after the
            // centre is first moved by shift along shiftAngle. In 3D, device X comes from the
            // point at height 0 and device Y from the point raised by height, both through the
            // perspective, and the stored centre offsets are added.
            Point center = this.PieCenter;
            double xShift = center.X + Math.Cos(shiftAngle * (Math.PI / 180)) * shift;
            double yShift = center.Y + Math.Sin(shiftAngle * (Math.PI / 180)) * shift;
            double co = Math.Cos(angle * (Math.PI / 180));
            double si = Math.Sin(angle * (Math.PI / 180));
            double x = xShift + radius * co;
            double y = yShift + radius * si;

            if (this.is3D && this.PerspectiveMapping != null)
            {
                Point point0 = this.PerspectiveMapping.MapPerspective(x, y, height);
                Point point1 = this.PerspectiveMapping.MapPerspective(x, y, 0);
                return new Point(point1.X + this.centerOffsetX, point0.Y + this.centerOffsetY);
            }
            else
            {
                return new Point(x, y);
            }
        }

        #endregion
    }
}
