namespace ComponentArt.Silverlight.UI
{
  /// <summary>
  /// A control that Utils.MouseWheel scrolls itself when the wheel turns over it; it sets Handled
  /// when it scrolled.
  /// </summary>
  public interface IScrollable
  {
    void Scroll(Utils.MouseWheelEventArgs e);
  }
}
