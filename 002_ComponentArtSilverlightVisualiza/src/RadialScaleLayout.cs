/*
 * Holds the start angle, rotation angle and sweep direction that a RadialScale falls back on when
 * its own matching properties have no local value, so several scales can share one set of defaults
 * through a layout. These are plain dependency-property wrappers registered without metadata, so,
 * unlike RadialScale's, no change callback runs when they are set.
 */
using System.Windows;
using System.Windows.Media;
namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class RadialScaleLayout : ScaleLayout {

        public static DependencyProperty StartAngleProperty =
            DependencyProperty.Register("StartingAngle",
                typeof(double),
                typeof(RadialScaleLayout),
                null);

        public static DependencyProperty RotationAngleProperty =
            DependencyProperty.Register("EndingAngle",
                typeof(double),
                typeof(RadialScaleLayout),
                null);

        public static DependencyProperty SweepDirectionProperty =
            DependencyProperty.Register("SweepDirection",
                typeof(SweepDirection),
                typeof(RadialScaleLayout),
                null);

        #region Properties

        public double StartAngle {
            get {
                return (double)GetValue(StartAngleProperty);
            }
            set {
                SetValue(StartAngleProperty, value);
            }
        }

        /// <summary>
        /// This is an unsigned sweep in degrees; RadialScale negates it for a clockwise
        /// SweepDirection.
        /// </summary>
        public double RotationAngle {
            get {
                return (double)GetValue(RotationAngleProperty);
            }
            set {
                SetValue(RotationAngleProperty, value);
            }
        }

        public SweepDirection SweepDirection {
            get {
                return (SweepDirection)GetValue(SweepDirectionProperty);
            }
            set {
                SetValue(SweepDirectionProperty, value);
            }
        }

        #endregion
    }
}
