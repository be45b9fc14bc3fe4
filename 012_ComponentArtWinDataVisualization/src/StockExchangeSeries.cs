/*
 * Gives the open-high-low-close series types their shared data bindings, data point width and
 * animator. Each of the four path properties copies its public value into an internal counterpart
 * and then calls UpdateSeriesAndVisual, while DataPointWidth only triggers UpdateChartVisual. The
 * Animator property and DefaultAnimator work together: an animator the user supplies is linked
 * back to this series and copied into the base AnimatorProperty. When none is supplied,
 * DefaultAnimator builds a fade-in animator on demand.
 */
using System.Windows;
using ComponentArt.Win.DataVisualization;
namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>Provides an abstract base class for Candlestick and OHLC series that allows plotting stock exchange style visual elements.</summary>
	/// <scrubbed>True</scrubbed>
	public class StockExchangeSeries : Series, IXYMainChartAreaMember
	{
		/// <summary>
		/// Holds the most recent animator built by DefaultAnimator; each call made while Animator
		/// is null overwrites it with a fresh instance.
		/// </summary>
		private OHLCSeriesAnimator createdAnimator;

		#region Constructors.
		
		/// <summary>Creates a new instance of the StockExchangeSeries class.</summary>
		public StockExchangeSeries()
		{
		}
		
		#endregion Constructors.

		#region Dependency properties.

		#region OpenPath

		/// <summary>Identifies the OpenPath dependency property.</summary>
		public static readonly DependencyProperty OpenPathProperty = DependencyProperty.Register(
			"OpenPath",
			typeof(string),
			typeof(StockExchangeSeries),
			new PropertyMetadata(null, new PropertyChangedCallback(OnOpenPathChanged)));

		/// <summary>Gets or sets the OpenPath for this StockExchangeSeries.</summary>
		/// <scrubbed>True</scrubbed>
		public string OpenPath { get { return (string)GetValue(OpenPathProperty); } set { SetValue(OpenPathProperty, value); } }
		
		/// <summary>Called when the OpenPath property has changed.</summary>
		private static void OnOpenPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// The callback reads OpenPath back rather than e.NewValue, and both hold the same
			// value here; the internal copy is made first, so the new path is already in place
			// when UpdateSeriesAndVisual runs.
			StockExchangeSeries series = (StockExchangeSeries)o;
			series.OpenPathInternal = series.OpenPath;
			series.UpdateSeriesAndVisual();
		}
		
		#endregion // OpenPath

		#region HighPath

		/// <summary>Identifies the HighPath dependency property.</summary>
		public static readonly DependencyProperty HighPathProperty = DependencyProperty.Register(
			"HighPath",
			typeof(string),
			typeof(StockExchangeSeries),
			new PropertyMetadata(null, new PropertyChangedCallback(OnHighPathChanged)));

		/// <summary>Gets or sets the HighPath for this StockExchangeSeries.</summary>
		/// <scrubbed>True</scrubbed>
		public string HighPath { get { return (string)GetValue(HighPathProperty); } set { SetValue(HighPathProperty, value); } }
		
		/// <summary>Called when the HighPath property has changed.</summary>
		private static void OnHighPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// Same order as OpenPath: copy into HighPathInternal, then refresh series and visual.
			StockExchangeSeries series = (StockExchangeSeries)o;
			series.HighPathInternal = series.HighPath;
			series.UpdateSeriesAndVisual();
		}
		
		#endregion // HighPath

		#region LowPath

		/// <summary>Identifies the LowPath dependency property.</summary>
		public static readonly DependencyProperty LowPathProperty = DependencyProperty.Register(
			"LowPath",
			typeof(string),
			typeof(StockExchangeSeries),
			new PropertyMetadata(null, new PropertyChangedCallback(OnLowPathChanged)));

		/// <summary>Gets or sets the LowPath for this StockExchangeSeries.</summary>
		/// <scrubbed>True</scrubbed>
		public string LowPath { get { return (string)GetValue(LowPathProperty); } set { SetValue(LowPathProperty, value); } }
		
		/// <summary>Called when the LowPath property has changed.</summary>
		private static void OnLowPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// A null LowPath is copied through unchanged; the callback does not check the path
			// string.
			StockExchangeSeries series = (StockExchangeSeries)o;
			series.LowPathInternal = series.LowPath;
			series.UpdateSeriesAndVisual();
		}
		
		#endregion // LowPath

		#region ClosePath

		/// <summary>Identifies the ClosePath dependency property.</summary>
		public static readonly DependencyProperty ClosePathProperty = DependencyProperty.Register(
			"ClosePath",
			typeof(string),
			typeof(StockExchangeSeries),
			new PropertyMetadata(null, new PropertyChangedCallback(OnClosePathChanged)));

		/// <summary>Gets or sets the ClosePath for this StockExchangeSeries.</summary>
		/// <scrubbed>True</scrubbed>
		public string ClosePath { get { return (string)GetValue(ClosePathProperty); } set { SetValue(ClosePathProperty, value); } }
		
		/// <summary>Called when the ClosePath property has changed.</summary>
		private static void OnClosePathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// Same copy-then-refresh order as the other three paths.
			StockExchangeSeries series = (StockExchangeSeries)o;
			series.ClosePathInternal = series.ClosePath;
			series.UpdateSeriesAndVisual();
		}
		
		#endregion // ClosePath
		
		#region DataPointWidth

		/// <summary>Identifies the DataPointWidth dependency property.</summary>
		public static readonly DependencyProperty DataPointWidthProperty = DependencyProperty.Register(
			"DataPointWidth",
			typeof (double),
			typeof(StockExchangeSeries),
			new PropertyMetadata((double)6, new PropertyChangedCallback(OnDataPointWidthChanged)));

		/// <summary>Gets or sets the width of the data point segments painted on screen.</summary>
		public double DataPointWidth { get { return (double)GetValue(DataPointWidthProperty); } set { SetValue(DataPointWidthProperty, value); } }

		/// <summary>Called when the bar width has changed.</summary>
		private static void OnDataPointWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// The default of 6 never reaches FinancialDataPointWidth through this callback,
			// because WPF does not raise property-changed callbacks for metadata defaults; only an
			// explicit set copies it. A width change only calls UpdateChartVisual, since no data
			// path changed.
			StockExchangeSeries series = (StockExchangeSeries)o;
			series.FinancialDataPointWidth = series.DataPointWidth;
			series.UpdateChartVisual();
		}
		
		#endregion // DataPointWidth

		#region Animator

		/// <summary>Identifies the Animator dependency property.</summary>
		public static readonly DependencyProperty AnimatorProperty = DependencyProperty.Register(
			"Animator", 
			typeof(OHLCSeriesAnimator),
			typeof(StockExchangeSeries),
			new PropertyMetadata(null, new PropertyChangedCallback(OnAnimatorChanged)));

		/// <summary>Gets or sets an animator responsible for animating this series.</summary>
		/// <scrubbed>True</scrubbed>
		public OHLCSeriesAnimator Animator { get { return (OHLCSeriesAnimator)GetValue(AnimatorProperty); } set { SetValue(AnimatorProperty, value); } }

		/// <summary>Called when the value of the Animator property has changed.</summary>
		private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			StockExchangeSeries series = (StockExchangeSeries)o;
			// The animator's Series back-reference is set before the value is copied into
			// SeriesBase.AnimatorProperty, so code reading the base property finds an animator
			// already tied to this series. A null value skips the link and writes null to the base
			// property.
			if (e.NewValue != null)
				(e.NewValue as OHLCSeriesAnimator).Series = series;
			series.SetValue(SeriesBase.AnimatorProperty, e.NewValue);
		}
		
		/// <summary>Returns (or generates) the default animator for this series.</summary>
		/// <returns>An Animator object.</returns>
		public override Win.DataVisualization.Utils.Animator DefaultAnimator()
		{
			// With no Animator set, every call builds a new OHLCSeriesAnimator with FadeIn data
			// point animation. The result is not assigned to Animator, so a later call repeats the
			// work. A set Animator is returned as it is and keeps its own DataPointAnimation.
			if (Animator == null)
			{
				createdAnimator = new OHLCSeriesAnimator();
				createdAnimator.Series = this;
				createdAnimator.DataPointAnimation = DataPointAnimationKind.FadeIn;
				return createdAnimator;
			}
			else
				return Animator;
		}
		#endregion // Animator

		#endregion // Dependency properties.

	}
}
