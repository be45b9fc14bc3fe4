/*
 * Observable list of framework elements that raises collection-changed notifications on add and
 * remove.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    public class ContentCollection : ObservableCollection<FrameworkElement>
    {
        public ContentCollection()
            :base()
        {
        }
    }
}
