/*
 * Pairs one TimeRange with one double value; nothing here checks or derives either property, and
 * TimeRange starts out null.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    /// <summary>
    /// KPI Data for a period of time and a value
    /// </summary>
    public class KPIDataItem
    {
        /// <summary>
        /// Gets or sets Time range for this data item.
        /// </summary>
        public TimeRange TimeRange
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Value for this data item.
        /// </summary>
        public double Value
        {
            get;
            set;
        }
    }
}
