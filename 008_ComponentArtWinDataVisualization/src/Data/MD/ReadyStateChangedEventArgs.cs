/*
 * Carries the new value of a data source's cube or data state.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class ReadyStateChangedEventArgs : EventArgs
    {
        public ReadyStateChangedEventArgs(ReadyState state)
        {
            this.State = state;
        }

        public ReadyState State
        {
            get;
            private set;
        }
    }
}
