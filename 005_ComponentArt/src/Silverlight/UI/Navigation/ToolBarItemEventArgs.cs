/*
 * Carries the ToolBarItem an event concerns, set once by the constructor.
 */
using System;

namespace ComponentArt.Silverlight.UI.Navigation 
{
    public class ToolBarItemEventArgs : EventArgs
    {
        public ToolBarItem Item;
        public ToolBarItemEventArgs(ToolBarItem item)
        {
            this.Item = item;
        }

    }
}
