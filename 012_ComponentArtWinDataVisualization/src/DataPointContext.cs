/*
 * Wraps one data point as a binding source for popup and annotation templates. It exposes the
 * point, its series and chart, and fresh brushes made from the chart's appearance colors. It also
 * provides series border settings and helpers that turn relative positions into device or
 * main-window coordinates.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting {
    public class DataPointContext {

        private DataPoint dpi;

        /// <summary>
        /// A null point throws, so every member can dereference the point; the field is assigned
        /// before the check, but the object is never returned.
        /// </summary>
        public DataPointContext(DataPoint dpi) {
            this.dpi = dpi;
            if (dpi == null) {
                throw new Exception("'DataPointContext' object created with null data point");
            }
        }

        public string ValueFormattingString {
            get { return dpi.ActualValueFormattingString; }
        }

        public DataPoint DataPoint {
            get { return dpi; }
        }

        public Series Series {
            get { return dpi.Series; }
        }

        public CompositeSeries RootSeries {
            get { return Chart.RootSeries; }
        }



        /* Setting automatic font colors */
        public Brush PopupValueBrush {
            // Each read builds a new brush from the current appearance color. When the chart or
            // its appearance is missing, a new default ChartAppearance supplies the color.
            get { return new SolidColorBrush((Color)Appearance.DataPointPopupValueColor); }
        }

        public Brush PopupIndexBrush {
            get { return new SolidColorBrush((Color)Appearance.DataPointPopupIndexColor); }
        }

        public Brush ValueBrush {
            get { return new SolidColorBrush((Color)Appearance.DataPointAnnotationValueColor); }
        }

        public Brush IndexBrush {
            get { return new SolidColorBrush((Color)Appearance.DataPointAnnotationIndexColor); }
        }

        public Brush Background {
            get { return new SolidColorBrush((Color)Appearance.DataPointAnnotationBackground); }
        }


        public ChartBase Chart {
            get { return Series.OwningChart; }
        }

        public object Tag {
            get { return DataPoint.Tag; }
            set { DataPoint.Tag = value; }
        }

        public Point Position(double relativeX, double relativeY) {
            // Relative Z is 0 for XY-category points and 1 for any other category.
            double relativeZ = DataPoint.ChartCategory == ChartCategory.XYChart ? 0.0 : 1.0;
            return DataPoint.Relative2Device(relativeX, relativeY, relativeZ);
        }

        public Point GlobalPosition(double relativeX, double relativeY) {
            Point pos = Position(relativeX, relativeY);
            // Maps the device point from the chart's CenterCanvas into
            // Application.Current.MainWindow coordinates.
            GeneralTransform gt = DataPoint.Chart.CenterCanvas.TransformToVisual(Application.Current.MainWindow);
            return gt.Transform(pos);
        }

        public Brush BorderStroke {
            get { return Series.ActualSeriesBorderBrush; }
        }

        public double StrokeThickness {
            get { return Series.ActualSeriesBorderThickness; }
        }

        public Thickness BorderThickness {
            // A uniform Thickness: a series border thickness of 2 gives 2 on all four sides.
            get { return new Thickness(StrokeThickness); }
        }


        private ChartAppearance Appearance {
            get { return (Chart != null && Chart.Appearance != null) ? Chart.Appearance : new ChartAppearance(); }
        }
    }
}
