/*
 * Content of each KPI tile: the preset and its key, the value KPI's items in the range, and the
 * value and target totals.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public class KPINavigationItemContext
    {
        public object DataContext { get; set; }
        public double TotalAmount { get; set; }
        public double TotalTarget { get; set; }
        public TimeRangePreset Preset { get; set; }
        public string PresetKey { get; set; }
    }
}
