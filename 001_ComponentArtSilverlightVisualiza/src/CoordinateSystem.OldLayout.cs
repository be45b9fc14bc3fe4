/*
 * Describes a coordinate grid line style as a named control with stroke settings and inside and
 * outside lengths, and keeps such styles in a named list. The type converter lets a plain string
 * stand for a style by fetching the descriptor with that Id from the chart-wide style list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.Visualization.Charting
{
  /// <summary>
  /// The converter is attached to the type itself, so a string can be given wherever a value of
  /// this type is expected.
  /// </summary>
  [System.ComponentModel.TypeConverter(typeof(CoordinateGridLineDescriptorTypeConverter))]
  public class CoordinateGridLineDescriptor : Control, INamedObject
  {
    public CoordinateGridLineDescriptor()
    {
    }

    /// <summary>
    /// The converter matches a string against this Id.
    /// </summary>
    public string Id { get; set; }

    public GridLineKind GridLineKind { get; set; }

    public double InsideLength { get; set; }

    public double OutsideLength { get; set; }

    public Brush Stroke { get; set; }

    public DoubleCollection StrokeDashArray { get; set; }

    public double StrokeThickness { get; set; }
  }

  public class CoordinateGridLineDescriptorCollection : NamedObjectList<CoordinateGridLineDescriptor>
  {
    public CoordinateGridLineDescriptorCollection() { }

  }

  public class CoordinateGridLineDescriptorTypeConverter :  System.ComponentModel.TypeConverter
  {
    public CoordinateGridLineDescriptorTypeConverter()
      :base()
    { }

    /// <summary>
    /// Strings are accepted as a source; other source types get the base class's answer.
    /// </summary>
    public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
    {
      if (sourceType == typeof(string))
        return true;

      return base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
      if (value.GetType() == typeof(string))
      {
        // String values are resolved by Id against the chart-wide grid style list. An unknown name
        // throws instead of returning null.
        CoordinateGridLineDescriptorCollection gridLines = Chart.GetCoordinateGridStyles();
        CoordinateGridLineDescriptor gridLine = gridLines[(string)value];
        if (gridLine == null)
          throw new ArgumentException("CoordinateGridLineStyle '" + (string)value + "' doesn't exist.");

        return gridLine;
      }

      // Any non-string value throws here. A null value throws NullReferenceException earlier, at
      // GetType.
      throw new ArgumentException("Cannot convert to type 'CoordinateGridLineStyle' from type '" + value.GetType().Name + "'.");
    }
  }

}
