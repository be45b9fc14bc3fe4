/*
 * Stock series that sets its chart kind to Candlestick in the constructor and inherits all
 * open-high-low-close bindings, width and animation from its base.
 */
using System.Windows;
using ComponentArt.Win.DataVisualization;
namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>Provides a StockExchangeSeries that displays OHLC data with Candlestick elements.</summary>
	/// <scrubbed>True</scrubbed>
	public class CandlestickSeries : StockExchangeSeries
	{
		#region Constructor.

		/// <summary>Creates a new instance of the CandlestickSeries class.</summary>
		public CandlestickSeries() : base()
		{
			ChartKind = ChartKind.Candlestick;
		}

		#endregion // Constructor.
	}

}
