namespace ComponentArt.Silverlight.UI
{
  /// <summary>
  /// States of the drag preview (DragDropVisualControl). Dragging, DragStarted, Drop and
  /// CancelDrop are the template's CommonStates of the same names.
  /// </summary>
  public enum DragDropVisualStates
  {
    Dragging,
    DragStarted,
    Drop,
    CancelDrop,
    OutOfTarget
  }
}
