using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    /// <summary>
    /// Represents a typed range of values in a linear scale that appear in a custom color.
    /// </summary>
    public class LinearRange : Range
    {
        /// <summary>
        /// Draw is skipped until the template has hooked the child groups into the gauge canvases.
        /// </summary>
        private bool templateApplied;

        //Creates the strip, tick marks and annotations as composite children.
        private LinearStrip strip;
        private LinearTickMarkGroup tickMarks;
        private LinearAnnotationGroup annotations;

        //Contains the items inside the strip, tick marks and annotations containers in the template.
        private Canvas stripCanvas;
        private Canvas tickMarkCanvas;
        private Canvas annotationCanvas;

        //Holds the calculated size of the range.
        private double calculatedSize;

        /// <summary>
        /// Child groups are built here, before the template, so OnApplyTemplate can add them to the
        /// gauge canvases.
        /// </summary>
        public LinearRange()
        {
            this.DefaultStyleKey = typeof(LinearRange);

            this.strip = new LinearStrip(Context);
            this.tickMarks = new LinearTickMarkGroup(Context);
            this.annotations = new LinearAnnotationGroup(Context);
        }

        internal double CalculatedSize
        { get { return this.calculatedSize; } }

        internal LinearAnnotationGroup Annotations
        { get { return this.annotations; } }

        internal LinearTickMarkGroup TickMarks
        { get { return this.tickMarks; } }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            LinearGauge gauge = this.ScaleContext.Gauge as LinearGauge;

            // Children go onto the gauge's shared canvases, so every range draws into the same
            // strip, tick mark and annotation layers.
            this.stripCanvas = gauge.StripCanvas;
            this.stripCanvas.Children.Add(this.strip);

            this.tickMarkCanvas = gauge.TickMarkCanvas;
            this.tickMarkCanvas.Children.Add(this.tickMarks);

            this.annotationCanvas = gauge.AnnotationCanvas;
            this.annotationCanvas.Children.Add(this.annotations);

            this.templateApplied = true;
        }

        protected override void Draw()
        {
            base.Draw();
            if (!templateApplied)
                return;

            // Size must be worked out before the children draw, since they read CalculatedSize.
            this.CalculateLocalGeometry();

            this.tickMarks.Draw();
            this.strip.Draw();
            this.annotations.Draw();
        }


        /// <summary>
        /// Calculates local geometry parameters, such as range size, relative to the scale size.
        /// </summary>
        private void CalculateLocalGeometry()
        {
            // Range length is a fraction of the scale length: scale 400 and Size 0.5 gives 200.
            this.calculatedSize = ((this.ScaleContext.Scale as LinearScale).CalculatedSize * this.Size);
        }


        public double CalculateDefaultStep()
        {
            // About one tick every 40 units of size: a size of 200 gives 5 intervals, passed on as
            // 6.
            int numTicksAtDefaultStep = (int)Math.Round(this.CalculatedSize / 40);
            return CalculateDefaultStep(numTicksAtDefaultStep + 1);
        }


        internal Point[] CalculatePointRange(int totalCount)
        {
            LinearScale scale = this.ScaleContext.Scale as LinearScale;
            return scale.CalculatePointRange(this.MinValue, this.MaxValue, totalCount);
        }

        public override void OnApplyTheme()
        {
            tickMarks.Theme = Theme;
            annotations.Theme = Theme;
        }
    }
}
