using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace ComponentArt.Silverlight.UI
{
  /// <summary>
  /// Describes a drag-and-drop operation to its handlers; built by DragDrop.EventArgsFactory.
  /// </summary>
  public class DragEventArgs : EventArgs
  {
    public DragEventArgs(FrameworkElement source, FrameworkElement target, ReadOnlyCollection<object> items, Point startPosition, Point position, DragDrop dragControl)
    {
      Source = source;
      Target = target;
      Items = items;
      StartPosition = startPosition;
      Position = position;
      DragControl = dragControl;
    }

    /// <summary>The control in which the drag began.</summary>
    public FrameworkElement Source { get; private set; }
    /// <summary>The drop target these args were built for; null when there is none.</summary>
    public FrameworkElement Target { get; private set; }
    public ReadOnlyCollection<object> Items { get; private set; }
    public Point StartPosition { get; private set; }
    public Point Position { get; private set; }
    public DragDrop DragControl { get; private set; }

    public bool Handled { get; set; }
    public bool Cancel { get; set; }
  }
}
