namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing the sliding transition animation type for the BreadCrumb collapse operation
  /// </summary>
  public enum BreadCrumbCollapseSlideMode
  {
    /// <summary>
    /// Defines no sliding transition
    /// </summary>
    None,

    /// <summary>
    /// Defines a linear sliding animation with constant speed
    /// </summary>
    Linear,

    /// <summary>
    /// Defines a sliding animation with increasing speed
    /// </summary>
    Accelerate,

    /// <summary>
    /// Defines a sliding animation with decreasing speed
    /// </summary>
    Decelerate
  }
}
