namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing the previous context menu instance(if any) hide operation type
  /// </summary>
  public enum ContextMenuShowTypeMode
  {
    /// <summary>
    /// Defines no animation triggers when attempting to hide the opened context menu instance(if any) in preparation for a 
    /// subsequent show context menu operation
    /// </summary>
    None,

    /// <summary>
    /// Defines a sliding animation as the transition when hiding the opened context menu instance(if any) in preparation for a subsequent show 
    /// context menu operation
    /// </summary>
    Slide,

    /// <summary>
    /// Defines a fade animation as the transition when hiding the opened context menu instance(if any) in preparation for a subsequent show 
    /// context menu operation
    /// </summary>
    Fade,

    /// <summary>
    /// Defines a fill line(bar) sliding animation as the transition when hiding the opened context menu instance(if any) in preparation for a subsequent show 
    /// context menu operation
    /// </summary>
    FlyLine
  }
}
