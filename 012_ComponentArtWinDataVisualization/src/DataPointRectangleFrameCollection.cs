using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a collection of data point rectangle frames.
    /// </summary>
    public class DataPointRectangleFrameCollection : ObservableCollection<DataPointRectangleFrame>
    {
    }
}
