using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    ///  Represents a series, which is drawn in the manner of a CandleStickSeries, with databinding and no categories.
    /// </summary>
    /// <remarks>The CandlestickSeries is a StockExchangeSeries whose ChartKind is set to Candlestick. </remarks>
    public class CandlestickSeries : StockExchangeSeries
    {
        /// <summary>
        /// Creates an instance of a CandlestickSeries without any data.
        /// </summary>
        public CandlestickSeries()
        {
            // This is the only difference from StockExchangeSeries; every path, width and animator
            // setting is inherited.
            ChartKind = ChartKind.Candlestick;
        }
    }

}
