/*
 * Renders a composite pie or doughnut as one raster image by flattening the composite series tree
 * into simple series and letting each point's 3D doughnut builder paint its top and sides. Prepare
 * must run first: it collects the series and builds the sorted angle list shared by every point.
 * Drawing runs a far pass and a near pass, and the near bitmap is laid over the far one. The
 * result becomes the canvas background, and selection outlines are then added on that canvas.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class CompositePieDoughnutVisualBuilder : CompositeSeriesVisualBuilder
    {
        private Collection<double> angles = null;
        /// <summary>
        /// Kept between builds: it is created on the first build, and later builds only replace its
        /// background and children.
        /// </summary>
        private Canvas canvas = null;

        private Collection<Series> seriesList = new Collection<Series>();

        internal CompositePieDoughnutVisualBuilder(CompositeSeries series) : base(series) { }

        internal override void Prepare()
        {
            base.Prepare();
            seriesList.Clear();
            CollectSimpleSeries(series);
            CreateAngleList();
            if (canvas != null) canvas.Children.Clear();
        }

        /// <summary>
        /// Depth-first walk: composite nodes contribute only their leaves, in sub-series order.
        /// </summary>
        private void CollectSimpleSeries(SeriesBase s)
        {
            if (s is CompositeSeries) {
                CompositeSeries c = s as CompositeSeries;
                for (int index = 0; index < c.SubSeries.Count; index++)
                    CollectSimpleSeries(c.SubSeries[index]);
            }
            else
                seriesList.Add(s as Series);
        }

        private void CreateAngleList()
        {
            angles = new Collection<double>();

            // Angles from 0 to 360 are sampled evenly, with a count chosen from the radius (half
            // the smaller mapping side). Using count-1 makes the last sample exactly 360. Each end
            // angle is then inserted in order unless present, so samples 0, 90, 180, 270, 360 with
            // end angle 135 become 0, 90, 135, 180, 270, 360.
            double space = System.Math.Min(series.Mapping.Width, series.Mapping.Height) / 2.0;
            int numberOfPoints = Utils.NumberOfApproximationPoints(space, 360);
            double delta = 360.0 / (numberOfPoints-1);
            for (int i = 0; i < numberOfPoints; i++)
                angles.Add(i*delta);

            for (int seriesIndex = 0; seriesIndex < seriesList.Count; seriesIndex++)
            {
                Series series = seriesList[seriesIndex];
                for (int pointIndex = 0; pointIndex < series.DataPoints.Count; pointIndex++)
                {
                    series.DataPoints[pointIndex].PrepareForRendering();
                    double thisAngle1 = series.DataPoints[pointIndex].ActualAngle1;
                    for (int index = 0; index < angles.Count; index++)
                    {
                        if (thisAngle1 == angles[index]) break;
                        if (thisAngle1 < angles[index])
                        {
                            angles.Insert(index, thisAngle1);
                            break;
                        }
                    }
                }
            }
        }

        internal override ChartVisual BuildVisual()
        {
            Prepare();
            BitmapBuilder bmbTotal = RenderPart(true);
            BitmapBuilder bmbOneSideLean = RenderPart(false);
            bmbTotal.DrawRasterImage(bmbOneSideLean, 0, 0);
            // Later builds keep the same canvas object under Main and swap only its background
            // brush.
            if (canvas == null)
                canvas = bmbTotal.GetCanvas();
            else
                canvas.Background = bmbTotal.GetImageBrush();
            this.chartVisual["Main"] = canvas;

            BuildDataPointAnnotations(canvas);
            BuildSelectionIndicator(canvas);

            return this.chartVisual;
        }

        private int Nx { get { return (int)series.OwningChart.Coordinates.PieChartWidth; } }
        private int Ny { get { return (int)series.OwningChart.Coordinates.PieChartHeight; } }

        private BitmapBuilder RenderPart(bool farPart)
        {
            BitmapBuilder bmbTotal = new BitmapBuilder(Nx, Ny);
            BitmapBuilder bmbTemporary = new BitmapBuilder(Nx, Ny);
            BitmapBuilder bmbText = new BitmapBuilder(Nx, Ny);
            for (int seriesIndex = 0; seriesIndex < seriesList.Count; seriesIndex++)
            {
                if (seriesIndex > 0)
                {
                    bmbText.Clear();
                    bmbTemporary.Clear();
                }
                // The far pass walks the series forward and the near pass walks them backward, so
                // the series painted last differs between passes.
                int index = (farPart ? seriesIndex : seriesList.Count-seriesIndex-1);
                Series series = seriesList[index];
                DataPoint[] points = this.PointsOrder(series, farPart);
                for (int i = 0; i < points.Length; i++)
                {
                    DataPointDoughnut3DVisualBuilder builder = points[i].Builder as DataPointDoughnut3DVisualBuilder;
                    points[i].PrepareForRendering();

                    // Tops go into bmbText and sides into bmbTemporary. Tops are drawn over sides,
                    // and that pair over earlier series, so both scratch bitmaps are cleared
                    // before each series after the first.
                    builder.RenderTop(bmbText, farPart, angles);
                    builder.RenderSides(bmbTemporary, farPart);
                }
                bmbTemporary.DrawRasterImage(bmbText, 0, 0);
                bmbTotal.DrawRasterImage(bmbTemporary, 0, 0);
            }
            return bmbTotal;
        }

        /// <summary>
        /// Each slice gets a key: if its start and end cosines differ in sign, the key is 1 in the
        /// far pass and -1 in the near pass; otherwise it is the larger (far) or smaller (near) of
        /// its two sines. Negating and sorting returns slices by descending key, so a far 80°–100°
        /// slice (key 1) precedes a 30°–60° one (about 0.87). Array.Sort is unstable for equal
        /// keys.
        /// </summary>
        private DataPoint[] PointsOrder(Series series, bool farPart)
        {
            int n = series.DataPoints.Count;
            DataPoint[] newPoints = new DataPoint[n];
            double[] priority = new double[n];
            for (int index = 0; index < n; index++)
            {
                DataPoint point = series.DataPoints[index];

                double angle0 = (System.Math.PI / 180.0) * point.ActualAngle0;
                double angle1 = (System.Math.PI / 180.0) * point.ActualAngle1;
                double sin0 = System.Math.Sin(angle0);
                double sin1 = System.Math.Sin(angle1);
                double cos0 = System.Math.Cos(angle0);
                double cos1 = System.Math.Cos(angle1);
                double temp;
                if (System.Math.Sign(cos0) != System.Math.Sign(cos1))
                    temp = (farPart ? 1 : -1);
                else
                    temp = (farPart ? System.Math.Max(sin0, sin1) : System.Math.Min(sin0, sin1));

                newPoints[index] = point;
                priority[index] = -temp;
            }
            System.Array.Sort<double, DataPoint>(priority, newPoints, null);
            return newPoints;
        }

        private void BuildSelectionIndicator(Canvas canvas)
        {
            foreach (Series series in seriesList)
            {
                // Only series that mark points individually are updated. Selected points get a
                // dashed outline keyed by the point's ToString text, and unselected points have
                // that key removed.
                if (series.ActualSelectionVisualHint == SelectionVisualHint.Individual)
                {
                    foreach (DataPoint point in series.DataPoints)
                    {
                        if (point.Selected)
                        {
                            Shape shape = point.Builder.SelectedBoundaryShape();
                            this.chartVisual[point.ToString()] = shape;
                            canvas.Children.Add(shape);
                        }
                        else
                            this.chartVisual.Remove(point.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Asks each point of every series that shows annotations to build its own visual.
        /// </summary>
        private void BuildDataPointAnnotations(Canvas canvas)
        {
            double left = (double)canvas.GetValue(Canvas.LeftProperty);
            double top = (double)canvas.GetValue(Canvas.TopProperty);
            
            foreach (Series series in seriesList)
            {
                if (series.ShowPointAnnotations)
                {
                    foreach (DataPoint point in series.DataPoints)
                    {
                        point.BuildVisual();
                    }
                }
            }
        }
    }
}
