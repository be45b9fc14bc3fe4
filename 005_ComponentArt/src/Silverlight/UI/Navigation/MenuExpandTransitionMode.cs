namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing the transition animation type for the Menu expand operation
  /// </summary>
  public enum MenuExpandTransitionMode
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
