namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Defines the multi select modes for a TreeView node.
  /// </summary>
  public enum TreeViewMultiSelectModes
  {
    /// <summary> 
    /// Multi node selection is turned off.
    /// </summary>
    /// <remarks>
    /// 多结点选择被关闭。
    /// </remarks>
    None,

    /// <summary> 
    /// Settings use the CTRL (Windows) or Command (Mac) key to multi-select. Nodes are added to the multi-selection 
    /// list when SelectNode() is invoked.
    /// </summary>
    /// <remarks>
    /// 使用CTRL（窗口）或命令（Mac）进行多选键设置。结点SelectNode（）时添加到多选列表中调用。
    /// </remarks>
    ControlClick,

    /// <summary> 
    /// Setting makes every click select additional nodes. Control-click deselects nodes from the already 
    /// selected list of nodes.
    /// </summary>
    /// <remarks>
    /// 设置使每单击选择附加结点。 Ctrl +单击取消选中结点已被选择结点列表。
    /// </remarks>
    Click
  }
}
