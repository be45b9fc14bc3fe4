using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ComponentArt.Silverlight.UI.Utils
{
  public static partial class Clip
  {
    /// <summary>
    /// The outline of a mask element in its own coordinates: a Border's rounded box, otherwise its
    /// laid-out rectangle. Null before layout gives it a size.
    /// </summary>
    private static Geometry getElementGeometry(FrameworkElement element)
    {
      if (element == null || element.ActualWidth <= 0 || element.ActualHeight <= 0)
        return null;
      if (element is Border)
        return Visual.GetGeometry(element as Border);
      return new RectangleGeometry(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
    }
  }
}
