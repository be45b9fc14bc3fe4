namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing the context menu type
  /// </summary>
  public enum ContextMenuTypeMode
  {
    /// <summary>
    /// Defines a default context menu type. A newly created context menu instance with this type has the
    /// ContextMenuItem.Width, ContextMenuItem.Tag property and children properties blank
    /// </summary>
    Simple,

    /// <summary>
    /// Defines a control specific context menu type. A newly created context menu instance with this type has the
    /// ContextMenu.Width and ContextMenuItem.Tag blank but the children properties are automatically popluated from
    /// the parent control properties such as Menu.Items, TabStrip.Tabs, NavigationToolBar.Items
    /// </summary>
    ControlSpecific,

    /// <summary>
    /// Defines a custom context menu type. A newly created context menu instance with this type has the
    /// all the properties including ContextMenu.Width, ContextMenuItem.Tag and children. This type is meant to be created
    /// indepndent of the parent navigation element like Menu or TabStrip or NavigationToolBar but this type can also be initialized
    /// using one of the helper methods provided in the Navigation contorls library
    /// </summary>
    Custom
  }
}
