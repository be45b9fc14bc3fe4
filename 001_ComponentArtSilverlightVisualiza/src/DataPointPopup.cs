/*
 * Shows a templated popup for one data point, using a single popup that the chart shares among its
 * points. CreateVisual stores the point and the mouse position, then loads content from
 * DataTemplate or from the chart's default template. It finds an anchor with DataPointPosition,
 * which uses either the mouse position or a relative position on the point, mapped from the center
 * canvas into the popup parent. The popup is placed so its content sits above that anchor and
 * bound to a DataPointContext for the point. It is opened only if the series enables data point
 * popups.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting
{

    public class DataPointPopup : DependencyObject
    {
        /// <summary>
        /// Set by CreateVisual; Series and DataPointPosition read through it, so CreateVisual must
        /// run first.
        /// </summary>
        protected DataPoint dataPoint;

        #region Public interface

        public DataPointPopup()
        {
            MouseTracking = false;
        }

        /// <summary>
        /// When true, the popup follows the stored mouse position and is rebuilt on every call,
        /// even for the point already shown.
        /// </summary>
        public bool MouseTracking { get; set; }

        internal Point MousePosition { get; set; }

        internal void CreateVisual(DataPoint activeDataPoint, Point position)
        {
            this.DataPoint = activeDataPoint;
            this.MousePosition = position;
            DataTemplate templateToUse = this.DataTemplate;
            if (templateToUse == null)
            {
                templateToUse = Chart.GetDefaultDataTemplates()["DataPointPopup"] as DataTemplate;
            }
            // The template must produce a FrameworkElement, because it is measured and used as the
            // popup's child.
            FrameworkElement content = templateToUse.LoadContent() as FrameworkElement;
            if (content == null)
            {
                throw new System.Exception("Data point popup template does not define a FrameworkElement.");
            }
            Point pos = DataPointPosition();
            // There is one popup per chart, and its Tag records which data point it currently
            // shows.
            CommonPopup popup = dataPoint.Chart.DataPointCommonPopup;
            // A popup already open for this point is left as is, so repeated calls do not rebuild
            // it, unless it follows the mouse.
            if (popup.Tag == dataPoint && popup.IsOpen && !MouseTracking)
            {
                return;
            }
            popup.Tag = dataPoint;
            // The popup is closed before it is moved and refilled; it reopens at the end only if
            // the series allows popups.
            popup.IsOpen = false;
            double offsetx = pos.X;
            double offsety = pos.Y;
            // Any offset in the template's render transform is folded into the popup offsets, and
            // the transform is then cleared so it is not applied twice. E.g. a translation of (10,
            // -5) on an anchor at (100, 200) gives offsets (110, 195).
            if (content.RenderTransform != null)
            {
                Point ptransformed = content.RenderTransform.Transform(new Point(0, 0));
                offsetx += ptransformed.X;
                offsety += ptransformed.Y;
            }
            popup.HorizontalOffset = offsetx;
            popup.VerticalOffset = offsety;
            content.RenderTransform = null;

            popup.Background = new SolidColorBrush(Colors.Transparent);
            popup.Child = content;
            content.DataContext = new DataPointContext(dataPoint);
            // Measuring with unbounded space gives the content's natural size, and its height then
            // lifts the popup so its bottom edge sits at the anchor.
            content.Measure(new Size(double.MaxValue, double.MaxValue));
            popup.VerticalOffset -= content.DesiredSize.Height;
            popup.IsOpen = dataPoint.Series.ActualEnableDataPointPopup;
        }

        private Point DataPointPosition()
        {
            if (MouseTracking)
            {
                return MousePosition;
            }
            bool pied = Series.IsPieKind;

            double rx = 0.5;
            double ry = 0.5;

            // Unset positions are NaN. Pie kinds then default to (1, 0.5) relative to the point,
            // and other kinds to (0.5, 1).
            if (double.IsNaN(RelativePositionX))
            {
                if (pied)
                {
                    rx = 1;

                }
                else
                {
                    rx = 0.5;
                }
            }
            else
            {
                rx = RelativePositionX;
            }

            if (double.IsNaN(RelativePositionY))
            {
                if (pied)
                {
                    ry = 0.5;
                }
                else
                {
                    ry = 1;
                }
            }
            else
            {
                ry = RelativePositionY;
            }
            // The relative point becomes device coordinates using the series' Z0. It is then
            // mapped from the chart's CenterCanvas into the PopupParent's space, where the popup
            // offsets apply.
            Point p = dataPoint.Relative2Device(rx, ry, Series.Z0);
            GeneralTransform tr = this.DataPoint.Chart.CenterCanvas.TransformToVisual(this.DataPoint.Chart.PopupParent);
            return tr.Transform(p);
        }


        #region DependencyProperties
        /// <summary>
        /// The Dependency Property backing RelativePositionX (x-coordinate relative to the Chart's CenterArea).
        /// </summary>
        public static readonly DependencyProperty RelativePositionXProperty = DependencyProperty.Register("RelativePositionX", typeof(double), typeof(DataPointPopup), new PropertyMetadata(double.NaN,OnRelativePositionXChanged));
        /// <summary>
        /// Defines the X-coordinate relative to the Chart's CenterArea.
        /// </summary>
        public double RelativePositionX
        {
            get { return (double)this.GetValue(RelativePositionXProperty); }
            set { this.SetValue(RelativePositionXProperty, value); }
        }
        private static void OnRelativePositionXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// The Dependency Property backing RelativePositionY.
        /// </summary>
        public static readonly DependencyProperty RelativePositionYProperty = DependencyProperty.Register("RelativePositionY", typeof(double), typeof(DataPointPopup), new PropertyMetadata(double.NaN,OnRelativePositionYChanged));
        /// <summary>
        /// Defines the Y-coordinate relative to the Chart's CenterArea.
        /// </summary>
        public double RelativePositionY
        {
            get { return (double)this.GetValue(RelativePositionYProperty); }
            set { this.SetValue(RelativePositionYProperty, value); }
        }
        private static void OnRelativePositionYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }



        /// <summary>
        /// The Dependency Property backing DataTemplate.
        /// </summary>
        public static readonly DependencyProperty DataTemplateProperty = DependencyProperty.Register("DataTemplate", typeof(System.Windows.DataTemplate), typeof(DataPointPopup), new PropertyMetadata(null,OnDataTemplateChanged));
        /// <summary>
        /// Defines the FrameworkTemplate that provides the popup look.
        /// </summary>
        public System.Windows.DataTemplate DataTemplate
        {
            get { return (System.Windows.DataTemplate)this.GetValue(DataTemplateProperty); }
            set { this.SetValue(DataTemplateProperty, value); }
        }
        private static void OnDataTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion






        #endregion Public interface
        #region Internal members
        internal DataPoint DataPoint
        {
            get { return this.dataPoint; }
            set { this.dataPoint = value; }
        }
        /// <summary>
        /// Reading this before a data point is set throws, because DataPoint is still null.
        /// </summary>
        public Series Series
        {
            get { return this.DataPoint.Series; }
        }

        #endregion Internal members
    }

}
