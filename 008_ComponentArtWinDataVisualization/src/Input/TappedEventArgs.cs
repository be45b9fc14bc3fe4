/*
 * Data for a tap. The position is stored in root-visual coordinates, and GetPosition maps it into
 * a given element, or returns it unchanged when relativeTo is null.
 */
using System;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows;



namespace ComponentArt.Win.DataVisualization.Input
{
  public sealed class TappedEventArgs : EventArgs
  {
    private Point position;

    internal TappedEventArgs(object originalSource, Point position, PointerDeviceType pointerDeviceType)
    {
      this.OriginalSource = originalSource;
      this.PointerDeviceType = pointerDeviceType;
      this.position = position;
    }

    public object OriginalSource { get; private set; }

    public bool Handled { get; set; }

    public PointerDeviceType PointerDeviceType { get; private set; }

    public Point GetPosition(UIElement relativeTo)
    {
      if (relativeTo == null)
      {
        return this.position;
      }

      // No exception is caught here, unlike PointerEventArgs, so a failing transform reaches the
      // caller.
      return ComponentArt.Win.DataVisualization.Utils.Visual.RootVisual(relativeTo).TransformToVisual(relativeTo).Transform(this.position);
    }
  }
}
