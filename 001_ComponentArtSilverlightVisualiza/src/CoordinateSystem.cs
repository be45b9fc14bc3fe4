using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.Visualization.Charting
{
  [System.ComponentModel.TypeConverter(typeof(CoordinateGridLineDescriptorTypeConverter))]
  public class CoordinateGridLineDescriptor : Control, INamedObject
  {
    public CoordinateGridLineDescriptor()
    {
    }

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

  public class CustomDrawingCanvas : Canvas
  {
    CoordinateSystem coordinateSystem;

    internal CustomDrawingCanvas(CoordinateSystem coordinateSystem)
    {
      this.coordinateSystem = coordinateSystem;
    }
    /// <summary>
    /// For bar charts, returns the spanning rectangle of the current (centered) bar.
    /// </summary>
    /// <returns></returns>
    public Rect BarRect(DataPoint dataPoint)
    {
      DataPointBarVisualBuilder visualManager = dataPoint.Builder as DataPointBarVisualBuilder;
      if (visualManager == null)
        return Rect.Empty;

      return visualManager.DeviceRect();
    }

    /// <summary>
    /// Selecting the series' Y axis changes the shared coordinate system's state for later
    /// conversions. A null series skips the switch but still fails when reading series.Z0.
    /// </summary>
    public Point Data2Canvas(object xCoordinate, object yCoordinate, SeriesBase series)
    {
      if (series != null)
        coordinateSystem.UseYAxis(series.YAxis);

      return coordinateSystem.Data2Device(xCoordinate, yCoordinate, series.Z0);
    }

    public Point Data2Canvas(object xCoordinate, object yCoordinate)
    {
      return Data2Canvas(xCoordinate, yCoordinate, ReferentSeries as SeriesBase);
    }

    public Point Data2Logical(object xCoordinate, object yCoordinate, SeriesBase series)
    {
      if (series != null)
        coordinateSystem.UseYAxis(series.YAxis);

      return coordinateSystem.Data2Logical(xCoordinate, yCoordinate);
    }

    public Point Data2Logical(object xCoordinate, object yCoordinate)
    {
      return Data2Logical(xCoordinate, yCoordinate, ReferentSeries as SeriesBase);
    }

    public Point LogicalToCanvas(double xCoordinate, double yCoordinate)
    {
      return coordinateSystem.Logical2Device(xCoordinate, yCoordinate, ReferentSeries.Z0);
    }

    Series refSeries = null;

    /// <summary>
    /// Resolved once and cached, as the first leaf Series found depth-first from the root. It is
    /// not refreshed if the series tree later changes.
    /// </summary>
    Series ReferentSeries
    {
      get
      {
        if (refSeries == null)
          refSeries = GetFirstSeries(this.coordinateSystem.OwningChart.RootSeries);

        return refSeries;
      }
    }

    /// <summary>
    /// Only the first child of each composite is followed, so an empty first composite throws even
    /// if later siblings hold series.
    /// </summary>
    Series GetFirstSeries(SeriesBase seriesBase)
    {
      Series series = seriesBase as Series;
      if (series != null)
        return series;

      CompositeSeries compositeSeries = seriesBase as CompositeSeries;
      if (compositeSeries.SubSeries.Count > 0)
        return GetFirstSeries(compositeSeries.SubSeries[0]);

      throw new Exception("No series found in the chart");
    }
  }

}
