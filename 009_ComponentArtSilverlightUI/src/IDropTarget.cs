namespace ComponentArt.Silverlight.UI
{
  /// <summary>
  /// An element that DragDrop offers the drag to while it is under the mouse. Setting Handled in
  /// OnDragEnter makes it the target; Cancel refuses the drop; Handled without Cancel in OnDrop
  /// accepts it.
  /// </summary>
  public interface IDropTarget
  {
    void OnDragEnter(object sender, DragEventArgs e);
    void OnDragHover(object sender, DragEventArgs e);
    void OnDragLeave(object sender, DragEventArgs e);
    void OnDragOver(object sender, DragEventArgs e);
    void OnDrop(object sender, DragEventArgs e);
  }
}
