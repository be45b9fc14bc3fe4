/*
 * Wraps a list of ToolBarItem objects for an SOA response event; the constructor keeps the given
 * list reference, not a copy.
 */
using ComponentArt.SOA.UI;
using System;
using System.Collections.Generic;

namespace ComponentArt.Silverlight.UI.Navigation
{
    public class ToolBarSoaResponseEventArgs : EventArgs
    {
        public List<ToolBarItem> Items { get; set; }
        public ToolBarSoaResponseEventArgs(List<ToolBarItem> items)
        {
            this.Items = items;
        }
    }
}
