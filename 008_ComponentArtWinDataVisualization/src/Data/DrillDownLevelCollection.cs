/*
 * An observable list of DrillDownLevel items, so bound views are notified when levels are added or
 * removed.
 */
using ComponentArt.Win.DataVisualization;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Data
{
    /// <summary>
    /// A collection of drill down levels.
    /// </summary>
    public class DrillDownLevelCollection : ObservableCollection<DrillDownLevel>
    {
        public DrillDownLevelCollection()
        {
        }
    }
}
