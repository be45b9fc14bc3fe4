/*
 * Builds WPF gradient brushes from a single base color. Each stop in ColorShiftStops names an
 * offset and a color shift, and GetBrush applies every shift to the base color to make the brush's
 * gradient stops. The abstract base holds the settings that linear and radial brushes share, as
 * dependency properties, and SetBaseProperties copies them onto the new brush. The two subclasses
 * add their own geometry. Each GetBrush call creates a fresh brush, so one gradient definition can
 * paint many different base colors.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System.Windows;
    using System.Windows.Media;

    public abstract class ColorShiftGradient : DependencyObject
    {
        public ColorShiftGradient()
        {
            // Gives each instance its own collection. The metadata default is a single object
            // created once at registration, so without this assignment every gradient would share
            // it and stops added to one would appear in all.
            ColorShiftStops = new ColorShiftStopCollection();
        }

        /// <summary>
        /// Implementations return a new brush whose colors are derived from baseColor.
        /// </summary>
        public abstract Brush GetBrush(Color baseColor);

        /// <summary>
        /// Copied to the brush's Opacity, which scales the alpha of every stop; the default of 1
        /// leaves the computed stop colors as they are.
        /// </summary>
        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(ColorShiftGradient), new PropertyMetadata(1.0, (OnOpacityChanged)));


        private static void OnOpacityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShiftGradient gradient = (ColorShiftGradient)o;
        }

        /// <summary>
        /// Passed to the brush unchanged; null, the default, means no transform.
        /// </summary>
        public Transform RelativeTransform
        {
            get { return (Transform)GetValue(RelativeTransformProperty); }
            set { SetValue(RelativeTransformProperty, value); }
        }

        public static readonly DependencyProperty RelativeTransformProperty =
            DependencyProperty.Register("RelativeTransform", typeof(Transform), typeof(ColorShiftGradient), new PropertyMetadata(null, (OnRelativeTransformChanged)));


        private static void OnRelativeTransformChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShiftGradient gradient = (ColorShiftGradient)o;
        }

        public Transform Transform
        {
            get { return (Transform)GetValue(TransformProperty); }
            set { SetValue(TransformProperty, value); }
        }

        public static readonly DependencyProperty TransformProperty =
            DependencyProperty.Register("Transform", typeof(Transform), typeof(ColorShiftGradient), new PropertyMetadata(null, (OnTransformChanged)));


        private static void OnTransformChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShiftGradient gradient = (ColorShiftGradient)o;
        }

        public ColorInterpolationMode ColorInterpolationMode
        {
            get { return (ColorInterpolationMode)GetValue(ColorInterpolationModeProperty); }
            set { SetValue(ColorInterpolationModeProperty, value); }
        }

        /// <summary>
        /// The default SRgbLinearInterpolation blends between stops in sRGB space.
        /// </summary>
        public static readonly DependencyProperty ColorInterpolationModeProperty =
            DependencyProperty.Register("ColorInterpolationMode", typeof(ColorInterpolationMode), typeof(ColorShiftGradient), new PropertyMetadata(ColorInterpolationMode.SRgbLinearInterpolation, (OnColorInterpolationModeChanged)));


        private static void OnColorInterpolationModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShiftGradient gradient = (ColorShiftGradient)o;
        }

        /// <summary>
        /// With the default RelativeToBoundingBox, the subclasses' points and radii are fractions
        /// of the painted area's bounding box: (0,0) is its top-left corner and (1,1) its
        /// bottom-right.
        /// </summary>
        public BrushMappingMode MappingMode
        {
            get { return (BrushMappingMode)GetValue(MappingModeProperty); }
            set { SetValue(MappingModeProperty, value); }
        }

        public static readonly DependencyProperty MappingModeProperty =
            DependencyProperty.Register("MappingMode", typeof(BrushMappingMode), typeof(ColorShiftGradient), new PropertyMetadata(BrushMappingMode.RelativeToBoundingBox, (OnMappingModeChanged)));


        private static void OnMappingModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShiftGradient gradient = (ColorShiftGradient)o;
        }

        /// <summary>
        /// Pad, the default, extends the end stops' colors past the ends of the gradient.
        /// </summary>
        public GradientSpreadMethod SpreadMethod
        {
            get { return (GradientSpreadMethod)GetValue(SpreadMethodProperty); }
            set { SetValue(SpreadMethodProperty, value); }
        }

        public static readonly DependencyProperty SpreadMethodProperty =
            DependencyProperty.Register("SpreadMethod", typeof(GradientSpreadMethod), typeof(ColorShiftGradient), new PropertyMetadata(GradientSpreadMethod.Pad, (OnSpreadMethodChanged)));


        private static void OnSpreadMethodChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShiftGradient gradient = (ColorShiftGradient)o;
        }

        /// <summary>
        /// Shift stops in list order; each one becomes a gradient stop with the same offset.
        /// </summary>
        public ColorShiftStopCollection ColorShiftStops
        {
            get { return (ColorShiftStopCollection)GetValue(ColorShiftStopsProperty); }
            set { SetValue(ColorShiftStopsProperty, value); }
        }

        public static readonly DependencyProperty ColorShiftStopsProperty =
            DependencyProperty.Register("ColorShiftStops", typeof(ColorShiftStopCollection), typeof(ColorShiftGradient), new PropertyMetadata(new ColorShiftStopCollection(), (OnColorShiftStopsChanged)));


        private static void OnColorShiftStopsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShiftGradient gradient = (ColorShiftGradient)o;
        }

        /// <summary>
        /// Copies the shared settings onto a brush made by a subclass. The values are read when
        /// this runs, so later changes to these properties do not reach brushes that were already
        /// returned.
        /// </summary>
        protected void SetBaseProperties(GradientBrush brush)
        {
            brush.Opacity = Opacity;
            brush.Transform = Transform;
            brush.RelativeTransform = RelativeTransform;
            brush.ColorInterpolationMode = ColorInterpolationMode;
            brush.MappingMode = MappingMode;
            brush.SpreadMethod = SpreadMethod;
        }

    }

    /// <summary>
    /// Paints along the line from StartPoint to EndPoint; by default that is the diagonal from the
    /// top-left to the bottom-right of the bounding box.
    /// </summary>
    public class LinearColorShiftGradient : ColorShiftGradient
    {
        public Point StartPoint
        {
            get { return (Point)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }

        public static readonly DependencyProperty StartPointProperty =
            DependencyProperty.Register("StartPoint", typeof(Point), typeof(LinearColorShiftGradient), new PropertyMetadata(new Point(0,0), (OnStartPointChanged)));


        private static void OnStartPointChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LinearColorShiftGradient gradient = (LinearColorShiftGradient)o;
        }

        public Point EndPoint
        {
            get { return (Point)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }

        public static readonly DependencyProperty EndPointProperty =
            DependencyProperty.Register("EndPoint", typeof(Point), typeof(LinearColorShiftGradient), new PropertyMetadata(new Point(1, 1), (OnEndPointChanged)));


        private static void OnEndPointChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LinearColorShiftGradient gradient = (LinearColorShiftGradient)o;
        }

        /// <summary>
        /// An empty stop list still yields a LinearGradientBrush, with an empty GradientStops
        /// collection.
        /// </summary>
        public override Brush GetBrush(Color baseColor)
        {
            var brush = new LinearGradientBrush();
            brush.GradientStops = ColorShiftStops.GradientStopCollection(baseColor);
            brush.StartPoint = StartPoint;
            brush.EndPoint = EndPoint;
            SetBaseProperties(brush);
            return brush;
        }

        public LinearColorShiftGradient()
        {
        }
    }

    /// <summary>
    /// Paints outward from GradientOrigin to an ellipse centered at Center with radii RadiusX and
    /// RadiusY; the defaults give the ellipse inscribed in the bounding box.
    /// </summary>
    public class RadialColorShiftGradient : ColorShiftGradient
    {
        public Point Center
        {
            get { return (Point)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }

        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register("Center", typeof(Point), typeof(RadialColorShiftGradient), new PropertyMetadata(new Point(0.5, 0.5), (OnCenterChanged)));


        private static void OnCenterChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadialColorShiftGradient gradient = (RadialColorShiftGradient)o;
        }

        public Point GradientOrigin
        {
            get { return (Point)GetValue(GradientOriginProperty); }
            set { SetValue(GradientOriginProperty, value); }
        }

        public static readonly DependencyProperty GradientOriginProperty =
            DependencyProperty.Register("GradientOrigin", typeof(Point), typeof(RadialColorShiftGradient), new PropertyMetadata(new Point(0.5, 0.5), (OnGradientOriginChanged)));


        private static void OnGradientOriginChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadialColorShiftGradient gradient = (RadialColorShiftGradient)o;
        }

        /// <summary>
        /// Measured in the units MappingMode selects; 0.5 under the default mapping reaches from
        /// the center to the box's edge.
        /// </summary>
        public double RadiusX
        {
            get { return (double)GetValue(RadiusXProperty); }
            set { SetValue(RadiusXProperty, value); }
        }

        public static readonly DependencyProperty RadiusXProperty =
            DependencyProperty.Register("RadiusX", typeof(double), typeof(RadialColorShiftGradient), new PropertyMetadata(0.5, (OnRadiusXChanged)));


        private static void OnRadiusXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadialColorShiftGradient gradient = (RadialColorShiftGradient)o;
        }

        public double RadiusY
        {
            get { return (double)GetValue(RadiusYProperty); }
            set { SetValue(RadiusYProperty, value); }
        }

        public static readonly DependencyProperty RadiusYProperty =
            DependencyProperty.Register("RadiusY", typeof(double), typeof(RadialColorShiftGradient), new PropertyMetadata(0.5, (OnRadiusYChanged)));


        private static void OnRadiusYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadialColorShiftGradient gradient = (RadialColorShiftGradient)o;
        }

        /// <summary>
        /// With no stops this returns a plain SolidColorBrush of the unshifted base color, and none
        /// of the shared settings, such as Opacity, are applied to it.
        /// </summary>
        public override Brush GetBrush(Color baseColor)
        {
            if (ColorShiftStops.Count == 0)
            {
                return new SolidColorBrush(baseColor);
            }
            var brush = new RadialGradientBrush();
            brush.GradientStops = ColorShiftStops.GradientStopCollection(baseColor);
            brush.Center = Center;
            brush.GradientOrigin = GradientOrigin;
            brush.RadiusX = RadiusX; ;
            brush.RadiusY = RadiusY;
            SetBaseProperties(brush);
            return brush;
        }

        public RadialColorShiftGradient()
        {
        }
    }


}
