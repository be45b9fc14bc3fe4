/*
 * Registers an attached Tag property owned by Tools that any DependencyObject can carry; SetTag
 * stores a value and GetTag reads it back.
 */
using System.Windows;

namespace ComponentArt.Silverlight.UI.Utils 
{
  public static partial class Tools
  {
    public static readonly DependencyProperty TagProperty = DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(Tools), null);

    public static void SetTag(DependencyObject obj, object value)
    {
      // Null clears the local value instead of storing null, so GetTag then falls back to the
      // registered default, which is null.
      if (null != value)
      {
        obj.SetValue(TagProperty, value);
      }
      else
      {
        obj.ClearValue(TagProperty);
      }
    }

    public static object GetTag(DependencyObject obj)
    {
      return obj.GetValue(TagProperty);
    }
  }
}
