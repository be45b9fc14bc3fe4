/*
 * Builds the visuals for an area series. Data points are first turned into linked target-space
 * outlines, one per run of non-missing points, cropped to the target range. These outlines are
 * then projected to device polygons and drawn as fills, borders, clip geometry and a 3D side wall.
 * The fields carry state from one step of BuildVisual to the next, so the line kinds must be set
 * before the outlines, and the outlines before any projection. The canvas must exist before
 * anything draws into it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	internal class SeriesAreaVisualBuilder : SeriesVisualBuilder
	{
		SimpleLineCollection lines;
		LineKind topLineKind, lowerLineKind;
		Canvas mainSeriesCanvas;
		ChartVisual chartVisual;

		internal SeriesAreaVisualBuilder(Series series)
			: base(series)
		{
		}
		
		/// <summary>
		/// The order of the Add calls sets the stacking order on the main canvas: fills first, then
		/// the selection border, overlays, series borders and finally markers on top.
		/// </summary>
		internal override ChartVisual BuildVisual()
		{
			chartVisual = new ChartVisual();

			SetLineKind();
			CreateTargetLines();
			BuildWall();

			MultiPolygon multiPolygon = CreateDevicePolygons();
			mainSeriesCanvas = new Canvas();
			mainSeriesCanvas.Width = this.Series.OwningChart.Coordinates.ChartWidth;
			mainSeriesCanvas.Height = this.Series.OwningChart.Coordinates.ChartHeight;
			chartVisual.Add("Main", mainSeriesCanvas);

			if (multiPolygon != null)
				foreach (SinglePolygon sp in multiPolygon)
					RenderDevicePolygon(sp);
			
			BuildSelectionIndicator();
			BuildOverlays(mainSeriesCanvas);
			RenderBorders(multiPolygon, mainSeriesCanvas);
			BuildDataPointVisuals(mainSeriesCanvas);
			BuildShadow();
			return chartVisual;
		}

		/// <summary>
		/// BuildVisual runs for every point in the x range, even when its marker is hidden. Only
		/// visible, non-null markers are styled from the point's actual values and added.
		/// </summary>
		internal void BuildDataPointVisuals(Canvas markerCanvas)
		{
			DataPointCollection points = this.Series.DataPoints;
			int count = points.Count;
			for (int i = 0; i < count; i++)
			{
				DataPoint pnt = points[i];
				if (!pnt.InXRange)
					continue;
				pnt.BuildVisual();
				Marker m = pnt.MarkerVisual;
				if (m != null && pnt.ActualMarkerVisible)
				{
					m.Stroke = pnt.ActualMarkerStroke;
					m.StrokeThickness = pnt.ActualMarkerStrokeThickness;
					m.Fill = pnt.ActualMarkerFill;
					markerCanvas.Children.Add(m);
				}
			}
		}

		internal virtual void BuildSelectionIndicator()
		{
			if (this.Series.Selected && Series.ActualSelectionVisualHint == SelectionVisualHint.Border)
			{
				Shape s = this.SelectedBoundaryShape();
				if (s != null)
					mainSeriesCanvas.Children.Add(s);
			}
		}
		 
		void RenderDevicePolygon(SinglePolygon pol)
		{
			Polygon polygon = new Polygon();
			for (int i = 0; i < pol.Count; i++)
				polygon.Points.Add(pol[i]);
			polygon.Fill = this.Series.SeriesBrush();
			mainSeriesCanvas.Children.Add(polygon);
		}

		/// <summary>
		/// Each overlay is rendered at the mapping size, clipped to the area's own outline.
		/// Overlays that render nothing are skipped.
		/// </summary>
		internal void BuildOverlays(Canvas canvas)
		{
			OverlayCollection overlays = Series.GetAllOverlays();
			for (int i = 0; i < overlays.Count; i++)
			{
				Canvas cv = overlays[i].Render(this.Series.Mapping.Size, GetClipArea());
				if (cv != null)
					canvas.Children.Add(cv);
			}
		}

		internal void BuildMarkers(Canvas markerCanvas)
		{
			int count = this.Series.DataPoints.Count;
			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					DataPoint pnt = this.Series.DataPoints[i];
					if (pnt.InXRange && pnt.ActualMarkerVisible)
					{
						pnt.BuildVisual();
						Marker m = pnt.MarkerVisual;
						if (m != null)
						{
							m.Stroke = pnt.ActualMarkerStroke;
							m.StrokeThickness = pnt.ActualMarkerStrokeThickness;
							m.Fill = pnt.ActualMarkerFill;
							markerCanvas.Children.Add(m);
						}
					}
				}
			}
		}

		internal void BuildDataPointAnnotations()
		{
		}

		/// <summary>
		/// Only flat charts get a shadow: a chart-sized canvas filled with opaque black and clipped
		/// to the area outline, stored under the "Shadow" key.
		/// </summary>
		internal void BuildShadow()
		{
			if (this.Series.OwningChart.Is3D)
				return;
			Canvas shadow = new Canvas();
			shadow.Width = Series.OwningChart.Coordinates.ChartWidth;
			shadow.Height = Series.OwningChart.Coordinates.ChartHeight;
			Geometry g = GetClipArea();
			shadow.Clip = g;
			shadow.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
			chartVisual.Add("Shadow", shadow);
		}
		
		/// <summary>
		/// The polygons are rebuilt from the current lines on each call, so the geometry always
		/// matches the last CreateTargetLines run.
		/// </summary>
		internal Geometry GetClipArea()
		{
			MultiPolygon multipolygon = CreateDevicePolygons();
			return multipolygon.GetGeometry();
		}

		internal Shape GetBoundaryShape()
		{
			Path path = new Path();
			path.Data = GetClipArea();
			return path;
		}

		/// <summary>
		/// The outline is stroked in blue with a dash array of 4 on and 2 off, which are multiples
		/// of the stroke thickness.
		/// </summary>
		internal Shape SelectedBoundaryShape()
		{
			Shape s = this.GetBoundaryShape();
			if (s != null)
			{
				s.Stroke = new SolidColorBrush(Colors.Blue);
				DoubleCollection dash = new DoubleCollection();
				dash.Add(4);
				dash.Add(2);
				s.StrokeDashArray = dash;
			}
			else
				s = new Rectangle();
			return s;
		}

		internal Axis XAxis
		{
			get
			{
				return Series.XAxis;
			}
		}

		internal Axis YAxis
		{
			get
			{
				return Series.YAxis;
			}
		}

		internal virtual bool Is3D
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// A stacked series takes its lower edge's line kind from the series below it, so the two
		/// shapes meet along the same curve. An unstacked series uses its own kind for both edges.
		/// </summary>
		void SetLineKind()
		{
			this.topLineKind = Series.ActualLineKind;
			Series below = this.Series.StackedOn;
			if (below != null)
				this.lowerLineKind = below.ActualLineKind;
			else
				this.lowerLineKind = this.topLineKind;
		}

		/// <summary>
		/// Nothing is drawn when the brush is null or the thickness is zero. Each polygon is
		/// outlined on its own with no fill.
		/// </summary>
		void RenderBorders(MultiPolygon polygons, Canvas canvas)
		{
			Brush brush = Series.ActualSeriesBorderBrush;
			double thickness = Series.ActualSeriesBorderThickness;
			if (brush == null || thickness == 0)
				return; 
			foreach (SinglePolygon sp in polygons)
			{
				Polygon polygon = new Polygon();
				for (int i = 0; i < sp.Count; i++)
					polygon.Points.Add(sp[i]);
				polygon.Stroke = brush;
				polygon.StrokeThickness = thickness;
				canvas.Children.Add(polygon);
			}
		}

		/// <summary>
		/// Runs only when the builder allows a wall and the chart is 3D. Each outline segment is
		/// extruded from Z0 to Z1 into a quadrilateral drawn into one bitmap the size of the
		/// mapping, with its width and height truncated to int.
		/// </summary>
		void BuildWall()
		{
			if (!this.ToBuildWall())
				return;
			if (!this.Series.OwningChart.Is3D)
				return;
			Mapping m = Series.Mapping;
			CoordinateSystem coordinateSystem = Series.CoordinateSystem;
			double z0 = this.Series.Z0;
			double thickness = this.Series.Z1 - z0;
			Color color = Series.ActualColor;
			int width = (int)m.Width;
			int height = (int)m.Height;

			Canvas wallCanvas = new Canvas();
			wallCanvas.Width = width;
			wallCanvas.Height = height;

			BitmapBuilder bb = new BitmapBuilder(width, height);
			bb.InvertY = false;
			// The walk follows next from the seed until it returns to it, so it relies on each
			// outline being a closed ring. prevLine starts at the last node so that the first
			// segment sees its wrap-around predecessor.
			foreach(SimpleLine seed in lines)
			{
				SimpleLine prevLine = seed.LastPoint();
				SimpleLine line = seed;
				do
				{
					Point p1 = new Point(line.x, line.y);
					Point p2 = new Point(line.next.x, line.next.y);
					
					// At a smooth vertex the shared smoothed normal is used, so neighbouring quads
					// shade continuously; at a sharp vertex the segment's own flat normal is used.
					SizeF w1 = line.smooth ? prevLine.SmoothNormalToNextPoint() : line.NormalToSegment();
					SizeF w2 = line.next.smooth ?  line.SmoothNormalToNextPoint() : line.NormalToSegment();
					
					PointF d0 = coordinateSystem.Target2Device(p1.X, p1.Y, z0);
					PointF d1 = coordinateSystem.Target2Device(p1.X, p1.Y, z0 + thickness);
					PointF d2 = coordinateSystem.Target2Device(p2.X, p2.Y, z0 + thickness);
					PointF d3 = coordinateSystem.Target2Device(p2.X, p2.Y, z0);
					bb.DrawQuadrilateral(d1, d0, d3, d2, w1, w1, w2, w2, color);

					prevLine = line;
					line = line.next;
				}
				while (line != seed);
			}

			wallCanvas.Background = bb.GetImageBrush();
			this.chartVisual.Add("AreaWall", wallCanvas);
		}

		void CreateTargetLines()
		{
			Series series = this.Series;
			int count = series.DataPoints.Count;

			bool[] dataIndexes = new bool[count];
			DataDimension dim = this.XAxis.Dimension;
			double minV = dim.LogicalMin(this.XAxis.ActualMinValue);
			double maxV = dim.LogicalMax(this.XAxis.ActualMaxValue);
			// increased x-range for visible datapoints
			for (int i = 0; i < count; i++)
			{
				double ptX = dim.Logical(series.DataPoints[i].X);
				bool visible = minV <= ptX && ptX <= maxV;
				if (visible)
				{
					int i0 = Math.Max(0, i - 2), i1 = Math.Min(count - 1, i + 2);
					for(int j = i0; j <= i1; j++)
						dataIndexes[j] = true;
				}
			}
			DataPointCollection visDataPoints = new DataPointCollection ();
			for(int i = 0; i < count; i++)
				if(dataIndexes[i])
					visDataPoints.Add(series.DataPoints[i]);

			lines = new SimpleLineCollection();
			int index = 0;
			DataPointCollection dps = visDataPoints;

			for (int i = 0; i < dps.Count; i++)
				dps[i].PrepareForRendering();

			// Special care is taken for breaking this series into sections when there are missing DataPoints
			while (index < dps.Count)
			{
				if (dps[index].State != DataPointState.Missing)
				{
					int index1 = index + 1;
					for (; index1 < dps.Count; index1++)
						if (dps[index1].State == DataPointState.Missing)
							break;
					index1 = index1 - 1;
					if (index1 > index)
					{
						SimpleLine l1 = this.CreateLinkedLine(index, index1, true, this.topLineKind, false, visDataPoints);
						SimpleLine l0 = this.CreateLinkedLine(index, index1, false, this.lowerLineKind, false, visDataPoints);
						SimpleLineCollection linesToAdd;
						// If the upper bound already closes on itself, it is used alone; otherwise
						// the lower and upper bounds are joined into closed outlines.
						if (l1.IsClosed())
							linesToAdd = new SimpleLineCollection (l1);
						else
							linesToAdd = SimpleLineCollection.CreateFromLowerAndUpperBounds(l0, l1);
						for (int i = 0; i < linesToAdd.Count; i++)
							lines.Add(linesToAdd[i]);
					}
					else
						dps[index].MarkerVisibilityEnforced = true;
					index = index1 + 1;
				}
				else
					index = index + 1;
			}

			// Cropping against all four target limits in turn clips each outline to the plot
			// range.
			lines = lines.CropAreaAtX(Series.ActualXTargetMinimum, false);
			lines = lines.CropAreaAtX(Series.ActualXTargetMaximum, true);
			lines = lines.CropAreaAtY(Series.ActualYTargetMinimum, false);
			lines = lines.CropAreaAtY(Series.ActualYTargetMaximum, true);
		}

		/// <summary>
		/// Callers pass i1 greater than i0, so at least two points are read and line is never null
		/// by the time smoothing runs.
		/// </summary>
		SimpleLine CreateLinkedLine(int i0, int i1, bool useHighValue, LineKind lineKind, bool closed, DataPointCollection dataPoints)
		{
			SimpleLine line = null;
			double refV = YAxis.Logical2Target(YAxis.ActualReferenceValue);

			for (int i = i0; i <= i1; i++)
			{
				DataPoint dp = dataPoints[i];
				double valueY;
				if (useHighValue)
					valueY = dp.Y1Logical;
				else
					valueY = dp.Y0Logical;
				// A value equal to the reference value is nudged up by 0.1% of the logical y span.
				// For example, a span of 0 to 200 adds 0.2.
				bool refValue = (valueY == YAxis.ActualReferenceValue);
				if (refValue)
					valueY += 0.001 * Math.Abs (YAxis.LogicalMaxValue - YAxis.Dimension.LogicalMin(YAxis.ActualMinValue));
				valueY = YAxis.Logical2Target(valueY);

				// A non-step line puts one vertex at the middle of the point's x extent; for
				// example, X0 2 and X1 4 give x 3. A step line puts two vertices at the same
				// height, at x 2 and x 4, which forms a flat tread.
				if (lineKind != LineKind.Step)
				{
					double x = this.XAxis.Logical2Target((dp.X0Logical + dp.X1Logical) / 2);
					if (line == null)
						line = new SimpleLine(x, valueY);
					else
						line.Append(x, valueY);
				}
				else // LineKind.Step
				{
					double x = this.XAxis.Logical2Target(dp.X0Logical);
					if (line == null)
						line = new SimpleLine(x, valueY);
					else
						line.Append(x, valueY);
					x = x = this.XAxis.Logical2Target(dp.X1Logical);
					line.Append(x, valueY);
				}
			}
			if (lineKind == LineKind.Smooth)
				line = line.SmoothFunctionLine(closed);
			return line;
		}

		/// <summary>
		/// Projects the target lines onto the device to create polygons.
		/// </summary>
		/// <returns></returns>
		MultiPolygon CreateDevicePolygons()
		{
			// Returns null until CreateTargetLines has built the lines. Each vertex is projected
			// at depth Z0, and the walk stops on either a null next or a return to the start, so
			// both open and closed lines project.
			if (lines == null)
				return null;
			Mapping mapping = this.Series.Mapping;
			MultiPolygon multiPolygon = new MultiPolygon();
			CoordinateSystem coordinateSystem = this.Series.CoordinateSystem;

			foreach (SimpleLine slist in lines)
			{
				SinglePolygon devicePoints = new SinglePolygon();

				SimpleLine skPoint = slist;
				do
				{
					devicePoints.Add(coordinateSystem.Target2Device(skPoint.x, skPoint.y, this.Series.Z0));
					skPoint = skPoint.next;
				} while (skPoint != null && skPoint != slist);
				multiPolygon.Add(devicePoints);
			}

			return multiPolygon;
		}
		
		/// <summary>
		/// Hook consulted by BuildWall; the Area2D builder returns false here.
		/// </summary>
		internal virtual bool ToBuildWall()
		{
			return true;
		}

	}


}
