namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing the TabStrip alignment mode
  /// </summary>
  public enum TabStripAlignment
  {
    /// <summary>
    /// Set alignment mode to be top
    /// </summary>
    Top,

    /// <summary>
    /// Set alignment mode to be left
    /// </summary>
    Left,

    /// <summary>
    /// Set alignment mode to be bottom
    /// </summary>
    Bottom,

    /// <summary>
    /// Set alignment mode to be right
    /// </summary>
    Right
  }
}
