/*
 * Lays out a radial gauge whose frame, background and cover canvases are each scaled uniformly to
 * fit the control and centered. Inner content is placed relative to the fitted frame. The frame
 * canvas's own size is the reference: CalculateGaugeDimensions derives the fitted gauge size and
 * margins from it, ArrangeInnerElement reads them, and Draw recomputes them each time. Changing
 * Type reapplies the default theme, and the Theme setter picks a style keyed by the type name.
 */
using System.Windows;
using System;
using System.Windows.Media;
using ComponentArt.Silverlight.UI;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    public class RadialGauge : ScaledGauge
    {
        public static DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(RadialGaugeType), typeof(RadialGauge), new PropertyMetadata(OnTypeChanged));

        private bool templateApplied;

        private double leftMargin;
        private double topMargin;

        private Theme theme;

        public RadialGauge()
        {
            Type = RadialGaugeType.Circular;
            ApplyDefaultTheme();
        }

        public RadialGaugeType Type
        {
            get
            {
                return (RadialGaugeType)GetValue(TypeProperty);
            }
            set
            {
                // After the template is applied, setting Type through this property is silently
                // ignored.
                if (templateApplied) return;
                SetValue(TypeProperty, value);
            }
        }

        public override Theme Theme
        {
            get
            {
                return theme;
            }
            set
            {
                theme = value;
                // The style key is the enum name of Type. A null theme leaves Style unchanged.
                if (theme != null)
                    Style = (Style)Theming.GetResource(Theme, Type.ToString());
                OnApplyTheme();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Dimensions are computed before inner content is arranged, because
            // ArrangeInnerElement reads the margins and the gauge size.
            this.CalculateGaugeDimensions();

            foreach (RadialScale s in Scales)
                if (s.ScaleLayout == null) s.ScaleLayout = this.ScaleLayout;

            templateApplied = true;

            foreach (FrameworkElement child in this.InnerContent)
            {
                this.ArrangeInnerElement(child);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = base.MeasureOverride(availableSize);

            // With unbounded space the frame's aspect ratio sets the size. For example, a 300×200
            // frame given width 600 and unlimited height measures 600×400. If both sides are
            // unbounded or the frame has no size, the base measurement is used.
            if (Double.IsInfinity(availableSize.Width) || Double.IsInfinity(availableSize.Height))
            {
                if (canvasFrame != null)
                {
                    var frameSize = GetLayoutSize(canvasFrame);
                    if (frameSize.Width != 0 && frameSize.Height != 0)
                    {
                        var width = availableSize.Width;
                        if (!Double.IsInfinity(width))
                            return new Size(width, width * frameSize.Height / frameSize.Width);
                        var height = availableSize.Height;
                        if (!Double.IsInfinity(height))
                            return new Size(height * frameSize.Width / frameSize.Height, height);
                    }
                }
                return size;
            }

            // Bounded space is claimed in full, and the frame is fitted inside it later.
            return availableSize;
        }

        protected override void ArrangeInnerElement(FrameworkElement element)
        {
            double top = GetTop(element);
            double left = GetLeft(element);
            var mappingMode = Gauge.GetInnerContentMappingMode(element);

            double x, y;

            // In relative mode, Left and Top are fractions of the fitted gauge. For example, Left
            // 0.5, width 300 and margin 50 give x = 200 plus the horizontal offset.
            if (mappingMode == ContentMappingMode.RelativeToGaugeSize)
            {
                x = leftMargin + left * GaugeWidth + GetHorizontalOffset(element);
                y = topMargin + top * GaugeHeight + GetVerticalOffset(element);
            }
            else
            {
                x = leftMargin + left + GetHorizontalOffset(element);
                y = topMargin + top + GetVerticalOffset(element);
            }

            element.SetValue(Canvas.TopProperty, y);
            element.SetValue(Canvas.LeftProperty, x);
        }

        protected override void CreateDefaultScale()
        {
            scales.Add(new RadialScale());
        }

        protected override void Draw()
        {
            CalculateGaugeDimensions();
            base.Draw();
            if (!templateApplied)
                return;
            this.DrawBackground();
            this.DrawCover();
            this.DrawFrame();
        }

        void CalculateGaugeDimensions()
        {
            if (canvasFrame == null) return;

            Size ctrlSize = GetLayoutSize(this);

            double wRatio = ControlWidth / GetLayoutSize(canvasFrame).Width;
            double hRatio = ControlHeight / GetLayoutSize(canvasFrame).Height;
            // Taking the smaller ratio fits the frame without distortion. For example, a 400×300
            // control and a 200×200 frame give ratios 2 and 1.5, so the gauge is 300×300 with side
            // margins of 50.
            double scaleRatio = Math.Min(wRatio, hRatio);

            GaugeHeight = GetLayoutSize(canvasFrame).Height * scaleRatio;
            GaugeWidth = GetLayoutSize(canvasFrame).Width * scaleRatio;
            topMargin = (ctrlSize.Height - GaugeHeight) / 2;
            leftMargin = (ctrlSize.Width - GaugeWidth) / 2;
        }

        private void ArrangeElement(FrameworkElement element)
        {
            Size ctrlSize = GetLayoutSize(this);

            double wRatio = ControlWidth / GetLayoutSize(element).Width;
            double hRatio = ControlHeight / GetLayoutSize(element).Height;
            double scaleRatio = Math.Min(wRatio, hRatio);        

            ScaleTransform st = new ScaleTransform();
            st.ScaleX = scaleRatio;
            st.ScaleY = scaleRatio;
            element.RenderTransform = st;

            // The axis with the smaller ratio fills the control, and the element is centered along
            // the other axis.
            if (wRatio < hRatio)
            {
                element.SetValue(Canvas.TopProperty, Math.Abs(GetLayoutSize(element).Height * scaleRatio - ctrlSize.Height) / 2);
                element.SetValue(Canvas.LeftProperty, 0d);
            }
            else
            {
                element.SetValue(Canvas.TopProperty, 0d);
                element.SetValue(Canvas.LeftProperty, Math.Abs(GetLayoutSize(element).Width * scaleRatio - ctrlSize.Width) / 2);
            }
        }

        private Point NormalizePoint(Point p)
        {
            // Maps -1..1 to 0..1 with both axes flipped. For example, (1, -1) becomes (0, 1).
            return new Point((p.X * -1 + 1) / 2, (p.Y * -1 + 1) / 2);
        }

        private void DrawBackground()
        {
            if (canvasBackground == null) return;
            this.ArrangeElement(canvasBackground);
        }

        private void DrawCover()
        {
            if (canvasCover == null) return;
            this.ArrangeElement(canvasCover);
        }

        private void DrawFrame()
        {
            if (canvasFrame == null) return;
            this.ArrangeElement(canvasFrame);
        }

        public static void OnTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as RadialGauge;
            if (c != null)
                c.ApplyDefaultTheme();
        }
    }
}
