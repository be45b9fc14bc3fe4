/*
 * A scale layout for linear gauges that adds a bindable Orientation dependency property. The
 * property is registered with no metadata, so no change callback runs when it is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class LinearScaleLayout : ScaleLayout {
        public static DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(LinearScaleLayout), null);

        public Orientation Orientation {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }
}
