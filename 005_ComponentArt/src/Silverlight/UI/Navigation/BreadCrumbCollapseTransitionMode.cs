namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing the transition animation type for the BreadCrumb collapse operation
  /// </summary>
  public enum BreadCrumbCollapseTransitionMode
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
