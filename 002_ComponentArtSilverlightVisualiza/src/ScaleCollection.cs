using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    /// <summary>
    /// ScaleCollection.
    /// </summary>
    public class ScaleCollection : ObservableCollection<Scale>
    {
        /// <summary>
        /// Default ScaleCollection constructor.
        /// </summary>
        public ScaleCollection() : base() { }
    }
}
