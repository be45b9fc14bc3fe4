/*
 * Series for open-high-low-close stock charts that sets only its ChartKind.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class OHLCSeries : StockExchangeSeries
    {
        public OHLCSeries()
            : base()
        {
            this.ChartKind = ChartKind.OpenHighLowClose;
        }
    }
}
