/*
 * Maps numeric values to points on a straight line across the gauge. CalculateLocalGeometry must
 * run before any point is asked for. It sets the line's length from the gauge width (vertical) or
 * height (horizontal) times Size, and sets the centre from CenterPoint. CalculatePoint places a
 * value's ratio along that length around the centre, and both CalculatePointRange overloads build
 * arrays from it. The scale also supplies a LinearRange and a LinearMarkerPointer as its defaults.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    /// <summary>
    /// Represents a linear scale from a numeric range.
    /// </summary>
    public class LinearScale : Scale
    {
        public static DependencyProperty OrientationProperty =
             DependencyProperty.Register("Orientation",
                 typeof(Orientation),
                 typeof(LinearScale),
                 new PropertyMetadata(OnPropertyChanged));
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LinearScale()
        {
            this.DefaultStyleKey = typeof(LinearScale);
        }

        /// <summary>
        /// Gets or sets the orientation of the scale.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                // A value set only by a style is not a local value, so while a ScaleLayout exists
                // the layout's orientation wins over it.
                if ((ReadLocalValue(OrientationProperty) == DependencyProperty.UnsetValue) && ScaleLayout != null)
                    return (ScaleLayout as LinearScaleLayout).Orientation;
                else
                    return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        protected override void CreateDefaultRange()
        {
            Ranges.Add(new LinearRange());
        }

        protected override void CreateDefaultPointer()
        {
            Pointers.Add(new LinearMarkerPointer());
        }


        protected override void CalculateLocalGeometry()
        {

            Gauge gauge = this.GaugeContext.Gauge;

            // Vertical uses the width because CalculatePoint moves values along X in that
            // orientation. Example: ControlWidth 400 and Size 0.8 give a length of 320.
            if (Orientation == Orientation.Vertical)
                this.calculatedSize = gauge.ControlWidth * this.Size;
            else
                this.calculatedSize = gauge.ControlHeight * this.Size;

            this.calculatedCenterPoint = new Point()
            {
                X = gauge.ControlWidth * this.CenterPoint.X,
                Y = gauge.ControlHeight * this.CenterPoint.Y
            };
        }


        internal Point CalculatePoint(double value)
        {
            // With a zero-width value range, every value maps to the centre.
            if (MaxValue == MinValue)
                return calculatedCenterPoint;

            double ratio = CalculateValueRatio(value);

           
            // Horizontal scales flip unless reversed, so larger values get smaller Y and sit
            // higher on screen. Vertical scales flip only when reversed.
            if ((Orientation == System.Windows.Controls.Orientation.Vertical && ReverseDirection) ||
                (Orientation == System.Windows.Controls.Orientation.Horizontal && !ReverseDirection))
                ratio = 1 - ratio;

          
            // Example: length 320, centre X 200, ratio 0.25, vertical: X = 200 + 80 - 160 = 120,
            // and Y stays at the centre.
            double offset = calculatedSize / 2;
            bool isVertical = Orientation == Orientation.Vertical;
            Point retValue = new Point()
                {
                    X = calculatedCenterPoint.X + (isVertical ? calculatedSize * ratio - offset : 0),
                    Y = calculatedCenterPoint.Y + (isVertical ? 0 : calculatedSize * ratio - offset)
                };

            return retValue;
        }


        internal Point[] CalculatePointRange(double[] values)
        {
            Point[] retValue = new Point[values.Length];

            for (int i = 0; i < values.Length; i++)
                retValue[i] = CalculatePoint(values[i]);

            return retValue;
        }


        internal Point[] CalculatePointRange(double minValue, double maxValue, int numPoints)
        {
            if (numPoints == 0)
                return new Point[0];

            Point start = CalculatePoint(minValue);
            Point end = CalculatePoint(maxValue);

            // The span is split into numPoints - 1 equal gaps, and a single point gets no
            // increment, so only the start is returned. Example: (0,100) to (0,0) with 3 points
            // gives (0,100), (0,50), (0,0).
            double xincr = (numPoints <= 1) ? 0 : (end.X - start.X) / ((double)(numPoints - 1));
            double yincr = (numPoints <= 1) ? 0 : (end.Y - start.Y) / ((double)(numPoints - 1));

            Point[] retValue = new Point[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                retValue[i] = new Point()
                {
                    X = start.X + xincr * i,
                    Y = start.Y + yincr * i
                };
            }
            return retValue;
        }
    }
}
