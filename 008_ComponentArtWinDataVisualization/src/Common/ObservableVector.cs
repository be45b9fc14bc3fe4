/*
 * A list that reports its changes, the base of the library's typed collections such as
 * FormFactorCollection.
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Common
{
    public class ObservableVector<T> : ObservableCollection<T>
    {
    }
}
