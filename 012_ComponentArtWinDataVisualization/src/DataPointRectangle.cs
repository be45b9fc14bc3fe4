/*
 * Draws a bar or column as a Grid holding a base Rectangle filled by one LinearGradientBrush, plus
 * one Rectangle per entry in Frames, drawn as nested outlines each inset by the thicknesses of the
 * frames before it. Property changes route to four update steps: Color and ColorShifts to
 * UpdateElementsBrush, the two vertical flags and AbsoluteMappingMode to UpdateEndPoints, Frames
 * changes to UpdateFrameSet, and size changes to UpdateElementsSize, which also recomputes the
 * gradient end points. Each frame caches its own Rectangle once created, and all frame strokes
 * are derived from the shared Color through the frame's ColorShift.
 */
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

using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Provides a rectangle shape that can be templated 
    /// to be used for bars, column, strips etc. It supports
    /// gradient fills using gradient stops.
    /// </summary>
    public class DataPointRectangle : Grid
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(System.Windows.Media.Color), typeof(DataPointRectangle), new System.Windows.PropertyMetadata(default(System.Windows.Media.Color), OnColorChanged));
        /// <summary>
        /// With the defaults true and false the two flags differ, so UpdateEndPoints runs the
        /// gradient horizontally, from (0,0) to (1,0).
        /// </summary>
        public static readonly DependencyProperty IsDataPointVerticalProperty = DependencyProperty.Register("IsDataPointVertical", typeof(bool), typeof(DataPointRectangle), new System.Windows.PropertyMetadata(true, OnIsDataPointVerticalChanged));
        public static readonly DependencyProperty IsGradientVerticalProperty = DependencyProperty.Register("IsGradientVertical", typeof(bool), typeof(DataPointRectangle), new System.Windows.PropertyMetadata(false, OnIsGradientVerticalChanged));
        /// <summary>
        /// Typed as object so the setter can take either a string or a ColorShiftStopCollection.
        /// </summary>
        public static readonly DependencyProperty ColorShiftsProperty = DependencyProperty.Register( "ColorShifts", typeof(object), typeof( DataPointRectangle ), new System.Windows.PropertyMetadata( (object)null, OnColorShiftsChanged ) );
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register( "CornerRadius", typeof( double ), typeof( DataPointRectangle ), new System.Windows.PropertyMetadata( (double)0, OnCornerRadiusChanged ) );
        public static readonly DependencyProperty AbsoluteMappingModeProperty = DependencyProperty.Register("AbsoluteMappingMode", typeof(bool), typeof(DataPointRectangle), new System.Windows.PropertyMetadata(false, OnAbsoluteMappingModeChanged));

        /// <summary>
        /// Base fill shape, added first so frame rectangles draw on top of it.
        /// </summary>
        private Windows.Shapes.Rectangle rectangle;
        /// <summary>
        /// A single brush whose stops and end points are changed in place; UpdateElementsBrush
        /// swaps the fill to a solid brush when ColorShifts is null.
        /// </summary>
        private LinearGradientBrush linearGradientBrush;

        public DataPointRectangle()
        {
            // Layout rounding snaps the rectangle edges to whole pixels.
            UseLayoutRounding = true; 
            
            rectangle = new Windows.Shapes.Rectangle();
            rectangle.RadiusX = 0;
            rectangle.RadiusY = 0;
            rectangle.UseLayoutRounding = true;
            Children.Add(rectangle);

            linearGradientBrush = new LinearGradientBrush();
            rectangle.Fill = linearGradientBrush;

            this.SizeChanged += new SizeChangedEventHandler(this.DataPointRectangle_SizeChanged);

            // Created here so frames added from XAML or code raise CollectionChanged and get
            // rectangles built.
            Frames = new DataPointRectangleFrameCollection();
            Frames.CollectionChanged += new NotifyCollectionChangedEventHandler(Frames_CollectionChanged);
        }
           
        
        /// <summary>
        /// Any change re-walks the current frames to create missing rectangles and refresh strokes
        /// and sizes. Any change other than an add first drops every frame rectangle, so the
        /// remaining frames get new ones with fresh insets.
        /// </summary>
        void Frames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                Children.Clear();
                Children.Add(rectangle);
                foreach (DataPointRectangleFrame frame in Frames)
                    frame.Rectangle = null;
            }
            UpdateFrameSet();
        }

        void DataPointRectangle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateElementsSize( e.NewSize );
        }        
        
        #region Color (Behavior)
        
        public System.Windows.Media.Color Color
        {
            get
            {
                return (System.Windows.Media.Color)GetValue(ColorProperty);
            }
            set
            {
                 SetValue(ColorProperty, value);
            }
        }

        private static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointRectangle dataPointRectangle = (DataPointRectangle)o;
            // A color change recolors the fill and the existing frame strokes; it does not rebuild
            // the frame set.
            dataPointRectangle.UpdateElementsBrush();
        }
        #endregion
        
        #region IsDataPointVertical (Behavior)
        
        public bool IsDataPointVertical
        {
            get
            {
                return (bool)GetValue(IsDataPointVerticalProperty);
            }
            set
            {
                 SetValue(IsDataPointVerticalProperty, value);
            }
        }

        private static void OnIsDataPointVerticalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointRectangle dataPointRectangle = (DataPointRectangle)o;
            dataPointRectangle.UpdateEndPoints();
        }
        #endregion
        
        #region IsGradientVertical (Behavior)
        
        public bool IsGradientVertical
        {
            get
            {
                return (bool)GetValue(IsGradientVerticalProperty);
            }
            set
            {
                 SetValue(IsGradientVerticalProperty, value);
            }
        }

        private static void OnIsGradientVerticalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointRectangle dataPointRectangle = (DataPointRectangle)o;
            dataPointRectangle.UpdateEndPoints();
        }
        #endregion

        #region ColorShifts

        /// <summary>
        /// The converter lets XAML attribute text become a ColorShiftStopCollection.
        /// </summary>
        [TypeConverter(typeof(ColorShiftStopCollectionConverter))]
        public object ColorShifts
        {
            get
            {
                return (ColorShiftStopCollection)GetValue(ColorShiftsProperty);
            }
            set
            {
                if (value is string)
                    SetValue(ColorShiftsProperty, new ColorShiftStopCollection((string)value));
                else if (value is ColorShiftStopCollection)
                    SetValue(ColorShiftsProperty, value);
                else
                    throw new Exception("Invalie value of 'ColorShifts' property.");
            }
        }

        private static void OnColorShiftsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointRectangle dataPointRectangle = (DataPointRectangle)o;
            dataPointRectangle.UpdateElementsBrush();
        }
        #endregion

        #region CornerRadius (Behavior)

        public double CornerRadius
        {
            get
            {
                return (double)GetValue(CornerRadiusProperty);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        private static void OnCornerRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointRectangle dataPointRectangle = (DataPointRectangle)o;
            // Corner radius applies only to the base rectangle; frame rectangles keep square
            // corners.
            dataPointRectangle.rectangle.RadiusX = (double)e.NewValue;
            dataPointRectangle.rectangle.RadiusY = (double)e.NewValue;
        }
        #endregion

        #region AbsoluteMappingModeProperty (Behavior)

        public bool AbsoluteMappingMode
        {
            get
            {
                return (bool)GetValue(AbsoluteMappingModeProperty);
            }
            set
            {
                SetValue(AbsoluteMappingModeProperty, value);
            }
        }

        private static void OnAbsoluteMappingModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointRectangle dataPointRectangle = (DataPointRectangle)o;
            dataPointRectangle.UpdateEndPoints();
        }
        #endregion
           
        public DataPointRectangleFrameCollection Frames { get; private set; }

        /// <summary>
        /// Walks frames in order, accumulating margin. Example: base 100×40 with frames of
        /// thickness 2 and 3: the first is 100×40 at margin 0, the second 96×36 at margin 2.
        /// </summary>
        private void UpdateFrameSet()
        {
            double margin = 0;
            foreach (DataPointRectangleFrame frame in Frames)
            {
                Windows.Shapes.Rectangle rect = frame.Rectangle;
                // Margin and stroke thickness are fixed only when the rectangle is first created;
                // later Thickness changes are not reapplied here.
                if ( rect == null )
                {
                    rect = new Windows.Shapes.Rectangle();
                    rect.UseLayoutRounding = true;
                    rect.StrokeThickness = frame.Thickness;
                    Children.Add(rect);

                    frame.Rectangle = rect;

                    rect.Margin = new Thickness(margin);
                    rect.StrokeThickness = frame.Thickness;
                
                }
                // Each frame's stroke is its ColorShift applied to the shared Color; the frame's
                // ColorShift must already be set, since ApplyOn is called on it directly.
                rect.Stroke = new SolidColorBrush(frame.ColorShift.ApplyOn(Color));

                // Before the first size change the base rectangle's Width and Height are NaN, so
                // frame sizes stay NaN until UpdateElementsSize runs.
                rect.Width = Math.Max(0, rectangle.Width - 2 * margin);
                rect.Height = Math.Max(0, rectangle.Height - 2 * margin);

                margin += frame.Thickness;
            }         
        }

        /// <summary>
        /// Rounds the base to whole pixels and shrinks each frame by twice the accumulated margin,
        /// clamped at zero. Example: a 10×6 base with frames 2, 3 and 4 gives the third frame
        /// margin 5, so 10−10 and 6−10 both clamp to 0.
        /// </summary>
        private void UpdateElementsSize( Size size )
        {
            rectangle.Width = Math.Round( size.Width );
            rectangle.Height = Math.Round( size.Height );

            double margin = 0;
            foreach (DataPointRectangleFrame frame in Frames)
            {
                Windows.Shapes.Rectangle rect = frame.Rectangle;
                if ( rect != null )
                {
                    rect.Width = Math.Max(0, rectangle.Width - 2 * margin );
                    rect.Height = Math.Max(0, rectangle.Height - 2 * margin );
                }
                margin += frame.Thickness;
            }
            // End points are refreshed after resizing because absolute mapping depends on the
            // rectangle's height.
            UpdateEndPoints();
        }

        /// <summary>
        /// The gradient runs along X when the data-point and gradient orientations differ,
        /// otherwise along Y. In relative mode it spans the bounding box from (0,0) to (1,0) or
        /// (0,1).
        /// </summary>
        private void UpdateEndPoints()
        {
            bool fillDirectionIsPositive = IsGradientVertical != IsDataPointVertical;

            double x = 0;
            double y = 0;
            if (fillDirectionIsPositive)
                x = 1;
            else
                y = 1;

            // Absolute mode takes its length from the point's axis mapping. Horizontal runs from
            // (length,0) back to (0,0). Vertical ends at the bottom edge: height 80 and length 200
            // give start (0,-120) and end (0,80).
            if (AbsoluteMappingMode)
            {
                // Without a DataPointContext the brush's points are left as they were.
                DataPointContext context = this.DataContext as DataPointContext;

                if (context != null)
                {
                    if (fillDirectionIsPositive)
                    {
                        x = context.DataPoint.YAxisMapping.TargetLength;
                        this.linearGradientBrush.StartPoint = new Point(x, 0);
                        this.linearGradientBrush.EndPoint = new Point(0, 0);
                    }
                    else
                    {
                        y = context.DataPoint.XAxisMapping.TargetLength;
                        this.linearGradientBrush.StartPoint = new Point(0, rectangle.Height - y);
                        this.linearGradientBrush.EndPoint = new Point(0, rectangle.Height);
                    }
                    this.linearGradientBrush.MappingMode = BrushMappingMode.Absolute;
                }
            }
            else
            {
                this.linearGradientBrush.StartPoint = new Point(0, 0);
                this.linearGradientBrush.EndPoint = new Point(x, y);
                this.linearGradientBrush.MappingMode = BrushMappingMode.RelativeToBoundingBox;
            }
        }

        /// <summary>
        /// With ColorShifts, stops are derived from Color and set on the gradient brush; otherwise
        /// the base gets a solid Color fill. Frame strokes are then recomputed from the same Color.
        /// </summary>
        private void UpdateElementsBrush()
        {
            if (ColorShifts != null)
            {
                linearGradientBrush.GradientStops = ((ColorShiftStopCollection)ColorShifts).GradientStopCollection(Color);
                rectangle.Fill = linearGradientBrush;
            }
            else
                rectangle.Fill = new SolidColorBrush(Color);

            foreach (DataPointRectangleFrame frame in Frames)
            {
                Windows.Shapes.Rectangle rect = frame.Rectangle;
                if ( rect != null )
                {
                    rect.Stroke = new SolidColorBrush(frame.ColorShift.ApplyOn(Color));
                }
            }
        }
    }
}
