using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace ComponentArt.Silverlight.UI.Utils
{
  /// <summary>Hands over the element, the object that owns the handler method, and the method.</summary>
  public delegate void EventAttacher(object sender, DependencyObject target, MethodInfo method);

  /// <summary>
  /// Wires an event handler given in XAML by method name (an attached property such as
  /// DragDrop.DragStarted) to the method of that name in the code-behind of the element's page.
  /// </summary>
  public static class EventSupport
  {
    /// <summary>
    /// Once the element is loaded, walks from it up the visual tree (the logical parent where there
    /// is no visual one) to the first object whose type declares a method named handlerName with the
    /// given parameter types, and passes it to attach. Nothing is wired when no such method is found.
    /// </summary>
    public static void AttachEvent(DependencyObject obj, string handlerName, Type[] parameterTypes, EventAttacher attach)
    {
      var element = obj as FrameworkElement;
      if (element == null || string.IsNullOrEmpty(handlerName))
        return;

      RoutedEventHandler onLoaded = null;
      onLoaded = (sender, e) =>
      {
        element.Loaded -= onLoaded;
        DependencyObject current = element;
        while (current != null)
        {
          MethodInfo method = current.GetType().GetMethod(handlerName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameterTypes, null);
          if (method != null)
          {
            attach(element, current, method);
            return;
          }
          DependencyObject parent = VisualTreeHelper.GetParent(current);
          if (parent == null && current is FrameworkElement)
            parent = (current as FrameworkElement).Parent;
          current = parent;
        }
      };
      element.Loaded += onLoaded;
    }
  }
}
