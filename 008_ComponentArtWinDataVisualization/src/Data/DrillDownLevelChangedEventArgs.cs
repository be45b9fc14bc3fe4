using System;

namespace ComponentArt.Win.DataVisualization.Data
{
    /// <summary>
    /// Event arguments for the drill down level changed event.
    /// </summary>
    public class DrillDownLevelChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Drill Step Information. May DrillUp or DrillDown.
        /// </summary>
        public DrillStep DrillStep { get; set; }
    }
}
