namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing the overflow mode
  /// </summary>
  public enum TabStripOverflow
  {
    /// <summary>
    /// Set overflow behavior using scroll mode
    /// </summary>
    Scroll,

    /// <summary>
    /// Set overflow behavior using wrap mode
    /// </summary>
    Wrap
  }
}
