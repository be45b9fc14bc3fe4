// Stand-in for Silverlight types that WPF lacks or has in another form (PlaneProjection,
// Silverlight's OpenFileDialog and WriteableBitmap), not part of the product; each does its work
// with WPF's own API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Media
{
  /// <summary>
  /// Silverlight's 3-D turn of an element. WPF has no projections: the values are held and
  /// animatable, but nothing is drawn turned.
  /// </summary>
  public class PlaneProjection : DependencyObject
  {
    public static readonly DependencyProperty CenterOfRotationXProperty =
      DependencyProperty.Register("CenterOfRotationX", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.5));
    public static readonly DependencyProperty RotationYProperty =
      DependencyProperty.Register("RotationY", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));

    public double CenterOfRotationX
    {
      get { return (double)GetValue(CenterOfRotationXProperty); }
      set { SetValue(CenterOfRotationXProperty, value); }
    }

    public double RotationY
    {
      get { return (double)GetValue(RotationYProperty); }
      set { SetValue(RotationYProperty, value); }
    }
  }
}

namespace System.Windows.Controls
{
  /// <summary>Silverlight's file picker, shown through WPF's (Microsoft.Win32) dialog.</summary>
  public sealed class OpenFileDialog
  {
    readonly Microsoft.Win32.OpenFileDialog _dialog = new Microsoft.Win32.OpenFileDialog();

    public bool Multiselect
    {
      get { return _dialog.Multiselect; }
      set { _dialog.Multiselect = value; }
    }

    public string Filter
    {
      get { return _dialog.Filter; }
      set { _dialog.Filter = value; }
    }

    public bool? ShowDialog()
    {
      return _dialog.ShowDialog();
    }

    public IEnumerable<FileInfo> Files
    {
      get { return _dialog.FileNames.Select(name => new FileInfo(name)); }
    }
  }
}

namespace Silverlight
{
  /// <summary>
  /// Silverlight's WriteableBitmap: Pixels holds premultiplied ARGB, one int per pixel, row by row;
  /// Render draws an element into them and Invalidate publishes them. WPF has its own sealed class
  /// of this name, so callers name this one through a using alias; it converts to a BitmapSource.
  /// </summary>
  public class WriteableBitmap
  {
    System.Windows.Media.Imaging.WriteableBitmap _bitmap;

    public WriteableBitmap(int pixelWidth, int pixelHeight)
    {
      PixelWidth = pixelWidth;
      PixelHeight = pixelHeight;
      Pixels = new int[pixelWidth * pixelHeight];
    }

    /// <summary>A bitmap the size of the element, with the element rendered into it.</summary>
    public WriteableBitmap(UIElement element, Transform transform)
      : this((int)Math.Ceiling(element.RenderSize.Width), (int)Math.Ceiling(element.RenderSize.Height))
    {
      Render(element, transform);
      Invalidate();
    }

    public int PixelWidth { get; private set; }
    public int PixelHeight { get; private set; }
    public int[] Pixels { get; private set; }

    /// <summary>Draws the element, through the transform if one is given, over the pixels.</summary>
    public void Render(UIElement element, Transform transform)
    {
      if (PixelWidth == 0 || PixelHeight == 0)
        return;
      var visual = new DrawingVisual();
      using (DrawingContext context = visual.RenderOpen())
      {
        context.DrawImage(ToBitmapSource(), new Rect(0, 0, PixelWidth, PixelHeight));
        if (transform != null)
          context.PushTransform(transform);
        context.DrawRectangle(new VisualBrush(element) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top },
          null, new Rect(element.RenderSize));
      }
      var target = new RenderTargetBitmap(PixelWidth, PixelHeight, 96, 96, PixelFormats.Pbgra32);
      target.Render(visual);
      target.CopyPixels(Pixels, PixelWidth * 4, 0);
    }

    /// <summary>Copies the pixels into the bitmap that this one converts to.</summary>
    public void Invalidate()
    {
      if (_bitmap == null)
        _bitmap = new System.Windows.Media.Imaging.WriteableBitmap(Math.Max(PixelWidth, 1), Math.Max(PixelHeight, 1), 96, 96, PixelFormats.Pbgra32, null);
      if (PixelWidth > 0 && PixelHeight > 0)
        _bitmap.WritePixels(new Int32Rect(0, 0, PixelWidth, PixelHeight), Pixels, PixelWidth * 4, 0);
    }

    BitmapSource ToBitmapSource()
    {
      Invalidate();
      return _bitmap;
    }

    public static implicit operator BitmapSource(WriteableBitmap bitmap)
    {
      return bitmap == null ? null : bitmap.ToBitmapSource();
    }
  }
}
