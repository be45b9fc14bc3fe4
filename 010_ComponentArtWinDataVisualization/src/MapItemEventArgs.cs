/*
 * EventArgs subclass whose only data is one settable MapItem.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    public class MapItemEventArgs : EventArgs
    {
        /// <summary>
        /// Null until whoever raises the event assigns it.
        /// </summary>
        public MapItem Item { get; set; }
    }
}
