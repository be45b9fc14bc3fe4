namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration denoting the relative position of a node to the target node in the TreeView
  /// </summary>
  internal enum TreeViewNodePositions
  {
    /// <summary>
    /// Denotes a position above a TreeView node
    /// </summary>
    AboveTarget,

    /// <summary>
    /// Denotes a position on a TreeView node
    /// </summary>
    OnTarget,

    /// <summary>
    /// Denotes a position below a TreeView node
    /// </summary>
    BelowTarget
  }
}
