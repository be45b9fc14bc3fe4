namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration denoting the method in which the TreeView node nodes are stored
  /// </summary>
  internal enum TreeViewNodeSourceTypes
  {
    /// <summary>
    /// TreeViewNodes are populated in XAML
    /// </summary>
    XAML,

    /// <summary>
    /// TreeViewNodes are populated through the TreeViewNode.Nodes collection in the object model
    /// </summary>
    API,

    /// <summary>
    /// TreeViewNodes are populated through databinding to an XML data item
    /// </summary>
    XmlBinding,

    /// <summary>
    /// TreeViewNodes are populated by invoking the LoadOnDemand mode on a TreeViewNode
    /// </summary>
    LoadOnDemand,

    /// <summary>
    /// TreeViewNodes are populated from a Web service over SOA UI Framework
    /// </summary>
    SOAUI
  }
}
