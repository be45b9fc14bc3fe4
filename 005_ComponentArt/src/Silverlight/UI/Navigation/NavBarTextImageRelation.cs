namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing the icon to text relation for the NavigationBarItem
  /// </summary>
  public enum NavBarTextImageRelation
  {
    /// <summary>
    /// Defines to display icon to the left of the text for the NavigationBarItem
    /// </summary>
    ImageBeforeText,

    /// <summary>
    /// Defines to display icon and suppress the NavigationBarItem text
    /// </summary>
    ImageOnly,

    /// <summary>
    /// Defines to display icon above the text for the NavigationBarItem
    /// </summary>
    ImageAboveText,

    /// <summary>
    /// Defines to display text above the icon for the NavigationBarItem
    /// </summary>
    TextAboveImage,

    /// <summary>
    /// Defines to display text to the left of the icon for the NavigationBarItem
    /// </summary>
    TextBeforeImage,

    /// <summary>
    /// Defines to display text only for the NavigationBarItem and suppress any icon
    /// </summary>
    TextOnly
  }
}
