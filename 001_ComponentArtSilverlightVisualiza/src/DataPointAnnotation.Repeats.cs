/*
 * Places a templated label next to one data point on a chart canvas. The visual is loaded from the
 * point's DataPointAnnotationTemplate with a DataPointContext as its data context. Each time the
 * visual's size changes, a handler recomputes Canvas.Left and Canvas.Top from the point's device
 * position, the alignment and the relative position properties. Visible follows the series'
 * ShowPointAnnotations until it is set explicitly. The dataPoint field must be set, by the second
 * constructor or a subclass, before any visual or position is asked for.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    public class DataPointAnnotation : DependencyObject        
    {
        protected DataPoint dataPoint;

        private FrameworkElement visual;
        private ObjectModelNode objectModelNode;
        /// <summary>
        /// Tri-state flag: -1 means never set, so Visible follows the series; 1 and 0 record an
        /// explicit true or false.
        /// </summary>
        private int visible = -1;

        public DataPointAnnotation()
        {
            this.objectModelNode = new ObjectModelNode(this);
        }

        public DataPointAnnotation(DataPoint dataPoint)
            :this()
        {
            this.dataPoint = dataPoint;
        }

        internal ObjectModelNode ObjectModelNode
        {
            get
            {
                return this.objectModelNode;
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty);
            }
            set
            {
                SetValue(HorizontalAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Center by default; the size handler reads this directly, with no fallback per chart
        /// kind.
        /// </summary>
        public static readonly DependencyProperty HorizontalAlignmentProperty =
           DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(DataPointAnnotation), new PropertyMetadata(HorizontalAlignment.Center, OnHorizontalAlignmentChanged));

        static void OnHorizontalAlignmentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointAnnotation dataPointAnnotation = (DataPointAnnotation)o;
        }

        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return (VerticalAlignment)GetValue(VerticalAlignmentProperty);
            }
            set
            {
                SetValue(VerticalAlignmentProperty, value);
            }
        }

        public static readonly DependencyProperty VerticalAlignmentProperty =
           DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(DataPointAnnotation), new PropertyMetadata(VerticalAlignment.Center, OnVerticalAlignmentChanged));

        static void OnVerticalAlignmentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointAnnotation dataPointAnnotation = (DataPointAnnotation)o;
        }

        /// <summary>
        /// When VerticalAlignment is not set locally, marker, bubble, area, 2D area and line charts
        /// align the label's bottom with the anchor, putting it above the point; other kinds get
        /// the property's default, Center.
        /// </summary>
        private VerticalAlignment ActualVerticalAlignment
        {
            get
            {
                if (Utils.IsSet(VerticalAlignmentProperty, this))
                    return VerticalAlignment;
                else
                {
                    if (!Utils.IsSet(VerticalAlignmentProperty, this))
                    {
                        if (DataPoint.ActualChartKind == ChartKind.Marker ||
                            DataPoint.ActualChartKind == ChartKind.Bubble ||
                            DataPoint.ActualChartKind == ChartKind.Area ||
                            DataPoint.ActualChartKind == ChartKind.Area2D ||
                            DataPoint.ActualChartKind == ChartKind.Line)
                            return VerticalAlignment.Bottom;
                    }
                    return VerticalAlignment;
                }
            }
        }

        /// <summary>
        /// Builds the visual on first access and keeps it, so later reads return the same element.
        /// </summary>
        internal FrameworkElement Visual
        {
            get
            {
                if (this.visual == null)
                    this.CreateVisual();

                return this.visual;
            }
        }

        /// <summary>
        /// Returns null for a hidden annotation; unlike Visual, it builds a new element on every
        /// call without storing it.
        /// </summary>
        internal FrameworkElement GetVisual()
        {
            if (!Visible)
                return null;

            FrameworkElement element = null;
            // A pie point with zero Y gets an empty Canvas: no template is loaded and no size
            // handler is attached, so nothing positions it.
            if (this.dataPoint.Series.IsPieKind && this.dataPoint.Y == 0)
                element = new Canvas();
            else
            {
                // apply data point annotation template
                DataTemplate dataPointAnnotationTemplate = this.dataPoint.DataPointAnnotationTemplate;
                if (dataPointAnnotationTemplate == null)
                    throw new Exception("Data point annotation template is not defined for series '" + this.dataPoint.Series.Id + "'.");

                // LoadContent creates a fresh element tree on each call. The cast yields null when
                // the template's root is not a FrameworkElement, which the next check turns into
                // an exception naming the series.
                element = dataPointAnnotationTemplate.LoadContent() as FrameworkElement;
                if (element == null)
                    throw new Exception("Data point annotation template in series '" + this.dataPoint.Series.Id + "' does not define a FrameworkElement.");

                // Positioning happens only in this handler, so the element is placed once layout
                // gives it a size.
                element.SizeChanged += new SizeChangedEventHandler(element_SizeChanged);
                element.DataContext = new DataPointContext(dataPoint);
            }

            return element;
        }

        /// <summary>
        /// Same construction as GetVisual, but it ignores Visible and caches the result in the
        /// visual field.
        /// </summary>
        internal FrameworkElement CreateVisual()
        {
            FrameworkElement element = null;
            if (this.dataPoint.Series.IsPieKind && this.dataPoint.Y == 0)
                element = new Canvas();
            else
            {
                // apply data point annotation template
                DataTemplate dataPointAnnotationTemplate = this.dataPoint.DataPointAnnotationTemplate;
                if (dataPointAnnotationTemplate == null)
                    throw new Exception("Data point annotation template is not defined for series '" + this.dataPoint.Series.Id + "'.");

                element = dataPointAnnotationTemplate.LoadContent() as FrameworkElement;
                if (element == null)
                    throw new Exception("Data point annotation template in series '" + this.dataPoint.Series.Id + "' does not define a FrameworkElement.");

                element.SizeChanged += new SizeChangedEventHandler(element_SizeChanged);
                element.DataContext = new DataPointContext(dataPoint);
            }

            this.visual = element;

            return element;
        }

        private void element_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            double width = element.ActualWidth;
            double height = element.ActualHeight;
            // Skips placement while the size is unknown or negative.
            if (Double.IsNaN(width) || Double.IsNaN(height) ||
                width < 0 || height < 0)
                return;

            if (this.DataPoint == null)
                return;

            string chartCategory = this.DataPoint.ChartCategory;

            // Bubble is not in this list, so bubble labels use RelativePositionY and get no marker
            // lift, even though their default vertical alignment is Bottom.
            bool categorical = this.DataPoint.ActualChartKind == ChartKind.Marker ||
                               this.DataPoint.ActualChartKind == ChartKind.Area ||                               
                               this.DataPoint.ActualChartKind == ChartKind.Area2D ||
                               this.DataPoint.ActualChartKind == ChartKind.Line;

            // Categorical kinds pass 1 as the relative Y, so RelativePositionY has no effect for
            // them.
            double ry = categorical ? 1 : this.RelativePositionY;
            Point p = this.DataPoint.Relative2Device(this.RelativePositionX, ry, this.dataPoint.Series.Z0);
            
            double offsetX = width;
            double offsetY = height;

            // Offsets move the element relative to anchor p: Left puts it wholly left of p, Right
            // wholly right of p, and Center straddles p.
            switch (this.HorizontalAlignment)
            {
                case HorizontalAlignment.Left: offsetX = -width; break;
                case HorizontalAlignment.Right: offsetX = 0; break;
                case HorizontalAlignment.Center:
                default: offsetX = -width / 2; break;      
            }

            // Example: a 40 by 20 element with Center and Bottom, anchored at (100, 200), lands at
            // left 80, top 180.
            switch (this.ActualVerticalAlignment)
            {
                case VerticalAlignment.Bottom: offsetY = -height; break;
                case VerticalAlignment.Top: offsetY = 0; break;
                case VerticalAlignment.Center:
                default: offsetY = -height / 2; break;
            }

            double x = p.X + offsetX;
            double y = p.Y + offsetY;
            // Lifts categorical labels clear of the marker by 0.6 of its size; with marker size
            // 10, the top of 180 above becomes 174.
            if (categorical)
                y -= this.DataPoint.ActualMarkerSize * 0.6;

            element.SetValue(Canvas.LeftProperty, x);
            element.SetValue(Canvas.TopProperty, y);
        }
        
        /// <summary>
        /// Setting either value ends the fallback for good; nothing restores following the series.
        /// </summary>
        public bool Visible
        {
            get
            {
                if (this.visible == -1)
                    return this.DataPoint.Series.ShowPointAnnotations;
                
                return this.visible == 1;
            }
            set
            {
                this.visible = value ? 1 : 0;
            }
        }

        public double RelativePositionX
        {
            get
            {
                return (double)GetValue(RelativePositionXProperty);
            }
            set
            {
                SetValue(RelativePositionXProperty, value);
            }
        }

        /// <summary>
        /// Both relative positions default to 0.5 and are passed to DataPoint.Relative2Device
        /// together with the series' Z0.
        /// </summary>
        public static readonly DependencyProperty RelativePositionXProperty =
           DependencyProperty.Register("RelativePositionX", typeof(double), typeof(DataPointAnnotation), new PropertyMetadata(0.5, OnRelativePositionXChanged));

        static void OnRelativePositionXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointAnnotation dataPointAnnotation = (DataPointAnnotation)o;
        }

        public double RelativePositionY
        {
            get
            {
                return (double)GetValue(RelativePositionYProperty);
            }
            set
            {
                SetValue(RelativePositionYProperty, value);
            }
        }

        public static readonly DependencyProperty RelativePositionYProperty =
           DependencyProperty.Register("RelativePositionY", typeof(double), typeof(DataPointAnnotation), new PropertyMetadata(0.5, OnRelativePositionYChanged));

        static void OnRelativePositionYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPointAnnotation dataPointAnnotation = (DataPointAnnotation)o;
        }

        /// <summary>
        /// Virtual so a subclass can supply the point another way; Visible, Series and the size
        /// handler all read it through here.
        /// </summary>
        internal virtual DataPoint DataPoint
        {
            get
            {
                return this.dataPoint;
            }
        }

        internal Series Series
        {
            get
            {
                return this.DataPoint.Series;
            }
        }
    }

}
