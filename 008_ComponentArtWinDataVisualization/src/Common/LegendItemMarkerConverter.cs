/*
 * Turns a marker name string into a new Marker tagged "Created from name". Any exception from the
 * Marker constructor becomes an ArgumentException that names the marker. Every other source type
 * is passed to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace ComponentArt.Win.DataVisualization.Common
{
  public class LegendItemMarkerConverter : TypeConverter
  {
    public LegendItemMarkerConverter() { }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value.GetType() == typeof(string))
      {
        try
        {
          return new Marker((string)value) { Tag = "Created from name" };
        }
        catch
        {
          throw new ArgumentException("Cannot create legend item: marker '" + (string)value + "' doesn't exist.");
        }
      }
      else
        return base.ConvertFrom(context, culture, value);
    }
  }
}
