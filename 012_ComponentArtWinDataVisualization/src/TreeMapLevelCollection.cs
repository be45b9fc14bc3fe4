using System.Collections.ObjectModel;


namespace ComponentArt.Win.DataVisualization.Charting {
    /// <summary>
    /// Collection of TreeMapLevel instances.
    /// </summary>
    public class TreeMapLevelCollection : ObservableCollection<TreeMapLevel>
    {
    }
}
