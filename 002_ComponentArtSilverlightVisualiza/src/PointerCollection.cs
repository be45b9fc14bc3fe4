/*
 * Observable list of pointers that raises collection-changed notifications when pointers are
 * added, removed or replaced.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    public class PointerCollection : ObservableCollection<Pointer>
    {

        public PointerCollection()
            :base()
        {
        }
    }
}
