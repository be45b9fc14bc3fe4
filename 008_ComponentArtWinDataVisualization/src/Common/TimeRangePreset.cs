/*
 * A named time range offered by the navigation tiles (part 008's time model): the text shown, the
 * range's bounds and the unit its values are split by.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Common
{
    public class TimeRangePreset
    {
        public string DisplayName { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public TimeUnit? TimeUnit { get; set; }
    }
}
