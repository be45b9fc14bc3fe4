using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a series containing data representing a pie chart's segments by means of its Y values.
    /// </summary>
    public class PieSeries : Series, IPieMainChartAreaMember
    {
        /// <summary>
        /// Gets or sets a string that specifies the name of the path in the underlying datasource that binds pie's slices. 
        /// </summary>
        public string YPath
        {
            get { return (string)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }

        /// <summary>
        /// Identifies the YPath dependency property.
        /// </summary>
        public static readonly DependencyProperty YPathProperty = DependencyProperty.Register(
            "YPath",
            typeof(string),
            typeof(PieSeries),
            new PropertyMetadata(OnYPathChanged));

        private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieSeries series = (PieSeries)o;
            // The public path is copied to the internal field that the base series reads when
            // binding, and then the data and visual are rebuilt.
            series.YPathInternal = series.YPath;
            series.UpdateSeriesAndVisual();
        }

        /// <summary>
        /// Gets or sets the animator to animate the series' appearance.
        /// </summary>
        public PieSeriesAnimator Animator
        {
            get { return (PieSeriesAnimator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }

        /// <summary>
        /// Identifies the Animator dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimatorProperty = DependencyProperty.Register(
            "Animator",
            typeof(PieSeriesAnimator),
            typeof(PieSeries),
            new PropertyMetadata(OnAnimatorChanged));

        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieSeries series = (PieSeries)o;
            // The animator is given a back-reference so it knows which series to animate. Clearing
            // the property does nothing here.
            if (e.NewValue != null)
            {
                (e.NewValue as PieSeriesAnimator).Series = series;
            }
        }

        /// <summary>
        /// Gets the angle in degrees that specifies the position of the part (slice) where data point begins.
        /// </summary>
        public double StartingAngle
        {
            // The series must be owned by a PieChart. Otherwise the cast yields null and this
            // access throws.
            get { return (OwningChart as PieChart).StartingAngle; }
        }

        /// <summary>
        /// Gets the angle in degrees that specifies the position of the part (slice) where data point ends.
        /// </summary>
        public double EndingAngle
        {
            // This has the same PieChart ownership requirement as StartingAngle.
            get { return (OwningChart as PieChart).EndingAngle; }
        }

        /// <summary>
        /// Gets or sets the name of an underlying datasource field that provides a data point's offset from the origin of the pie chart, in case the pie is exploded. Their values should be relative to the pie radius. 
        /// </summary>
        public string ShiftPath
        {
            get { return (string)GetValue(ShiftPathProperty); }
            set { SetValue(ShiftPathProperty, value); }
        }

        /// <summary>
        /// Identifies the ShiftPath dependency property.
        /// </summary>
        public static readonly DependencyProperty ShiftPathProperty = DependencyProperty.Register(
            "ShiftPath",
            typeof(string),
            typeof(PieSeries),
            new PropertyMetadata(OnShiftPathChanged));

        private static void OnShiftPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieSeries series = (PieSeries)o;
            // As with YPath, the internal copy is what the base series binds, so it must be set
            // before the rebuild.
            series.ShiftPathInternal = series.ShiftPath;
            series.UpdateSeriesAndVisual();
        }

        /// <summary>
        /// Returns the default animator for the series.
        /// </summary>
        public override ComponentArt.Win.DataVisualization.Utils.Animator DefaultAnimator()
        {
            // The animator is created lazily and stored in the property, so later calls return the
            // same instance. Setting it through the property also runs OnAnimatorChanged, which
            // links the animator to this series.
            if (this.Animator == null) this.Animator = new PieSeriesAnimator();
            return this.Animator;
        }

        private PieSeriesAnimator createdAnimator;
    }
}
