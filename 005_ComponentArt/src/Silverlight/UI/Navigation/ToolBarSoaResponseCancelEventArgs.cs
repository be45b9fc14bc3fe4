/*
 * Pairs an SoaToolBarGetItemsResponse with a settable Cancel flag; the constructor stores the
 * response and starts Cancel as false.
 */
using ComponentArt.SOA.UI;
using System;

namespace ComponentArt.Silverlight.UI.Navigation
{
    public class ToolBarSoaResponseCancelEventArgs : EventArgs
    {
        public SoaToolBarGetItemsResponse Response;
        public bool Cancel { get; set; }
        public ToolBarSoaResponseCancelEventArgs(SoaToolBarGetItemsResponse oResponse)
        {
            this.Response = oResponse;
            this.Cancel = false;
        }
    }
}
