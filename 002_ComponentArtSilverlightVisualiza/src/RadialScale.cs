/*
 * Maps gauge values to angles on a circular scale. StartAngle, RotationAngle and SweepDirection
 * come from locally set values or, when those are unset, from the attached RadialScaleLayout.
 * CalculateLocalGeometry turns them into radians, a pixel radius and a center point, and
 * CalculateAngle and the range helpers read those cached results, so geometry must be calculated
 * before any angle is requested. Angles follow the math convention, counterclockwise with Y up,
 * which callers undo by subtracting sines from the center's Y.
 */
using System.Windows;
using System.Windows.Media;
namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class RadialScale : Scale {

        #region Fields

        private const double TWO_PI = 2 * System.Math.PI;

        private double calculatedStartAngle;
        private double calculatedRotationAngle;

        public static DependencyProperty StartAngleProperty =
            DependencyProperty.Register("StartingAngle",
                typeof(double),
                typeof(RadialScale),
                new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static DependencyProperty RotationAngleProperty =
            DependencyProperty.Register("EndingAngle",
                typeof(double),
                typeof(RadialScale),
                new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static DependencyProperty SweepDirectionProperty =
            DependencyProperty.Register("SweepDirection",
                typeof(SweepDirection),
                typeof(RadialScale),
                new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));
        #endregion

        #region Constructors

        public RadialScale() {
            DefaultStyleKey = typeof(RadialScale);
        }

        #endregion

        #region Properties

        public double StartAngle {
            get {
                // A locally set value wins; otherwise the layout's value is used, and the cast
                // assumes the layout is a RadialScaleLayout. The other two angle properties follow
                // the same rule.
                if (ReadLocalValue(StartAngleProperty) == DependencyProperty.UnsetValue && this.ScaleLayout != null) {
                    return (this.ScaleLayout as RadialScaleLayout).StartAngle;
                }
                return (double)GetValue(StartAngleProperty);
            }
            set {
                SetValue(StartAngleProperty, value);
            }
        }

        public double RotationAngle {
            get {
                if (ReadLocalValue(RotationAngleProperty) == DependencyProperty.UnsetValue && this.ScaleLayout != null) {
                    return (this.ScaleLayout as RadialScaleLayout).RotationAngle;
                }
                return (double)GetValue(RotationAngleProperty);
            }
            set {
                SetValue(RotationAngleProperty, value);
            }
        }

        public SweepDirection SweepDirection {
            get {
                if (ReadLocalValue(SweepDirectionProperty) == DependencyProperty.UnsetValue && this.ScaleLayout != null) {
                    return (this.ScaleLayout as RadialScaleLayout).SweepDirection;
                }
                return (SweepDirection)GetValue(SweepDirectionProperty);
            }
            set {
                SetValue(SweepDirectionProperty, value);
            }
        }

        #endregion

        #region Methods

        protected override void CreateDefaultRange() {
            Ranges.Add(new RadialRange());
        }

        protected override void CreateDefaultPointer() {
            Pointers.Add(new NeedlePointer());
        }

        protected override void CalculateLocalGeometry() {
            Gauge gauge = this.GaugeContext.Gauge;
            // Clockwise sweeps are negated because angles here grow counterclockwise. Example:
            // StartAngle 225 and RotationAngle 270 clockwise give a start of 3.927 rad and a
            // rotation of -4.712 rad.
            double signedRotationAngle = (RotationAngle * (SweepDirection == SweepDirection.Clockwise ? -1 : 1));
            calculatedStartAngle = this.NormalizeAngle(System.Math.PI * StartAngle / 180);
            calculatedRotationAngle = System.Math.PI * signedRotationAngle / 180;
            // Size is a fraction of the smaller gauge dimension. The center is a fraction of the
            // gauge area, shifted by the margin that centers that area inside the control.
            calculatedSize = System.Math.Min(gauge.GaugeWidth, gauge.GaugeHeight) * Size;
            calculatedCenterPoint = new Point {
                X = ((gauge.ControlWidth - gauge.GaugeWidth) / 2) + (gauge.GaugeWidth * CenterPoint.X),
                Y = ((gauge.ControlHeight - gauge.GaugeHeight) / 2) + (gauge.GaugeHeight * CenterPoint.Y),
            };
        }

        internal double CalculatedStartAngle {
            get {
                return calculatedStartAngle;
            }
        }

        internal double CalculatedRotationAngle {
            get {
                return calculatedRotationAngle;
            }
        }

        internal double CalculateAngle(double value) {
            // With no value span or no sweep, every value lands on the start angle. The result is
            // not normalized and can fall outside 0 to 2π; continuing the example above, a ratio
            // of 0.5 gives 3.927 - 2.356 = 1.571 rad, straight up.
            if (MaxValue == MinValue || RotationAngle == 0) {
                return calculatedStartAngle;
            }
            double r = CalculateValueRatio(value);
            if (ReverseDirection) {
                r = 1 - r;
            }
            return calculatedStartAngle + (calculatedRotationAngle * r);
        }

        internal double[] CalculateAngleRange(double[] values) {
            double[] angles = new double[values.Length];
            for (int i = 0; i < values.Length; i++) {
                angles[i] = CalculateAngle(values[i]);
            }
            return angles;
        }

        internal double[] CalculateAngleRange(double minValue, double maxValue, int numAngles) {
            if (numAngles == 0) {
                return new double[0];
            }
            double startAngle = CalculateAngle(minValue);
            double endAngle = CalculateAngle(maxValue);
            // Angles are evenly spaced with both ends included, and a single angle yields only the
            // start. Example: three angles from 0 to π give 0, π/2 and π.
            double delta = numAngles <= 1 ? 0 : (endAngle - startAngle) / (numAngles - 1);
            double[] angles = new double[numAngles];
            for (int i = 0; i < numAngles; i++) {
                angles[i] = startAngle + (delta * i);
            }
            return angles;
        }

        internal double NormalizeAngle(double angle) {
            // Adds whole turns until the angle is non-negative, then wraps it: -π/2 becomes 3π/2
            // and 5π/2 becomes π/2.
            while (angle < 0) {
                angle += TWO_PI;
            }
            return angle % TWO_PI;
        }
        #endregion
    }
}
