/*
 * Event data for a cancellable context-menu event: handlers can set Cancel, and
 * RightClickEventArgs holds the right-click details, which the parameterless constructor leaves
 * null.
 */
using System;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.UI.Navigation
{
    public class ContextMenuCancelEventArgs : EventArgs
    {
        public bool Cancel;
        public RightClickEventArgs RightClickEventArgs;

        public ContextMenuCancelEventArgs()
        {
        }

        public ContextMenuCancelEventArgs(RightClickEventArgs rce)
        {
            RightClickEventArgs = rce;
        }
    }
}
