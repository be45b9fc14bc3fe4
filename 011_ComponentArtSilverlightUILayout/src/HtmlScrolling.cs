namespace ComponentArt.Silverlight.UI.Layout
{
  /// <summary>
  /// Scroll bars of the HtmlPanel's HTML content: as the content needs them, always, or never.
  /// </summary>
  public enum HtmlScrolling
  {
    Auto,
    Yes,
    No
  }
}
