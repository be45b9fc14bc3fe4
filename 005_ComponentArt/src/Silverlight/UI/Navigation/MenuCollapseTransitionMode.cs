namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing the transition animation type for the Menu collapse operation
  /// </summary>
  public enum MenuCollapseTransitionMode
  {
    /// <summary>
    /// Defines no transition animation
    /// </summary>
    None,

    /// <summary>
    /// Defines a fade transition animation
    /// </summary>
    Fade
  }
}
