/*
 * A legend entry control whose dependency properties hold a symbol color, a fill style, an
 * optional marker, a marker fill and the data it describes. Callers build its visuals on demand:
 * GetItemSymbolVisual returns a bordered swatch painted by the fill type with a centered copy of
 * the marker, and GetItemDescriptionVisual returns the description from a template, from Data
 * itself, or as text. The change callbacks only cast the sender and do nothing further, so setting
 * a property redraws nothing; visuals reflect the values at the time they are built. The Marker,
 * ItemSymbolColor and ItemMarkerFill setters pass the value to SetValueWithConversion along with a
 * target type.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
  public class LegendItem : Control
  {
    public LegendItem()
    {
    }

    /// <summary>
    /// The converter lets a marker be given as a string, for example in XAML, and turns it into a
    /// new Marker by name.
    /// </summary>
    [TypeConverter(typeof(LegendItemMarkerConverter))]
    public object Marker
    {
      // The getter casts to Marker, so the stored value must be a Marker or null.
      get { return (Marker)GetValue(LegendItem.MarkerProperty); }
      set { DependencyObjectExt.SetValueWithConversion(this, LegendItem.MarkerProperty, typeof(Marker), value); }
    }
    public static readonly DependencyProperty MarkerProperty =
        DependencyProperty.Register(
            "Marker",
            typeof(object),
            typeof(LegendItem),
            new PropertyMetadata(null, new PropertyChangedCallback(OnMarkerChanged)));
    private static void OnMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      LegendItem target = (LegendItem)o;
    }

    public object ItemSymbolColor
    {
      // The getter unboxes to Color, so the stored value must be a Color; the default is
      // Transparent.
      get { return (Color)GetValue(LegendItem.ItemSymbolColorProperty); }
      set { DependencyObjectExt.SetValueWithConversion(this, LegendItem.ItemSymbolColorProperty, typeof(Color), value);}
    }
    public static readonly DependencyProperty ItemSymbolColorProperty =
        DependencyProperty.Register(
            "ItemSymbolColor",
            typeof(Color),
            typeof(LegendItem),
            new PropertyMetadata(Colors.Transparent, new PropertyChangedCallback(OnItemSymbolColorChanged)));
    private static void OnItemSymbolColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      LegendItem target = (LegendItem)o;
    }

    /// <summary>
    /// With the default None, the switch in GetItemSymbolVisual sets no background, so only the
    /// border shows.
    /// </summary>
    public LegendItemFillType ItemSymbolFillType
    {
      get { return (LegendItemFillType)GetValue(LegendItem.ItemSymbolFillTypeProperty); }
      set { this.SetValue(LegendItem.ItemSymbolFillTypeProperty, value); }
    }
    public static readonly DependencyProperty ItemSymbolFillTypeProperty =
        DependencyProperty.Register(
            "ItemSymbolFillType",
            typeof(LegendItemFillType),
            typeof(LegendItem),
            new PropertyMetadata(LegendItemFillType.None, new PropertyChangedCallback(OnItemSymbolFillTypeChanged)));
    private static void OnItemSymbolFillTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      LegendItem target = (LegendItem)o;
    }

    /// <summary>
    /// The property is registered under the name "Data" but its field is ItemContextProperty.
    /// LegendItemEventArgs copies this value, and GetItemDescriptionVisual displays it.
    /// </summary>
    public object Data
    {
      get { return GetValue(LegendItem.ItemContextProperty); }
      set { SetValue(LegendItem.ItemContextProperty, value); }
    }
    public static readonly DependencyProperty ItemContextProperty =
        DependencyProperty.Register(
            "Data",
            typeof(object),
            typeof(LegendItem),
            new PropertyMetadata(null, new PropertyChangedCallback(OnDataChanged)));
    private static void OnDataChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      LegendItem target = (LegendItem)o;
    }

    /// <summary>
    /// ActualItemMarkerFill uses this value only when it was assigned locally on this item.
    /// </summary>
    public object ItemMarkerFill
    {
      get { return (Color)GetValue(LegendItem.ItemMarkerFillProperty); }
      set { DependencyObjectExt.SetValueWithConversion(this, LegendItem.ItemMarkerFillProperty, typeof(Color), value); }
    }
    public static readonly DependencyProperty ItemMarkerFillProperty =
        DependencyProperty.Register(
            "ItemMarkerFill",
            typeof(object),
            typeof(LegendItem),
            new PropertyMetadata(new Color(), new PropertyChangedCallback(OnItemMarkerColorChanged)));
    private static void OnItemMarkerColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      LegendItem target = (LegendItem)o;
    }

    /// <summary>
    /// A plain CLR property, not a dependency property, so it takes no part in binding or styling.
    /// </summary>
    public object InternalTag { get; set; }

    /// <summary>
    /// Builds a new Border on every call, so each result can go into a different parent.
    /// FullSemiTransparent replaces the passed border brush and thickness with a 2-pixel border in
    /// the symbol color.
    /// </summary>
    public FrameworkElement GetItemSymbolVisual(Size symbolSize, Size markerSize, Brush borderBrush,
      Thickness borderThickness, CornerRadius cornerRadius)
    {
      Border root = new Border()
      {
        BorderBrush = borderBrush,
        BorderThickness = borderThickness,
        CornerRadius = cornerRadius,
        Width = symbolSize.Width,
        Height = symbolSize.Height
      };

      // The Canvas lets the marker be positioned with Canvas.Top and Canvas.Left; it becomes the
      // Border's child even when there is no marker.
      Canvas canvas = new Canvas();

      switch (this.ItemSymbolFillType)
      {
        case LegendItemFillType.Full:
        case LegendItemFillType.Shape:
          root.Background = new SolidColorBrush((Color)this.ItemSymbolColor);
          break;

        // The background is the symbol color with its alpha shifted by -.3 through ColorShift, and
        // the border is drawn in the unshifted color.
        case LegendItemFillType.FullSemiTransparent:
          root.Background = new SolidColorBrush(ColorShift.ShiftAlpha((Color)this.ItemSymbolColor, -.3));
          root.BorderThickness = new Thickness(2);
          root.BorderBrush = new SolidColorBrush((Color)this.ItemSymbolColor);
          break;

        // Under a 90-degree gradient, the duplicated .5 offset makes a hard edge: the top half is
        // transparent and the bottom half has the symbol color.
        case LegendItemFillType.Half:
          {
            GradientStopCollection stops = new GradientStopCollection();
            stops.Add(new GradientStop() { Color = Colors.Transparent, Offset = 0 });
            stops.Add(new GradientStop() { Color = Colors.Transparent, Offset = .5 });
            stops.Add(new GradientStop() { Color = (Color)this.ItemSymbolColor, Offset = .5 });
            stops.Add(new GradientStop() { Color = (Color)this.ItemSymbolColor, Offset = 1 });
            LinearGradientBrush linearBrush = new LinearGradientBrush(stops, 90);
            root.Background = linearBrush;
          }
          break;

        // A centered horizontal band: with width .2 the colored stops sit at (1-.2)*.5 = .4 and
        // (1+.2)*.5 = .6, so 40% to 60% of the height is colored. The paired offsets give sharp
        // edges.
        case LegendItemFillType.CenterLine:
          {
            double width = .2;

            GradientStopCollection stops = new GradientStopCollection();
            stops.Add(new GradientStop() { Color = Colors.Transparent, Offset = 0 });
            stops.Add(new GradientStop() { Color = Colors.Transparent, Offset = (1 - width) * .5 });
            stops.Add(new GradientStop() { Color = (Color)this.ItemSymbolColor, Offset = (1 - width) * .5 });
            stops.Add(new GradientStop() { Color = (Color)this.ItemSymbolColor, Offset = (1 + width) * .5 });
            stops.Add(new GradientStop() { Color = Colors.Transparent, Offset = (1 + width) * .5 });
            stops.Add(new GradientStop() { Color = Colors.Transparent, Offset = 1 });

            LinearGradientBrush linearBrush = new LinearGradientBrush(stops, 90);
            root.Background = linearBrush;
          }
          break;
      }

      // The legend's own Marker is never placed in the tree. A new Marker copies its template,
      // fill, stroke and thickness, so every call gets its own element, because a WPF element can
      // have only one parent.
      if (this.Marker != null)
      {
        Marker legendMarker = this.Marker as Marker;
        Marker marker = new Marker { Template = legendMarker.Template, Fill = legendMarker.Fill, Stroke = legendMarker.Stroke, StrokeThickness = legendMarker.StrokeThickness };
        marker.Fill = this.ActualItemMarkerFill;
        marker.UseHotSpot = false;
        marker.Width = markerSize.Width;
        marker.Height = markerSize.Height;
        // Centers the marker inside the border. For example, with symbol 20x20, marker 8x8 and
        // border 1: top = (20-8)*.5 - 1 - 1 = 4 and left = 6 - 1 = 5.
        marker.SetValue(Canvas.TopProperty, (symbolSize.Height - markerSize.Height) * .5 - borderThickness.Top - 1);
        marker.SetValue(Canvas.LeftProperty, (symbolSize.Width - markerSize.Width) * .5 - borderThickness.Left);
        canvas.Children.Add(marker);
      }

      root.Child = canvas;

      return root;
    }

    /// <summary>
    /// Resolution order: a locally set ItemMarkerFill on the item wins, then a locally set Fill on
    /// the original Marker, and otherwise the symbol color. ReadLocalValue ignores defaults, styles
    /// and inherited values, so only explicit assignments count. It needs Marker to be non-null;
    /// its only caller reads it inside the Marker null check.
    /// </summary>
    private Brush ActualItemMarkerFill
    {
      get
      {
        if (this.ReadLocalValue(LegendItem.ItemMarkerFillProperty) != DependencyProperty.UnsetValue)
          return new SolidColorBrush((Color)this.ItemMarkerFill);

        DependencyProperty FillProperty = ComponentArt.Win.DataVisualization.Common.Marker.FillProperty;
        if (((Marker)this.Marker).ReadLocalValue(FillProperty) != DependencyProperty.UnsetValue)
          return (this.Marker as Marker).Fill;
        else
          return new SolidColorBrush((Color)this.ItemSymbolColor);
      }
    }

    /// <summary>
    /// Precedence: the template, then Data when it is already an element, then Data.ToString() in a
    /// padded TextBlock, and null when there is no Data. Template content gets Data as its
    /// DataContext so its bindings resolve against it. Returning Data itself hands out the same
    /// instance each time.
    /// </summary>
    internal FrameworkElement GetItemDescriptionVisual(DataTemplate dataTemplate)
    {
      if (dataTemplate != null)
      {
        FrameworkElement item = dataTemplate.LoadContent() as FrameworkElement;
        item.DataContext = this.Data;
        return item;
      }
      else if (this.Data is FrameworkElement)
        return this.Data as FrameworkElement;
      else if (this.Data != null)
        return new TextBlock() { Text = this.Data.ToString(), Padding = new Thickness(5, 1, 5, 1), VerticalAlignment = VerticalAlignment.Center };
      else
        return null;
    }
  }

    /// <summary>
    /// Observable, so bound consumers see items being added and removed.
    /// </summary>
    public class LegendItemCollection : System.Collections.ObjectModel.ObservableCollection<LegendItem>
    {
        public LegendItemCollection() { }
    }

}
