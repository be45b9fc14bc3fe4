/*
 * Places a marker on a radial scale at the angle of its value. Draw asks the owning RadialScale
 * for the value's angle and pins the element's top-left corner on the canvas a quarter turn ahead
 * of that angle. It then rotates the marker to face the angle and slides it outward to the scale's
 * radius plus Offset. Nothing is positioned until the template has been applied.
 */
using System.Windows.Media;
namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class RadialMarkerPointer : MarkerPointer {

        #region Fields

        private bool templateApplied;

        #endregion

        #region Constructors

        public RadialMarkerPointer() {
            DefaultStyleKey = typeof(MarkerPointer);
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            templateApplied = true;
        }

        protected override void Draw() {
            base.Draw();
            if (!templateApplied) {
                return;
            }

            ScaleContext sc = this.ScaleContext;
            RadialScale scale = sc.Scale as RadialScale;
            double angle = scale.CalculateAngle(Value);
            // Degrees are needed for RotateTransform; the C# remainder keeps the sign of the
            // angle, so a negative angle stays negative.
            double angleDegree = ((angle * 180) / System.Math.PI) % 360;
            double radius = canvasPointer.Height / 2;
            System.Windows.Point p = new System.Windows.Point();
            p.X = scale.CalculatedCenterPoint.X + radius * System.Math.Cos(angle + System.Math.PI / 2);
            p.Y = scale.CalculatedCenterPoint.Y - (radius * System.Math.Sin(angle + System.Math.PI / 2));
            this.SetValue(System.Windows.Controls.Canvas.LeftProperty, p.X);
            this.SetValue(System.Windows.Controls.Canvas.TopProperty, p.Y);

            double inwardShift = 0;
            // When OnTop is false the marker is pulled back by its own width, so it sits inside
            // the radius instead of beyond it.
            if (!this.OnTop)
                inwardShift = -1 * this.canvasPointer.Width;

            TranslateTransform translation = new TranslateTransform();
            translation.X = (scale.CalculatedSize + Offset + inwardShift) * System.Math.Cos(angle);
            translation.Y = -1 * (scale.CalculatedSize + Offset + inwardShift) * System.Math.Sin(angle);
            RotateTransform rotation = new RotateTransform();
            // The angle is negated because scale angles run counterclockwise with Y up, while a
            // positive RotateTransform turns clockwise on screen. Rotation is added first, so it
            // applies before the outward translation; for angle π/2 the marker turns -90° and
            // moves straight up by CalculatedSize + Offset.
            rotation.Angle = -1 * angleDegree;
            TransformGroup tg = new TransformGroup();
            tg.Children.Add(rotation);
            tg.Children.Add(translation);
            // OnTop flips the inner canvas half a turn about its own center, so the marker points
            // the other way.
            if (this.OnTop) {
                RotateTransform halfTurn = new RotateTransform();
                halfTurn.Angle = 180;
                halfTurn.CenterX = this.canvasPointer.Width / 2;
                halfTurn.CenterY = this.canvasPointer.Height / 2;
                canvasPointer.RenderTransform = halfTurn;
            } else {
                canvasPointer.RenderTransform = null;
            }
            this.RenderTransform = tg;
        }

        #endregion

    }
}
