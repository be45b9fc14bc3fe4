/*
 * Event data pairing the menu item a command concerns with the action string for that command.
 */
using System;

namespace ComponentArt.Silverlight.UI.Navigation
{
    public class MenuCommandEventArgs : EventArgs
    {
        public MenuItem ItemSource;
        public string Action;

        public MenuCommandEventArgs(MenuItem mi, string act)
        {
            ItemSource = mi;
            Action = act;
        }
    }
}
