/*
 * Base of the filters a data source applies to a query, each bound to one hierarchy. Subclasses
 * call OnFilterChanged when their selection changes; FilterCollection passes the event on.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public abstract class Filter
    {
        public Hierarchy Hierarchy
        {
            get;
            set;
        }

        public event EventHandler FilterChanged;

        protected void OnFilterChanged()
        {
            var eh = FilterChanged;
            if (eh != null) eh(this, EventArgs.Empty);
        }
    }
}
