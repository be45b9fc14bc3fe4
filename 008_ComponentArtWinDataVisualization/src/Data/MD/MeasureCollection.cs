/*
 * Observable list of measures. MdDataSource listens to its CollectionChanged and requests a
 * refresh on every change.
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class MeasureCollection : ObservableCollection<Measure>
    {
        public MeasureCollection()
        {
        }
    }
}
