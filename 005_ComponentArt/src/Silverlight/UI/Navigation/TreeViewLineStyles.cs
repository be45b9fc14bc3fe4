namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Enumeration representing available styles for TreeView tree lines.
  /// </summary>
  /// <remarks>
  /// 定义“TreeView的”树线可用的风格的枚举。
  /// </remarks>
  public enum TreeViewLineStyles
  {
    /// <summary> 
    /// TreeView will not draw tree lines.
    /// </summary>
    /// <remarks>
    /// TREEVIEW不会画树线。
    /// </remarks>
    None,

    /// <summary> 
    /// TreeView will draw plain solid lines.
    /// </summary>
    /// <remarks>
    /// TREEVIEW将绘制纯实心线。
    /// </remarks>
    Solid,

    /// <summary> 
    /// TreeView will draw dotted lines.
    /// </summary>
    /// <remarks>
    /// TREEVIEW会画虚线。
    /// </remarks>
    Dotted
  }
}
