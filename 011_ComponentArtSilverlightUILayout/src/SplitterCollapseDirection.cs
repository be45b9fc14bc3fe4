namespace ComponentArt.Silverlight.UI.Layout
{
  /// <summary>
  /// The side the Splitter's neighbour collapses towards: Left and Right for a splitter between
  /// columns, Up and Down for one between rows.
  /// </summary>
  public enum SplitterCollapseDirection
  {
    Left,
    Right,
    Up,
    Down
  }
}
