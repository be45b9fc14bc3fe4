/*
 * Draws a needle pointer on a radial scale by positioning, scaling and rotating template canvases
 * for the needle, its shadow and its hub. OnApplyTemplate looks up all three canvases. Draw turns
 * the value into an angle, scales the needle to the scale's size and rotates it. It then passes
 * those transforms to DrawShadow and the scale ratio to DrawHub, and each of those returns early
 * if its canvas is missing from the template.
 */
using System.Windows;
using System.Windows.Media;
using System;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    public class NeedlePointer : Pointer
    {
        private bool templateApplied;

        private Canvas canvasPointer;
        private Canvas canvasShadow;
        private Canvas canvasHub;

        public NeedlePointer()
            : base()
        {
            this.DefaultStyleKey = typeof(NeedlePointer);
            Foreground = new SolidColorBrush(Color.FromArgb(255, 238, 29, 37));
        }

        /// <summary>
        /// Needle length is the scale's calculated size times Size, so Size acts as a fraction of
        /// the scale. For example, 100 × 0.8 = 80.
        /// </summary>
        internal double CalculatedSize
        {
            get { return (this.ScaleContext.Scale as RadialScale).CalculatedSize * Size; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            canvasPointer = GetTemplateChild("PointerCanvas") as Canvas;
            canvasShadow = GetTemplateChild("PointerShadowCanvas") as Canvas;
            canvasHub = GetTemplateChild("Hub") as Canvas;

            templateApplied = true;
        }

        protected override void Draw()
        {
            base.Draw();
            if (!templateApplied)
                return;    

            RadialScale radialScale = this.ScaleContext.Scale as RadialScale;

            double angle = radialScale.CalculateAngle(this.Value);
            // This ratio stretches the needle canvas's own width to the needle length. For
            // example, 80 / 200 gives 0.4, and it scales both axes.
            double scaleRatio = this.CalculatedSize / canvasPointer.Width;
            // The canvas origin is moved by half the scaled thickness, against the canvas's
            // rotated y-axis. This puts the needle's midline, not its top edge, through the scale
            // center.
            double dOffset = canvasPointer.Height * scaleRatio / 2;

            Point point = new Point();
            point.X = radialScale.CalculatedCenterPoint.X + dOffset * Math.Cos(angle + Math.PI / 2);
            point.Y = radialScale.CalculatedCenterPoint.Y - dOffset * Math.Sin(angle + Math.PI / 2);

            canvasPointer.SetValue(Canvas.LeftProperty, point.X);
            canvasPointer.SetValue(Canvas.TopProperty, point.Y);

            ScaleTransform scaleTransform = new ScaleTransform();
            scaleTransform.ScaleX = scaleRatio;
            scaleTransform.ScaleY = scaleRatio;

            RotateTransform rotate = new RotateTransform();
            // The angle is converted from radians to degrees and negated. Silverlight's positive
            // rotation turns clockwise on the y-down screen, while scale angles run
            // counterclockwise, as the cos/minus-sin placement shows.
            rotate.Angle = -1 * angle * 180 / Math.PI;

            TransformGroup transformGroup = new TransformGroup();
            // Scaling comes before rotation, so the needle is resized along its own axes and then
            // turned about the canvas origin set above.
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(rotate);

            canvasPointer.RenderTransform = transformGroup;

            //Drawing pointer shadow
            DrawShadow(point, scaleTransform, rotate);

            //Drawing pointer hub
            DrawHub(scaleRatio);
        }

        /// <summary>
        /// Copies the needle's scale and rotation, then offsets the shadow by 4 units down and
        /// right. The shadow is placed below the needle in Z-order.
        /// </summary>
        internal void DrawShadow(Point centerPoint, ScaleTransform st, RotateTransform rt)
        {
            if (!templateApplied || canvasShadow == null)
                return;

            TranslateTransform translateTransform = new TranslateTransform();
            translateTransform.X = 4;
            translateTransform.Y = 4;

            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(new ScaleTransform { ScaleX = st.ScaleX, ScaleY = st.ScaleY });
            transformGroup.Children.Add(new RotateTransform { Angle = rt.Angle });
            // The translation is applied last, so the 4-unit offset stays in screen axes and does
            // not turn with the needle.
            transformGroup.Children.Add(translateTransform);

            canvasShadow.RenderTransform = transformGroup;
            canvasShadow.SetValue(Canvas.LeftProperty, centerPoint.X);
            canvasShadow.SetValue(Canvas.TopProperty, centerPoint.Y);

            canvasShadow.SetValue(Canvas.ZIndexProperty, 1);
            canvasPointer.SetValue(Canvas.ZIndexProperty, 2);
        }

        internal void DrawHub(double scaleRatio)
        {
            if (canvasHub == null)
                return;

            // The hub uses 1.5 times the needle's scale ratio and scales about its own center.
            scaleRatio = scaleRatio * 1.5;

            ScaleTransform hubScaleTransform = new ScaleTransform();
            hubScaleTransform.ScaleX = scaleRatio;
            hubScaleTransform.ScaleY = scaleRatio;

            hubScaleTransform.CenterX = canvasHub.Width / 2;
            hubScaleTransform.CenterY = canvasHub.Height / 2;

            double left;
            double top;
            RadialScale radialScale = this.ScaleContext.Scale as RadialScale;

            left = radialScale.CalculatedCenterPoint.X;
            top = radialScale.CalculatedCenterPoint.Y;

            canvasHub.RenderTransform = hubScaleTransform;

            try
            {
                // The hub's unscaled box is centered on the scale center. Because scaling happens
                // about the box center, the scaled hub stays centered too. Any exception here is
                // swallowed.
                canvasHub.SetValue(Canvas.LeftProperty, left - canvasHub.Width / 2);
                canvasHub.SetValue(Canvas.TopProperty, top - canvasHub.Height / 2);
                canvasHub.SetValue(Canvas.ZIndexProperty, 5);
            }
            catch { }
        }

    }
}
