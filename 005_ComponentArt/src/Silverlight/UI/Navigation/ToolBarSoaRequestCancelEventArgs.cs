/*
 * Holds the SoaToolBarGetItemsRequest about to be handled, together with a Cancel flag that starts
 * false by field default.
 */
using ComponentArt.SOA.UI;
using System;

namespace ComponentArt.Silverlight.UI.Navigation
{
    public class ToolBarSoaRequestCancelEventArgs : EventArgs
    {
        public SoaToolBarGetItemsRequest Request;
        public bool Cancel;
        public ToolBarSoaRequestCancelEventArgs(SoaToolBarGetItemsRequest oRequest)
        {
            this.Request = oRequest;
        }
    }
}
