/*
 * Plots markers or bubbles at x, y and optional z values and finds which point lies under a screen
 * position. YPath and ZPath changes are copied into internal paths and refresh both the series and
 * its visual. The base's parameterless constructor runs, so every instance starts with a Marker
 * built from "Bubble".
 */
using System.Windows;
using ComponentArt.Win.DataVisualization.Charting;
using ComponentArt.Win.DataVisualization;
namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <scrubbed>True</scrubbed>
	/// <summary><para>Provides a MarkerSeriesBase that draws markers at points defined using Cartesian coordinates.</para></summary>
	public class MarkerSeries : MarkerSeriesBase
	{
		#region Constructors.
		
		public MarkerSeries()
		{
			ChartKind = ChartKind.Marker;
		}
		#endregion // Constructors.
		#region Dependency properties.

		#region YPath
		/// <summary>Identifies the YPath dependency property.</summary>
		public static readonly DependencyProperty YPathProperty = DependencyProperty.Register(
			"YPath",
			typeof(string),
			typeof(MarkerSeries),
			new PropertyMetadata(null,
				new PropertyChangedCallback(OnYPathChanged)));

		///<summary>Gets or sets the path of the y-axis data for this MarkerSeries.</summary>
		///<remarks>YPath must be a numerical member path.</remarks>
		/// <scrubbed>True</scrubbed>
		public string YPath { get { return (string)GetValue(YPathProperty); } set { SetValue(YPathProperty, value); } }
		
		/// <summary>Called when the YPath property has changed.</summary>
		private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			MarkerSeries series = (MarkerSeries)o;
			series.YPathInternal = series.YPath;
			series.UpdateSeriesAndVisual();
		}
		
		#endregion // YPath


		#region ZPath

		/// <summary>Identifies the ZPath dependency property.</summary>
		public static readonly DependencyProperty ZPathProperty = DependencyProperty.Register(
			"ZPath",
			typeof(string),
			typeof(MarkerSeries),
			new PropertyMetadata(null,
				new PropertyChangedCallback(OnZPathChanged)));


		/// <summary>Gets or sets the path of the z-axis data for this MarkerSeries.</summary>
		/// <scrubbed>True</scrubbed>
		///<remarks>ZPath must be a numerical member path.</remarks>
		public string ZPath { get { return (string)GetValue(ZPathProperty); } set { SetValue(ZPathProperty, value); } }

		
		
		/// <summary>Called when the ZPath property has changed.</summary>
		private static void OnZPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			MarkerSeries series = (MarkerSeries)o;
			// As with YPath, a data-path change goes through UpdateSeriesAndVisual rather than
			// only redrawing.
			series.ZPathInternal = series.ZPath;
			series.UpdateSeriesAndVisual();
		}
		
		#endregion // ZPath

		#endregion // Dependency properties.

		internal override void GetActiveObjects(Point position, ref Series activeSeries, ref DataPoint activePoint)
		{
			// Without a coordinate mapping no point can be hit, so both outputs are set to null.
			if (CoordinatesMapping == null)
			{
				activeSeries = null;
				activePoint = null;
			}
			else
			{
				// Points are tested in DataPoints order, and the first whose Builder.IsAt reports
				// a hit is chosen, even if later points overlap it. If no point is hit,
				// activeSeries and activePoint keep whatever the caller passed in.
				foreach (DataPoint point in DataPoints)
				{
					if (point.Builder.IsAt(position))
					{
						activePoint = point;
						activeSeries = this;
						return;
					}
				}
			}
		}
	}
}
