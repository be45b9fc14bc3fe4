using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Windows = System.Windows;
using ComponentArt.Win.DataVisualization.Charting.Primitives;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Describes one outline; its Rectangle is created by UpdateFrameSet the first time the frame
    /// is seen and reused afterwards.
    /// </summary>
    public class DataPointRectangleFrame : DependencyObject
    {
        /// <summary>
        /// Thickness is both the frame's stroke width and the amount every later frame is inset by.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register("Thickness", typeof(double), typeof(DataPointRectangleFrame), new PropertyMetadata(0.0, OnThicknessChanged));
        public static readonly DependencyProperty ColorShiftProperty = DependencyProperty.Register("ColorShift", typeof(ComponentArt.Win.DataVisualization.Common.ColorShift), typeof(DataPointRectangleFrame), new PropertyMetadata(null, OnColorShiftChanged));

        #region Thickness (Behavior)

        public double Thickness
        {
            get
            {
                return (double)GetValue(ThicknessProperty);
            }
            set
            {
                SetValue(ThicknessProperty, value);
            }
        }

        private static void OnThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointRectangleFrame dataPointRectangleFrame = (DataPointRectangleFrame)o;
        }

        #endregion
        #region ColorShift (Behavior)

        /// <summary>
        /// Accepts a ColorShift or a string parsed by ColorShift's string constructor; any other
        /// value, null included, throws.
        /// </summary>
        public object ColorShift
        {
            get
            {
                return (ComponentArt.Win.DataVisualization.Common.ColorShift)GetValue(ColorShiftProperty);
            }
            set
            {
                if ( value is ComponentArt.Win.DataVisualization.Common.ColorShift )
                    SetValue(ColorShiftProperty, value);
                else if ( value is string )
                    SetValue(ColorShiftProperty, new ComponentArt.Win.DataVisualization.Common.ColorShift((string)value));
                else
                    throw new Exception("Invalid value of 'ColorShift' property.");
            }
        }

        private static void OnColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointRectangleFrame dataPointRectangleFrame = (DataPointRectangleFrame)o;
        }

        #endregion

        internal System.Windows.Shapes.Rectangle Rectangle { get; set; }
    }

    public class DataPointRectangleFrameCollection : ObservableCollection<DataPointRectangleFrame>
    {
    }

}
