/*
 * Carries the new scroll bar position, as a double, to handlers of a ScrollChanged event; whoever
 * raises the event sets it.
 */
#region Using Directives

using System;

#endregion

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Provides data for the ScrollChanged event.
    /// </summary>
    public class ScrollChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the Value of the Scrollbar that changed.
        /// </summary>
        public double Value
        {
            get;
            set;
        }
    }
}
