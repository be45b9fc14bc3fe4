/*
 * Ties a radial range's strip, tick marks and annotations to the gauge. The range creates the
 * three pieces with its context and places them on the gauge's strip, tick-mark and annotation
 * canvases when its template is applied. On each Draw it recomputes its radius before asking them
 * to draw, because the strip's outline uses that radius.
 */
using System.Windows;
using System.Windows.Controls;
namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class RadialRange : Range {

        #region Fields

        bool templateApplied;
        RadialStrip strip;
        RadialTickMarkGroup tickMarks;
        RadialAnnotationGroup annotations;
        Canvas stripCanvas;
        Canvas tickMarkCanvas;
        Canvas annotationCanvas;

        double calculatedSize;
        bool firstDraw = true;

        #endregion

        #region Constructors

        public RadialRange() {
            DefaultStyleKey = typeof(RadialRange);
            strip = new RadialStrip(Context);
            tickMarks = new RadialTickMarkGroup(Context);
            annotations = new RadialAnnotationGroup(Context);
        }

        #endregion

        #region Properties

        internal double CalculatedSize {
            get {
                return calculatedSize;
            }
        }

        internal RadialAnnotationGroup Annotations {
            get {
                return annotations;
            }
        }

        internal RadialTickMarkGroup TickMarks {
            get {
                return tickMarks;
            }
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            RadialGauge gauge = this.ScaleContext.Gauge as RadialGauge;
            stripCanvas = gauge.StripCanvas;
            stripCanvas.Children.Add(strip);
            tickMarkCanvas = gauge.TickMarkCanvas;
            tickMarkCanvas.Children.Add(tickMarks);
            annotationCanvas = gauge.AnnotationCanvas;
            annotationCanvas.Children.Add(annotations);
            templateApplied = true;
        }

        public override void OnApplyTheme() {
            // Only the tick marks and annotations take the theme.
            tickMarks.Theme = Theme;
            annotations.Theme = Theme;
        }

        protected override void Draw() {
            base.Draw();
            if (!templateApplied) {
                return;
            }
            // This must run first, since the children draw from CalculatedSize.
            CalculateLocalGeometry();
            tickMarks.Draw();
            strip.Draw();
            annotations.Draw();
        }

        private void CalculateLocalGeometry() {
            double scaleSize = (this.ScaleContext.Scale as RadialScale).CalculatedSize;
            // Size is a fraction of the scale radius: 0.8 on a scale of 150 gives 120.
            calculatedSize = scaleSize * Size;
        }

        public double CalculateDefaultStep() {
            // Allows about one step per 80 pixels of arc, plus one: a sweep of 4.712 rad at radius
            // 120 gives round(7.07) + 1 = 8.
            int totalCount = (int)System.Math.Round(System.Math.Abs((this.ScaleContext.Scale as RadialScale).CalculatedRotationAngle) * CalculatedSize / 80) + 1;
            return CalculateDefaultStep(totalCount);
        }

        internal double[] CalculateAngleRange(int totalCount) {
            return (this.ScaleContext.Scale as RadialScale).CalculateAngleRange(MinValue, MaxValue, totalCount);
        }

        #endregion

    }
}
