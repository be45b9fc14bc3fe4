/*
 * Stock series that differs from its base only by setting the chart kind to OpenHighLowClose on
 * construction.
 */
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Charting;
namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>Provides a StockExchangeSeries that displays OHLC data with OHLC elements.</summary>
	/// <scrubbed>True</scrubbed>
	public class OHLCSeries : StockExchangeSeries
	{
		/// <summary>Creates a new instance of the OHLCSeries class.</summary>
		public OHLCSeries()
		{
			ChartKind = ChartKind.OpenHighLowClose;
		}
	}
}
