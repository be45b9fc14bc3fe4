/*
 * An observable list of ranges that raises change notifications and adds no behaviour of its own.
 */
using System;
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class RangeCollection : ObservableCollection<Range> {
        public RangeCollection()
            : base() {
        }
    }
}
