using System.Windows;
using System.Windows.Shapes;

using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents one rectangle which is drawn around each data point.
    /// </summary>
    public class DataPointRectangleFrame : DependencyObject
    {
        /// <summary>
        /// Gets the thickness of the rectangle.
        /// </summary>
        public double Thickness
        {
            // The metadata gives no default, so an unset Thickness reads as 0.
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        /// <summary>
        /// Gets the dependency property for thickness.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty
            = DependencyProperty.Register("Thickness", typeof(double), typeof(DataPointRectangleFrame), new PropertyMetadata(OnThicknessChanged));

        private static void OnThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointRectangleFrame frame = (DataPointRectangleFrame)o;
        }


        /// <summary>
        /// Gets or sets the color shift.
        /// </summary>
        public ColorShift ColorShift
        {
            get { return (ColorShift)GetValue(ColorShiftProperty); }
            set { SetValue(ColorShiftProperty, value); }
        }

        /// <summary>
        /// Identifies the color shift dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorShiftProperty
            = DependencyProperty.Register("ColorShift", typeof(ColorShift), typeof(DataPointRectangleFrame), new PropertyMetadata(OnColorShiftChanged));

        private static void OnColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointRectangleFrame frame = (DataPointRectangleFrame)o;
        }
                
        /// <summary>
        /// Shape drawn for this frame. Nothing in this class sets it, and neither change callback
        /// touches it, so setting Thickness or ColorShift does not by itself restyle an existing
        /// Rectangle.
        /// </summary>
        internal Rectangle Rectangle { get; set; }
    }
}
