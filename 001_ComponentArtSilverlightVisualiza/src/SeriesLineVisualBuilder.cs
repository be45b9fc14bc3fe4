/*
 * Builds the line-series visual. CreateTargetLines prepares every data point, splits the points
 * into runs of consecutive non-missing points, turns each run into a linked line in target
 * coordinates and crops the lines to the series' X and Y target bounds. CreateDevicePolygons then
 * maps those lines to device points, and each one is drawn as a Polyline on a "Main" canvas sized
 * to the chart. In 2D, BuildShadow draws the same polylines in black on a "Shadow" canvas.
 * Data-point markers go on the main canvas last.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	internal class SeriesLineVisualBuilder : SeriesVisualBuilder
	{
		private SimpleLineCollection lines;
		private LineKind lineKind;
		private MultiPolygon polygons;
		private Canvas mainSeriesCanvas;
		private ChartVisual chartVisual;

		internal SeriesLineVisualBuilder(Series series)
			: base(series)
		{
		}

		#region Build visual

		/// <summary>
		/// The order matters: CreateDevicePolygons reads the lines field filled by
		/// CreateTargetLines, and BuildShadow reuses the polygons field.
		/// </summary>
		internal override ChartVisual BuildVisual()
		{
			chartVisual = new ChartVisual();
			lineKind = Series.ActualLineKind;

			// Data series (line/polygon) part of visual
			mainSeriesCanvas = new Canvas();
			mainSeriesCanvas.Width = this.Series.OwningChart.Coordinates.ChartWidth;
			mainSeriesCanvas.Height = this.Series.OwningChart.Coordinates.ChartHeight;
			chartVisual.Add("Main", mainSeriesCanvas);
			CreateTargetLines(lineKind);
			polygons = CreateDevicePolygons();
			if (polygons != null)
			{
				foreach (SinglePolygon pol in polygons)
				{
					BuildDevicePolygon(mainSeriesCanvas, pol, this.Series.SeriesBrush());
				}
			}

			// Shadow visual (2D only)
			BuildShadow();

			// DataPoints visuals
			BuildDataPointVisuals(mainSeriesCanvas);

			return chartVisual;
		}

		private void BuildDevicePolygon(Canvas canvas, SinglePolygon pol, Brush brush)
		{
			Polyline polygon = new Polyline();
			for (int i = 0; i < pol.Count; i++)
			{
				polygon.Points.Add(pol[i]);
			}
			polygon.Stroke = brush;
			// All series polylines and their shadow share this thickness.
			polygon.StrokeThickness = this.Thickness;
			canvas.Children.Add(polygon);
		}

		private void BuildShadow()
		{
			// The shadow is only built in 2D and only when device polygons exist.
			if (this.Series.OwningChart.Is3D || this.polygons == null)
			{
				return;
			}
			Canvas canvas = new Canvas();
			canvas.Width = this.Series.OwningChart.Coordinates.ChartWidth;
			canvas.Height = this.Series.OwningChart.Coordinates.ChartHeight;
			// Alpha 255 makes this opaque black.
			Brush brush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
			foreach (SinglePolygon pol in polygons)
			{
				BuildDevicePolygon(canvas, pol, brush);
			}
			chartVisual.Add("Shadow", canvas);
		}


		public double Thickness
		{
			get
			{
				if (this.Series.StrokeThicknessKnown)
				{
					return this.Series.StrokeThickness;
				}
				int count = this.Series.DataPoints.Count;
				// When no explicit thickness is set, denser series get thinner strokes: 10 points
				// give 5, 30 points give 2 and 60 points give 1.
				return (count >= 20) ? ((count >= 50) ? 1.0 : 2.0) : 5.0;
			}
		}

		internal void BuildDataPointVisuals(Canvas markerCanvas)
		{
			int n = this.Series.DataPoints.Count;
			for (int i = 0; i < n; i++)
			{
				DataPoint dataPoint = this.Series.DataPoints[i];
				// Points outside the X range get neither a visual nor a marker.
				if (!dataPoint.InXRange)
				{
					continue;
				}
				dataPoint.BuildVisual();
				Marker marker = dataPoint.MarkerVisual;
				if (marker != null&&dataPoint.ActualMarkerVisible)
				{
					marker.Stroke = dataPoint.ActualMarkerStroke;
					marker.StrokeThickness = dataPoint.ActualMarkerStrokeThickness;
					marker.Fill = dataPoint.ActualMarkerFill;
					markerCanvas.Children.Add(marker);
				}
			}
		}

		/// <summary>
		/// Unlike BuildDataPointVisuals, this checks marker visibility before calling BuildVisual,
		/// so hidden points are never built.
		/// </summary>
		internal void BuildMarkers(Canvas markerCanvas)
		{
			int n = this.Series.DataPoints.Count;
			if (n > 0)
			{
				for (int i = 0; i < n; i++)
				{
					DataPoint dataPoint = this.Series.DataPoints[i];
					if (dataPoint.InXRange&&dataPoint.ActualMarkerVisible)
					{
						dataPoint.BuildVisual();
						Marker marker = dataPoint.MarkerVisual;
						if (marker != null)
						{
							marker.Stroke = dataPoint.ActualMarkerStroke;
							marker.StrokeThickness = dataPoint.ActualMarkerStrokeThickness;
							marker.Fill = dataPoint.ActualMarkerFill;
							markerCanvas.Children.Add(marker);
						}
					}
				}
			}
		}
		#endregion

		#region My Data Series

		private void CreateTargetLines(LineKind lineKind)
		{
			lines = new SimpleLineCollection();

			int i = 0;

			DataPointCollection dataPoints =
				Series.DataPoints;

			for (int i2 = 0; i2 < dataPoints.Count; i2++)
			{
				// Each point is prepared before its State is read below.
				dataPoints[i2].PrepareForRendering();
			}

			// Example with states [ok, ok, missing, ok]: the run 0..1 becomes a line, index 2 is
			// skipped, and index 3 stands alone, so only its marker is forced visible.
			while (i < dataPoints.Count)
			{
				if (dataPoints[i].State != DataPointState.Missing)
				{
					int k = i + 1;
					while (k < dataPoints.Count)
					{
						if (dataPoints[k].State == DataPointState.Missing) break;
						k++;
					}
					k--;

					// A lone point cannot form a line, so its marker is forced visible instead.
					if (k > i)
						lines.Add(this.CreateLinkedLine(i, k, lineKind, false, dataPoints));
					else
						dataPoints[i].MarkerVisibilityEnforced = true;

					i = (k + 1);
				}
				else
					i++;
			}

			// The X cuts run first, then the Y cuts, each against the result of the one before.
			lines = lines.CropLineAtX(Series.ActualXTargetMinimum, false);
			lines = lines.CropLineAtX(Series.ActualXTargetMaximum, true);

			lines = lines.CropLineAtY(Series.ActualYTargetMinimum, false);
			lines = lines.CropLineAtY(Series.ActualYTargetMaximum, true);
		}

		/// <summary>
		/// The caller only passes i1 &gt; i0, so line is set on the first pass and is non-null
		/// before Smooth is applied.
		/// </summary>
		private SimpleLine CreateLinkedLine(int i0, int i1, LineKind lineKind, bool closed, DataPointCollection dataPoints)
		{
			SimpleLine line = null;

			for (int i = i0; i <= i1; i++)
			{
				DataPoint dataPoint = dataPoints[i];
				double y = Series.YAxis.Logical2Target(dataPoint.Y1Logical);

				if (lineKind != LineKind.Step)
				{
					// Non-step lines use the centre of the point's X span: X0 = 1 and X1 = 3 give
					// x = 2 before the axis mapping.
					double x = Series.XAxis.Logical2Target((dataPoint.X0Logical + dataPoint.X1Logical) / 2);
					if (line == null)
						line = new SimpleLine(x, y);
					else
						line.Append(x, y);
				}
				else
				{
					// A step line draws a flat segment from X0 to X1 at the point's Y. The next
					// point's first vertex then adds the vertical rise.
					double x = Series.XAxis.Logical2Target(dataPoint.X0Logical);
					if (line == null)
						line = new SimpleLine(x, y);
					else
						line.Append(x, y);

					x = Series.XAxis.Logical2Target(dataPoint.X1Logical);
					line.Append(x, y);
				}
			}
			if (lineKind == LineKind.Smooth)
				line = line.SmoothFunctionLine(closed);
			return line;
		}

		private MultiPolygon CreateDevicePolygons()
		{
			if (lines == null)
				return null;
			CoordinateSystem cs = Series.CoordinateSystem;

			// Every vertex is projected at the series' Z0 depth.
			double z = Series.Z0;
			MultiPolygon devicePolygons = new MultiPolygon();

			foreach (SimpleLine line1 in lines)
			{
				SinglePolygon dpolygon = new SinglePolygon();
				SimpleLine line2 = line1;
				// The loop follows next links until the list ends or comes back to its head, so a
				// closed line is walked only once.
				do
				{
					dpolygon.Add(cs.Target2Device(line2.x, line2.y, z));
					line2 = line2.next;
				} while (line2 != null && line2 != line1);
				devicePolygons.Add(dpolygon);
			}
			return devicePolygons;
		}
		#endregion
	}
}
