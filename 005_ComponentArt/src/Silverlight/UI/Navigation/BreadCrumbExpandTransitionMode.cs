namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing the transition animation type for the BreadCrumb expand operation
  /// </summary>
  public enum BreadCrumbExpandTransitionMode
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
