/*
 * Observable list of a chart's axes with a reference to the owning chart.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    public class AxisCollection : ObservableCollection<Axis>
    {
        internal Chart Chart{get;set;}
    }
}
