// Part 005: the NavBar's event arguments, on the pattern of TreeViewNodeEventArgs.cs.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ComponentArt.SOA.UI;

namespace ComponentArt.Silverlight.UI.Navigation
{
  /// <summary>
  /// Base arguments for NavBar item events; Item is fixed at construction and read-only to
  /// handlers.
  /// </summary>
  public class NavBarItemEventArgs : EventArgs
  {
    public NavBarItem Item { get; private set; }

    public NavBarItemEventArgs(NavBarItem item)
    {
      Item = item;
    }
  }

  public class NavBarItemCancelEventArgs : NavBarItemEventArgs
  {
    /// <summary>
    /// Starts false and is the only member this type adds; handlers may set it.
    /// </summary>
    public bool Cancel { get; set; }

    public NavBarItemCancelEventArgs(NavBarItem item) : base(item)
    {
    }
  }

  /// <summary>
  /// Adds no members, so it differs from NavBarItemCancelEventArgs only in type, which lets
  /// handlers tell a load-on-demand event apart.
  /// </summary>
  public class NavBarItemCancelLoadOnDemandEventArgs : NavBarItemCancelEventArgs
  {
    public NavBarItemCancelLoadOnDemandEventArgs(NavBarItem item) : base(item)
    {
    }
  }

  public class NavBarItemMouseEventArgs : NavBarItemEventArgs
  {
    private MouseEventArgs _mouseArgs;

    public NavBarItemMouseEventArgs(NavBarItem item, MouseEventArgs e) : base(item)
    {
      _mouseArgs = e;
    }

    /// <summary>
    /// Forwards to the wrapped MouseEventArgs, so the position is that of the original mouse event
    /// in relativeTo's coordinates.
    /// </summary>
    public Point GetPosition(UIElement relativeTo)
    {
      return _mouseArgs.GetPosition(relativeTo);
    }
  }

  public class NavBarImageFailedEventArgs : NavBarItemEventArgs
  {
    public ExceptionRoutedEventArgs Args { get; private set; }
    public Image FailedImage { get; private set; }
    public string SourceUri { get; private set; }

    public NavBarImageFailedEventArgs(NavBarItem item, Image image, ExceptionRoutedEventArgs exceptionArgs) : base(item)
    {
      Args = exceptionArgs;
      FailedImage = image;
      // SourceUri stays empty when the image source is not a BitmapImage or has no UriSource,
      // because the resulting exception is caught and this default kept.
      var uri = "";
      try { uri = (FailedImage.Source as System.Windows.Media.Imaging.BitmapImage).UriSource.OriginalString;
      }catch(Exception) {}
      SourceUri = uri;
    }
  }

  public class NavBarSoaRequestCancelEventArgs : EventArgs
  {
    public bool Cancel;
    public SoaNavBarRequest Request;
    /// <summary>
    /// Plain public fields, unlike the item argument types, so handlers can change Cancel and
    /// IsBusyIndicatorVisible directly.
    /// </summary>
    public bool IsBusyIndicatorVisible;

    public NavBarSoaRequestCancelEventArgs(SoaNavBarRequest request)
    {
      Request = request;
    }
  }

  public class NavBarSoaResponseCancelEventArgs : EventArgs
  {
    public bool Cancel { get; set; }
    public SoaNavBarRequest Request;
    public SoaNavBarResponse Response;

    public NavBarSoaResponseCancelEventArgs(SoaNavBarRequest request, SoaNavBarResponse response)
    {
      Request = request;
      Response = response;
    }
  }

  public class NavBarSoaResponseEventArgs : EventArgs
  {
    public SoaNavBarRequest Request;
    public SoaNavBarResponse Response;
    public System.Collections.Generic.List<NavBarItem> AffectedItems { get; set; }

    public NavBarSoaResponseEventArgs(SoaNavBarRequest request, SoaNavBarResponse response)
    {
      Request = request;
      Response = response;
      // Starts as an empty list rather than null, so handlers can add to it or enumerate it right
      // away.
      AffectedItems = new System.Collections.Generic.List<NavBarItem>();
    }
  }

  public class NavBarSoaRequestFailedEventArgs : EventArgs
  {
    /// <summary>
    /// Both are set once in the constructor; Error holds the exception passed in with the request.
    /// </summary>
    public Exception Error { get; private set; }
    public SoaNavBarRequest Request { get; private set; }

    public NavBarSoaRequestFailedEventArgs(SoaNavBarRequest request, Exception error)
    {
      Request = request;
      Error = error;
    }
  }
}
