using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Navigation
{
    /// <summary>
    /// Event Args class for the MenuExpand event.
    /// </summary>
    public class MenuCancelEventArgs : EventArgs
    {
        /// <summary>
        /// The menu item source.
        /// </summary>
        public MenuItem ItemSource;

        /// <summary>
        /// Indicating whether or not the event 
        /// should be caried out.
        /// </summary>
        public bool Cancel;

        /// <summary>
        /// Constructor - header.
        /// </summary>
        public MenuCancelEventArgs(MenuItem mi)
        {
            // Cancel starts false, so the expand goes ahead unless a handler sets it.
            ItemSource = mi;
        }
    }
}
