using System;
using System.Windows;

namespace ComponentArt.Silverlight.UI.Utils
{
  /// <summary>
  /// A wheel turn as MouseWheel reports it: Delta in notches (positive is up) and Position in
  /// root-visual coordinates.
  /// </summary>
  public class MouseWheelEventArgs : EventArgs
  {
    public MouseWheelEventArgs(double delta, Point position)
    {
      Delta = delta;
      Position = position;
    }

    public double Delta { get; private set; }
    public Point Position { get; private set; }
    public bool Handled { get; set; }
  }
}
