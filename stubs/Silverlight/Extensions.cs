// Stand-in for members that Silverlight's forms of WPF types have and WPF's lack, as C# 14
// extension members; not part of the product. Each does the work with WPF's own API.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls;

namespace System.Windows
{
  public static partial class SilverlightExtensions
  {
    extension(VisualTreeHelper)
    {
      /// <summary>
      /// Every element under a point given in the coordinates of the root of subtree, topmost
      /// first, each hit followed by its ancestors up to subtree; each element once.
      /// </summary>
      public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
      {
        var found = new List<UIElement>();
        if (subtree == null)
          return found;
        var root = subtree;
        for (var parent = VisualTreeHelper.GetParent(root) as UIElement; parent != null; parent = VisualTreeHelper.GetParent(parent) as UIElement)
          root = parent;
        var point = root == subtree ? intersectingPoint : root.TranslatePoint(intersectingPoint, subtree);

        VisualTreeHelper.HitTest(subtree, null, result =>
        {
          for (var element = result.VisualHit; element != null; element = VisualTreeHelper.GetParent(element))
          {
            var uiElement = element as UIElement;
            if (uiElement != null && !found.Contains(uiElement))
              found.Add(uiElement);
            if (element == subtree)
              break;
          }
          return HitTestResultBehavior.Continue;
        }, new PointHitTestParameters(point));
        return found;
      }
    }

    extension(XamlReader)
    {
      /// <summary>Silverlight's XamlReader.Load takes the XAML text itself.</summary>
      public static object Load(string xaml)
      {
        return XamlReader.Parse(xaml);
      }
    }

    extension(Dispatcher dispatcher)
    {
      /// <summary>Silverlight's BeginInvoke takes a parameterless delegate (and anonymous methods).</summary>
      public DispatcherOperation BeginInvoke(Action action)
      {
        return dispatcher.BeginInvoke((Delegate)action);
      }
    }

    extension(Key)
    {
      /// <summary>Silverlight has one key value per modifier; WPF's left-hand key stands for it.</summary>
      public static Key Shift { get { return Key.LeftShift; } }
      public static Key Ctrl { get { return Key.LeftCtrl; } }
      public static Key Alt { get { return Key.LeftAlt; } }
    }

    extension(Image image)
    {
      /// <summary>
      /// Silverlight's Image.ImageOpened event; add handlers with +=. The + operator does the
      /// adding, so the write-back that += ends with has nothing left to store.
      /// </summary>
      public ImageOpenedEvent ImageOpened
      {
        get { return new ImageOpenedEvent(image); }
        set { }
      }
    }
  }

  /// <summary>
  /// Raises a handler once the image's current source has been downloaded and decoded: at
  /// BitmapSource.DownloadCompleted while it downloads, else on the next dispatcher turn.
  /// </summary>
  public sealed class ImageOpenedEvent
  {
    readonly Image _image;

    internal ImageOpenedEvent(Image image)
    {
      _image = image;
    }

    public static ImageOpenedEvent operator +(ImageOpenedEvent imageOpened, EventHandler<RoutedEventArgs> handler)
    {
      var image = imageOpened._image;
      var bitmap = image.Source as BitmapSource;
      if (bitmap != null && bitmap.IsDownloading)
        bitmap.DownloadCompleted += (sender, e) => handler(image, new RoutedEventArgs());
      else if (image.Source != null)
        image.Dispatcher.BeginInvoke((Action)(() => handler(image, new RoutedEventArgs())));
      return imageOpened;
    }
  }
}
