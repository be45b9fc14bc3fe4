/*
 * A funnel slice that holds a value, its colors and a data source, and draws itself as filled
 * polygons on its own canvas. Render prepares the shared FunnelGeometry and walks angles through
 * Polar at the slice's heights H0 and H1. It builds one ellipse for the top face and one outline
 * for the side, and passes each point list to FillLine. Colors come from the owning Funnel's
 * palette when a palette index is set, and from the segment's own colors otherwise. Geometry, H0,
 * H1 and, for palette colors, Funnel must be set before Render.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Utils;
namespace ComponentArt.Win.DataVisualization.Charting {
    public class FunnelSegment: DependencyObject {
        internal FunnelSegment() {
            // Created once and reused: Render clears and refills it, and the animator targets it.
            this.Visual = new System.Windows.Controls.Canvas();
            this.DataLinks = new DataLinks(this);
            this.TopColor = System.Windows.Media.Color.FromArgb(200, 180, 180, 255);
            this.SideColor = System.Windows.Media.Color.FromArgb(200, 255, 20, 25);
            // An index of -1 means no palette entry, so ActualSideColor and ActualTopColor fall
            // back to SideColor and TopColor.
            SideColorPaletteIndex = -1;
            TopColorPaletteIndex = -1;
        }
        public double Value {
            get;
            set;
        }
        public System.Windows.Media.Color TopColor {
            get;
            set;
        }
        public System.Windows.Media.Color SideColor {
            get;
            set;
        }
        public System.Windows.Media.Brush Brush {
            get {
                return new System.Windows.Media.SolidColorBrush(this.ActualSideColor);
            }
            set {

            }
        }
        public double PromotionFrequency {
            get {
                // Percentage of this value reaching the next segment, e.g. Value 200 and
                // Next.Value 50 give 25; the last segment gives 0, and a Value of 0 yields
                // infinity or NaN from double division.
                return this.Next == null ? 0 : this.Next.Value / this.Value * 100;
            }
            set {
                //ReadOnly
            }
        }
        public FunnelSegment Next {
            get;
            set;
        }
        public ChartAppearance Appearance {
            get {
                return this.Funnel.Appearance;
            }
        }
        public string Label { get; set; }
        internal Funnel Funnel { get; set; }
        internal int SideColorPaletteIndex { get; set; }
        internal int TopColorPaletteIndex { get; set; }
        internal System.Windows.Media.Color ActualSideColor {
            get {
                // A non-negative index reads the color from the owning Funnel, which must then be
                // set.
                return this.SideColorPaletteIndex >= 0 ? this.Funnel.ActualSegmentColor(this.SideColorPaletteIndex) : this.SideColor;
            }
        }
        internal System.Windows.Media.Color ActualTopColor {
            get {
                return this.TopColorPaletteIndex >= 0 ? this.Funnel.ActualSegmentColor(this.TopColorPaletteIndex) : this.TopColor;
            }
        }
        /// <summary>
        /// H0 and H1 bound this slice along the geometry's height axis and are passed to Polar as
        /// its H argument.
        /// </summary>
        internal double H0 {
            get;
            set;
        }
        internal double H1 {
            get;
            set;
        }
        internal System.Windows.Controls.Canvas Visual {
            get;
            private set;
        }
        internal FunnelGeometry Geometry {
            get;
            set;
        }
        internal System.Windows.Controls.Canvas Render() {
            // Clearing first lets Render run again without stacking old polygons.
            this.Visual.Children.Clear();
            this.Visual.Width = this.Geometry.Width;
            this.Visual.Height = this.Geometry.Height;
            // Derives the center, radii and neck height that every later Polar call relies on.
            this.Geometry.PrepareCoordinates();
            var hn = this.Geometry.FunnelHNeck;
            const int CIRCLE_SEGMENTS = 20;
            const double DELTA_ANGLE = Math.PI / CIRCLE_SEGMENTS;
            var borderPoints = new Collection<Point>();
            //From right to left:
            for(int i = 0; i < CIRCLE_SEGMENTS * 2; ++i)
                borderPoints.Add(this.Geometry.Polar(i * DELTA_ANGLE, this.H0));
            borderPoints.Add(new Point(borderPoints[0].X, borderPoints[0].Y));
            var points = new Collection<Point>();
            //From right to left:
            // Upper half:
            for(int i = 0; i < CIRCLE_SEGMENTS + 1; ++i)
                points.Add(this.Geometry.Polar(i * DELTA_ANGLE, this.H0));
            // When the neck lies strictly inside the slice, this vertex lets the outline bend
            // where the radius stops narrowing instead of cutting straight from H0 to H1.
            if(this.H0 < hn && hn < this.H1)
                points.Add(this.Geometry.Polar(Math.PI, hn));
            // Lower half:
            for(int i = 0; i < CIRCLE_SEGMENTS + 1; ++i)
                points.Add(this.Geometry.Polar(Math.PI - i * DELTA_ANGLE, this.H1));
            if(this.H0 < hn && hn < this.H1)
                points.Add(this.Geometry.Polar(0, hn));
            points.Add(new Point(points[0].X, points[0].Y));
            // The top is added before the side, so the side polygon paints over the ellipse where
            // they overlap.
            this.DrawTop(borderPoints);
            this.DrawSide(points);
            return this.Visual;
        }
        private void DrawTop(Collection<Point> points) {
            FillLine(points, this.GetTopBrush());
        }
        private void FillLine(Collection<Point> points, System.Windows.Media.Brush brush) {
            var p = new Polygon();
            var pc = new System.Windows.Media.PointCollection();
            for(int i = 0; i < points.Count; ++i)
                pc.Add(points[i]);
            p.Points = pc;
            p.Fill = brush;
            this.Visual.Children.Add(p);
        }
        private System.Windows.Media.Brush GetTopBrush() {
            // Angle 0 makes a horizontal gradient from the top color darkened by 0, which is black
            // with the same alpha, to the top color.
            return new System.Windows.Media.LinearGradientBrush(new System.Windows.Media.GradientStopCollection() {
                new System.Windows.Media.GradientStop(){ Color = this.Dark(this.ActualTopColor, 000), Offset = 0 },
                new System.Windows.Media.GradientStop(){ Color = this.ActualTopColor, Offset = 1 }
            },0);
        }
        private void DrawSide(Collection<Point> points) {
            this.FillLine(points, this.GetSideBrush());
            if(this.Geometry.HasReflection) {
                // Each call overlays a translucent band between two angles in degrees: white bands
                // of rising alpha near 140 degrees, and a dark one from 30 to 60. They come after
                // the side fill so they sit on top.
                this.DrawReflection(120, 155, System.Windows.Media.Color.FromArgb(032, 255, 255, 255));
                this.DrawReflection(135, 145, System.Windows.Media.Color.FromArgb(064, 255, 255, 255));
                this.DrawReflection(139, 141, System.Windows.Media.Color.FromArgb(064, 255, 255, 255));
                this.DrawReflection( 30,  60, System.Windows.Media.Color.FromArgb(024, 000, 000, 000));
            }
        }
        private void DrawReflection(double angleDeg0, double angleDeg1, System.Windows.Media.Color color) {
            Collection<Point> reflection = new Collection<Point>();
            var angle0 = angleDeg0 * Math.PI / 180;
            var angle1 = angleDeg1 * Math.PI / 180;
            // Vertices go along angle1 from H0 to H1 through the neck when it lies inside the
            // slice, then back along angle0; Polygon closes the shape.
            reflection.Add(this.Geometry.Polar(angle0, this.H0));
            reflection.Add(this.Geometry.Polar(angle1, this.H0));
            if(this.H0 < this.Geometry.FunnelHNeck && this.Geometry.FunnelHNeck < this.H1)
                reflection.Add(this.Geometry.Polar(angle1, this.Geometry.FunnelHNeck));
            reflection.Add(this.Geometry.Polar(angle1, this.H1));
            reflection.Add(this.Geometry.Polar(angle0, this.H1));
            if(this.H0 < this.Geometry.FunnelHNeck && this.Geometry.FunnelHNeck < this.H1)
                reflection.Add(this.Geometry.Polar(angle0, this.Geometry.FunnelHNeck));
            this.FillLine(reflection, new System.Windows.Media.SolidColorBrush(color));
        }
        private System.Windows.Media.Brush GetSideBrush() {
            // With no tilt and no reflection a flat fill is used; otherwise a horizontal gradient
            // from the side color to black.
            if(this.Geometry.RadiusRatio == 0 && !this.Geometry.HasReflection)
                return new System.Windows.Media.SolidColorBrush(this.ActualSideColor);
            else
                return new System.Windows.Media.LinearGradientBrush(new System.Windows.Media.GradientStopCollection() {
                    new System.Windows.Media.GradientStop(){ Color = this.ActualSideColor, Offset = 0 },
                    new System.Windows.Media.GradientStop(){ Color = this.Dark(this.ActualSideColor, 000), Offset = 1 }
                },0);
        }
        private System.Windows.Media.Color Dark(System.Windows.Media.Color c, int darkness) {
            // Scales each channel by darkness/255 in integer arithmetic and keeps alpha, e.g. R
            // 200 with darkness 128 gives 100.
            return System.Windows.Media.Color.FromArgb(
                c.A,
                (byte)(c.R * darkness / 255),
                (byte)(c.G * darkness / 255),
                (byte)(c.B * darkness / 255));
        }
        private System.Windows.Media.Color Light(System.Windows.Media.Color c, int whiteness) {
            // Adds whiteness to each channel, capped at 255, e.g. 200 plus 80 gives 255.
            return System.Windows.Media.Color.FromArgb(
                c.A,
                (byte)Math.Min(255, c.R + whiteness),
                (byte)Math.Min(255, c.G + whiteness),
                (byte)Math.Min(255, c.B + whiteness));
        }
        internal DataLinks DataLinks {
            get;
            private set;
        }
        private object dataSource;
        public object DataSource {
            get {
                return this.dataSource;
            }
            set {
                // object.Equals handles null on either side; DataLinks is told only about a
                // changed source.
                if(!object.Equals(this.dataSource, value)) {
                    this.dataSource = value;
                    this.DataLinks.SetDataSource(this.dataSource);
                }
            }
        }
        private Animator actualAnimator;
        internal Animator ActualAnimator {
            get {
                // Built on first access and then cached, fading in this segment's Visual.
                return this.actualAnimator == null ? this.actualAnimator = new FadeInAnimator() {
                    TargetObject = this.Visual,
                    BeginTime = 0,
                    Duration = 1000
                } : this.actualAnimator;
            }
        }
    }
}
