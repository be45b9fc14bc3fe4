/*
 * Event data for a legend item; the constructor copies the item's Data, so ItemContext keeps that
 * value even if Data later changes or LegendItem is reassigned.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Common
{
  public class LegendItemEventArgs : EventArgs
  {
    private object itemContext;

    public LegendItemEventArgs(LegendItem legendItem)
    {
      // A null item leaves ItemContext null.
      if (legendItem != null)
        this.itemContext = legendItem.Data;

      this.LegendItem = legendItem;
    }

    public LegendItem LegendItem { get; set; }

    public object ItemContext
    {
      get { return this.itemContext; }
    }
  }
}
