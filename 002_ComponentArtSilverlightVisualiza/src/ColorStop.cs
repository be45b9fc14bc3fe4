/*
 * A single colour mark placed at a numeric offset, used by the colour collections for
 * value-to-colour lookups. Both values are dependency properties, so they can be bound or styled.
 * Color defaults to transparent and Offset to 0, and XAML element content sets Color.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    [ContentProperty("Color")]
    public sealed class ColorStop : DependencyObject {
        #region Dependency properties
        public static DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorStop), new PropertyMetadata(Colors.Transparent));
        public static DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(double), typeof(ColorStop), new PropertyMetadata((double)0));
        #endregion

        public ColorStop()
            : base() {
        }

        public Color Color {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Offset {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }
    }
}
