/*
 * Data for a press-and-hold gesture together with its HoldingState. As with tap data, the position
 * is stored in root-visual coordinates and converted only on request.
 */
using System;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows;



namespace ComponentArt.Win.DataVisualization.Input
{
  public sealed class HoldingEventArgs : EventArgs
  {
    private Point position;

    internal HoldingEventArgs(object originalSource, Point position,  PointerDeviceType pointerDeviceType, HoldingState holdingState)
    {
      this.OriginalSource = originalSource;
      this.PointerDeviceType = pointerDeviceType;
      this.HoldingState = holdingState;
      this.position= position;
    }

    public object OriginalSource { get; private set; }

    public bool Handled { get; set; }

    public HoldingState HoldingState { get; private set; }

    public PointerDeviceType PointerDeviceType { get; private set; }

    /// <summary>
    /// A null relativeTo returns the stored position. Otherwise the position is transformed from
    /// the root visual of relativeTo into relativeTo, and any exception from the transform reaches
    /// the caller.
    /// </summary>
    public Point GetPosition(UIElement relativeTo)
    {
      if (relativeTo == null)
      {
        return this.position;
      }

      return ComponentArt.Win.DataVisualization.Utils.Visual.RootVisual(relativeTo).TransformToVisual(relativeTo).Transform(this.position);
    }
  }
}
