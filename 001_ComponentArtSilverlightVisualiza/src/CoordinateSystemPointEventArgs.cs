/*
 * Event data holding a point's x and y coordinates as plain objects, set by the constructor and
 * still writable afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ComponentArt.Silverlight.UI.Animations;
using ComponentArt.Silverlight.UI.Utils;
using System.Runtime.CompilerServices;
using System.Resources;

namespace ComponentArt.Silverlight.Visualization.Charting
{
  public class CoordinateSystemPointEventArgs : EventArgs
  {
    public CoordinateSystemPointEventArgs(object xCoordinate, object yCoordinate)
    {
      XCoordinate = xCoordinate;
      YCoordinate = yCoordinate;
    }

    /// <summary>
    /// Typed as object, so handlers must cast to whatever value type the raiser supplied.
    /// </summary>
    public object XCoordinate { get; set; }
    public object YCoordinate { get; set; }
  }
}
