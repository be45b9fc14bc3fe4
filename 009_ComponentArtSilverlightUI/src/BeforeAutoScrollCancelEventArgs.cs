using System.ComponentModel;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI
{
  /// <summary>
  /// Raised by DragDrop before each auto-scroll step of a ScrollViewer; Cancel skips the step.
  /// </summary>
  public class BeforeAutoScrollCancelEventArgs : CancelEventArgs
  {
    public BeforeAutoScrollCancelEventArgs(ScrollViewer scrollViewer, double horizontalScrollAmount, double verticalScrollAmount)
    {
      ScrollViewer = scrollViewer;
      HorizontalScrollAmount = horizontalScrollAmount;
      VerticalScrollAmount = verticalScrollAmount;
    }

    public ScrollViewer ScrollViewer { get; private set; }
    /// <summary>Pixels the step scrolls by; negative is leftward.</summary>
    public double HorizontalScrollAmount { get; private set; }
    /// <summary>Pixels the step scrolls by; negative is upward.</summary>
    public double VerticalScrollAmount { get; private set; }
  }
}
