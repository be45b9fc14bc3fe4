using System.ComponentModel;

namespace ComponentArt.Silverlight.UI.Layout
{
  /// <summary>Raised before the Splitter collapses or resizes; Cancel stops it.</summary>
  public class SplitterCancelEventArgs : CancelEventArgs
  {
  }
}
