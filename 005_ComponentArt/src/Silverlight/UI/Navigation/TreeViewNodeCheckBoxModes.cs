namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Defines the checkbox modes for TreeViewNodes.
  /// </summary>
  /// <remarks>
  /// 节点的复选框模式。
  /// </remarks>
  public enum TreeViewNodeCheckBoxModes
  {
    /// <summary> 
    /// Checkboxes are turned off.
    /// </summary>
    /// <remarks>
    /// 复选框被关闭
    /// </remarks>
    None,

    /// <summary> 
    /// Two state checkboxes are drawn.
    /// </summary>
    /// <remarks>
    /// 两个状态复选框的绘制。
    /// </remarks>
    TwoState,

    /// <summary> 
    /// System determined three state checkboxes are drawn.
    /// </summary>
    /// <remarks>
    /// 系统确定三个州的复选框被绘制。
    /// </remarks>
    AutoThreeState,

    /// <summary> 
    /// Allows the user to select using a three state checkbox.
    /// </summary>
    /// <remarks>
    /// 允许用户使用三种状态复选框进行选择。
    /// </remarks>
    UserSelectableThreeState
  }
}
