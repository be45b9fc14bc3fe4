namespace ComponentArt.Silverlight.UI.Utils
{
  /// <summary>
  /// The Spinner's image; each member names its file, Assets/Spinner/&lt;member&gt;.png.
  /// </summary>
  public enum SpinnerGraphic
  {
    Normal,
    Large,
    ArrowheadMedium,
    ArrowheadLarge
  }
}
