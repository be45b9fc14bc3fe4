/*
 * Wraps a pointer point whose position is in root-visual coordinates, because GetCurrentPoint
 * transforms it from the root visual into the requested element.
 */
using System;
using System.Windows;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Input
{
  public class PointerEventArgs : EventArgs
  {
    private PointerPoint pointerPoint;

    internal PointerEventArgs(object originalSource, PointerPoint pointerPoint)
    {
      this.OriginalSource = originalSource;
      this.pointerPoint = pointerPoint;
    }

    public object OriginalSource { get; private set; }

    public bool Handled { get; set; }

    public VirtualKeyModifiers KeyModifiers { get; internal set; }

    /// <summary>
    /// Returns a new point that shares the stored device, id and properties, with the position
    /// mapped from the root visual of relativeTo into relativeTo. If relativeTo is null, or
    /// anything in the transform throws, the stored point itself is returned with its original
    /// position.
    /// </summary>
    public PointerPoint GetCurrentPoint(UIElement relativeTo)
    {
      if (relativeTo != null)
      {
        try
        {
          return new PointerPoint
          {
            PointerDevice = this.pointerPoint.PointerDevice,
            PointerId = this.pointerPoint.PointerId,
            Properties = this.pointerPoint.Properties,
            Position = ComponentArt.Win.DataVisualization.Utils.Visual.RootVisual(relativeTo).TransformToVisual(relativeTo).Transform(this.pointerPoint.Position)
          };
        }
        catch
        {
        }
      }

      return this.pointerPoint;
    }
  }
}
