namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration denoting the method in which the NavigationBar items are stored
  /// </summary>
  internal enum NavBarItemSourceTypes
  {
    /// <summary>
    /// Items are populated in XAML
    /// </summary>
    XAML,

    /// <summary>
    /// Items are populated through the NavigationBar items collection in the object model
    /// </summary>
    API,

    /// <summary>
    /// Items are populated through databinding to an XML data item
    /// </summary>
    XmlBinding,

    /// <summary>
    /// Items are populated by invoking the LoadOnDemand mode on a NavigationBarItem
    /// </summary>
    LoadOnDemand,

    /// <summary>
    /// Items are populated from a Web service over SOA UI Framework
    /// </summary>
    SOAUI
  }
}
