/*
 * Converts data values to logical and canvas positions for custom drawing, all through one shared
 * ChartCoordinatesMapping. Before converting, the data methods point the mapping's YAxisMapping at
 * the given series, or at ReferentSeries when none is given. That assignment is not undone, so it
 * stays on the shared mapping after the call.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ComponentArt.Win.DataVisualization.Charting
{
  public class CustomDrawingCanvas : Canvas
  {
    ChartCoordinatesMapping coordinateSystem;
    CompositeSeries owningSeries;

    internal CustomDrawingCanvas(ChartCoordinatesMapping coordinateSystem, CompositeSeries owningSeries)
    {
      this.coordinateSystem = coordinateSystem;
      this.owningSeries = owningSeries;
    }
    /// <summary>
    /// For bar charts, returns the spanning rectangle of the current (centered) bar.
    /// </summary>
    /// <returns></returns>
    public Rect BarRect(DataPoint dataPoint)
    {
      // Only points built by a bar visual builder have a bar rectangle; any other builder gives
      // Rect.Empty.
      DataPointBarVisualBuilder visualManager = dataPoint.Builder as DataPointBarVisualBuilder;
      if (visualManager == null)
        return Rect.Empty;

      return visualManager.DeviceRect();
    }

    public Point Data2Canvas(object xCoordinate, object yCoordinate, SeriesBase series)
    {
      // The y axis is switched only for a non-null series; otherwise the mapping keeps the y axis
      // set by the previous call on this shared mapping.
      if (series != null)
        coordinateSystem.YAxisMapping = series.YAxisMapping;

      return coordinateSystem.Data2Device(xCoordinate, yCoordinate, series.Z0);
    }

    public Point Data2Canvas(object xCoordinate, object yCoordinate)
    {
      return Data2Canvas(xCoordinate, yCoordinate, ReferentSeries as SeriesBase);
    }

    public Point Data2Logical(object xCoordinate, object yCoordinate, SeriesBase series)
    {
      if (series != null)
        coordinateSystem.YAxisMapping = series.YAxisMapping;

      return coordinateSystem.Data2Logical(xCoordinate, yCoordinate);
    }

    public Point Data2Logical(object xCoordinate, object yCoordinate)
    {
      return Data2Logical(xCoordinate, yCoordinate, ReferentSeries as SeriesBase);
    }

    /// <summary>
    /// The input is already logical, so no y axis is switched; only the Z0 of ReferentSeries is
    /// passed on.
    /// </summary>
    public Point LogicalToCanvas(double xCoordinate, double yCoordinate)
    {
      return coordinateSystem.Logical2Device(xCoordinate, yCoordinate, ReferentSeries.Z0);
    }

    Series refSeries = null;

    /// <summary>
    /// The first leaf Series found depth-first from the series that holds this canvas; that
    /// series sets it again after each build, so it follows changes of the series tree.
    /// </summary>
    internal Series ReferentSeries
    {
      get
      {
        if (refSeries == null)
          refSeries = GetFirstSeries(this.owningSeries);

        return refSeries;
      }
      set
      {
        refSeries = value;
      }
    }

    /// <summary>
    /// At each composite level only the first sub-series is followed. A composite whose first child
    /// is an empty composite throws, even when later siblings hold series.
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
