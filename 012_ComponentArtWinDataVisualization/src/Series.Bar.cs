using System.ComponentModel;
using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// A base class for a series, which is drawn in the manner of a BarChart, with no data-binding and no categories.
	/// Specific subclasses, like <see cref="BarSeries"/> and <see cref="BarSeriesRange"/> are defined in order to support databinding and categories.
	/// </summary>
	/// <remarks>Bars can be drawn as Cylinders, as Blocks (isometric), as RoundedBlocks (isometric), as Bars (Length-Width-Height) with some rounding or with no rounding.
	/// All these modes can be also chosen in 2D (landscape orientation). For the isometric and Length-Width-Height modes, the width of each bar drawn can be regulated with <see cref="MaximumBarWidth"/>.</remarks>
	public abstract class BarSeriesBase : Series, IXYMainChartAreaMember
	{
		/// <summary>
		/// Creates an instance of the BarSeriesBase without any data.
		/// </summary>
		public BarSeriesBase()
		{
			// This syncs ChartKind with the default BarKind (Rectangle), because the change
			// callback does not run for a default value.
			MapToChartSeries();
		}

		/// <summary>
		/// Gets or sets the looks of the bars in the BarSeries.
		/// </summary>
		public BarKind BarKind
		{
			get { return (BarKind)GetValue(BarKindProperty); }
			set { SetValue(BarKindProperty, value); }
		}

		/// <summary>
		/// DependencyProperty for the BarKind property.
		/// </summary>
		public static readonly DependencyProperty BarKindProperty =
			DependencyProperty.Register("BarKind", typeof(BarKind), typeof(BarSeriesBase), new PropertyMetadata(BarKind.Rectangle, OnBarKindChanged));
		/// <summary>
		/// ChartKind must be remapped before the redraw so that the visual uses the new bar shape.
		/// </summary>
		private static void OnBarKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarSeriesBase series = (BarSeriesBase)o;
			series.MapToChartSeries();
			series.UpdateChartVisual();
		}

		private void MapToChartSeries()
		{
			// Only the four listed BarKind values are mapped; any other value leaves ChartKind
			// unchanged.
			switch (BarKind)
			{
				case BarKind.Block: ChartKind = ChartKind.Block; break;
				case BarKind.Cylinder: ChartKind = ChartKind.Cylinder; break;
				case BarKind.RoundedBlock: ChartKind = ChartKind.RoundedBlock; break;
				case BarKind.Rectangle: ChartKind = ChartKind.Rectangle; break;
			}
		}

		#region ANIMATOR PROPS

		/// <summary>
		/// Gets or sets the type of animation and which aspects of it to animate.
		/// </summary>
		public BarSeriesAnimator Animator
		{
			get { return (BarSeriesAnimator)GetValue(AnimatorProperty); }
			set { SetValue(AnimatorProperty, value); }
		}

		/// <summary>
		/// DependencyProperty for the Animator property.
		/// </summary>
		public static readonly DependencyProperty AnimatorProperty =
			DependencyProperty.Register("Animator", typeof(BarSeriesAnimator), typeof(BarSeriesBase), new PropertyMetadata(OnAnimatorChanged));
		/// <summary>
		/// A non-null animator is pointed at this series. Clearing it does not unlink the old
		/// animator.
		/// </summary>
		private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarSeriesBase s = (BarSeriesBase)o;
			if (e.NewValue != null)
				(e.NewValue as BarSeriesAnimator).Series = s;
		}

		#endregion

		#region TEMPLATE PROPS
		/// <summary>
		/// Gets or sets the DataTemplate defining the appearance of the rectangular bar data points
		/// </summary>
		[TypeConverter(typeof(DefaultDataTemplateConverter))]
		public DataTemplate DataPointRectangleTemplate
		{
			get { return (DataTemplate)GetValue(DataPointRectangleTemplateProperty); }
			set { SetValue(DataPointRectangleTemplateProperty, value); }
		}

		/// <summary>
		/// DependencyProperty for the DataPointRectangleTemplate property.
		/// </summary>
		public static readonly DependencyProperty DataPointRectangleTemplateProperty =
			DependencyProperty.Register("DataPointRectangleTemplate", typeof(DataTemplate), typeof(BarSeriesBase), new PropertyMetadata(OnDataPointRectangleTemplateChanged));

		/// <summary>
		/// This invalidates the chart directly and does nothing while the series has no Chart.
		/// </summary>
		private static void OnDataPointRectangleTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarSeriesBase s = (BarSeriesBase)o;
			if (s.Chart != null)
				s.Chart.InvalidateChartVisual("OnDataPointRectangleTemplateChanged");

		}
		#endregion

		#region BAR CONFIGURATION
		/// <summary>
		/// Gets or sets the maximum width of the bars.
		/// </summary>
		/// <remarks>The actual width on the screen will be dependent on the number of data points in the series and the width of the axes.</remarks>
        public double MaximumBarWidth
		{
            get { return (double)GetValue(MaximumBarWidthProperty); }
            set { SetValue(MaximumBarWidthProperty, value); }
		}

		/// <summary>
		/// DependencyProperty for the MaximumBarWidth property.
		/// </summary>
        public static readonly DependencyProperty MaximumBarWidthProperty =
            DependencyProperty.Register("MaximumBarWidth", typeof(double), typeof(BarSeriesBase), new PropertyMetadata(double.MaxValue, OnMaximumBarWidthChanged));
		/// <summary>
		/// The default is double.MaxValue, so the width is effectively unbounded until it is set.
		/// </summary>
		private static void OnMaximumBarWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarSeriesBase art = (BarSeriesBase)o;
			art.UpdateChartVisual();
		}
		#endregion
		/// <summary>
		/// With no template set, it falls back to the chart's "StandardRectangle" default; this
		/// needs OwningChart to be non-null.
		/// </summary>
		internal DataTemplate ActualDataPointRectangleTemplate
		{
            get { return (DataPointRectangleTemplate != null) ? DataPointRectangleTemplate : OwningChart.DefaultDataTemplates["StandardRectangle"] as DataTemplate; }
		}

        private BarSeriesAnimator createdAnimator = null;
        /// <summary>
        /// Provides a default animator to animate series data depending on the rules provided by the animator.
        /// </summary>
        public override Utils.Animator DefaultAnimator()
        {
            // A new BarSeriesAnimator is created on every call while Animator is null; only the
            // latest one is kept in createdAnimator.
            if (Animator == null)
            {
                createdAnimator = new BarSeriesAnimator() { Series = this };
                return createdAnimator;
            }
            else return Animator;
        }

	}

	/// <summary>
	/// A series that is drawn in the manner of a BarChart, with data-binding enabled. 
	/// </summary>
	/// <remarks>Bars can be drawn as Cylinders, as Blocks (isometric), as RoundedBlocks (isometric), as Bars (Length-Width-Height) with some rounding or with no rounding.
	/// All these modes can be also chosen in 2D (landscape orientation). For the isometric and Length-Width-Height modes, the width of each bar drawn can be regulated with <see cref="BarSeriesBase.MaximumBarWidth"/>.</remarks>
	public class BarSeries : BarSeriesBase
	{
		/// <summary>
		/// Gets or sets the path to the values.
		/// </summary>
		public string YPath
		{
			get { return (string)GetValue(YPathProperty); }
			set { SetValue(YPathProperty, value); }
		}

		/// <summary>
		/// Default instance
		/// </summary>
		public BarSeries() : base() { }

		/// <summary>
		/// DependencyProperty for the YPath property.
		/// </summary>
		public static readonly DependencyProperty YPathProperty =
			DependencyProperty.Register("YPath", typeof(string), typeof(BarSeries), new PropertyMetadata(OnYPathChanged));
		/// <summary>
		/// The data is reread with the new path before the redraw.
		/// </summary>
		private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarSeries art = (BarSeries)o;

			art.YPathInternal = art.YPath;
			art.UpdateSeriesAndVisual();
		}

	}

	/// <summary>
	/// A BarSeriesBase with Databinding to 2 different properties given @ FromPath and ToPath.
	/// </summary>
	/// <remarks>The bars will be created between these two properties.</remarks>
	public class BarSeriesRange : BarSeriesBase
	{
		/// <summary>
		/// Gets or sets the path to the lower value of the bar.
		/// </summary>
		public string FromPath
		{
			get { return (string)GetValue(FromPathProperty); }
			set { SetValue(FromPathProperty, value); }
		}

		/// <summary>
		/// DependencyProperty for the FromPath property.
		/// </summary>
		public static readonly DependencyProperty FromPathProperty =
			DependencyProperty.Register("FromPath", typeof(string), typeof(BarSeriesRange), new PropertyMetadata(OnFromPathChanged));
		/// <summary>
		/// The bars span from the FromPath value to the ToPath value; changing either one rebuilds
		/// the series data.
		/// </summary>
		private static void OnFromPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarSeriesRange art = (BarSeriesRange)o;

			art.FromPathInternal = art.FromPath;
			art.UpdateSeriesAndVisual();

		}

		/// <summary>
		/// Gets or sets the path to the upper value of the bar.
		/// </summary>
		public string ToPath
		{
			get { return (string)GetValue(ToPathProperty); }
			set { SetValue(ToPathProperty, value); }
		}

		/// <summary>
		/// DependencyProperty for the ToPath property.
		/// </summary>
		public static readonly DependencyProperty ToPathProperty =
			DependencyProperty.Register("ToPath", typeof(string), typeof(BarSeriesRange), new PropertyMetadata(OnToPathChanged));
		/// <summary>
		/// The data is rebuilt with the new upper path and the current FromPath.
		/// </summary>
		private static void OnToPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarSeriesRange art = (BarSeriesRange)o;

			art.ToPathInternal = art.ToPath;
			art.UpdateSeriesAndVisual();

		}

		/// <summary>
		/// Default instance
		/// </summary>
		public BarSeriesRange() : base() { }
	}
}
