namespace ComponentArt.Silverlight.UI.Layout
{
  /// <summary>What makes the Splitter collapse its neighbour: nothing, or a click.</summary>
  public enum SplitterCollapseActivationMode
  {
    None,
    Click
  }
}
