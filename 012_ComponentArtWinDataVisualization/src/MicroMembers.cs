/*
 * Holds the data point model and the bar, data-row and group series built on it. A MicroDataPoint
 * maps its logical X0/X1 and Y0/Y1 through its series' axis mappings into pixel ranges.
 * MicroBarDataPoint then pads that range and either draws a reused Rectangle on the series'
 * TargetCanvas or appends the bar's geometry to the series' MetaData. MicroBarSeries creates these
 * points and supplies their padding and brush. MicroGroupSeries turns each numeric column of a
 * bound collection into a child series built from a XAML template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Points know their x0,x1 range and y0,y1 range (or 0 value, y1, y depending on series type)
    /// </summary>
    class MicroDataPoint
    {
        private MicroSeries series;

        /// <summary>
        /// Returns a MicroBarDataPoint for a MicroBarSeries and null for any other series.
        /// </summary>
        public static MicroDataPoint CreatePoint(MicroSeries series)
        {
            if (series is MicroBarSeries)
            {
                return new MicroBarDataPoint(series);
            }
            return null;
        }
        internal MicroSeries Series
        {
            get
            {
                return series;
            }
            set
            {
                series = value;
            }
        }

        public MicroDataPoint(MicroSeries series)
        {
            this.series = series;
        }

        /// <summary>
        /// Left side of the data point corresponding to the start date, as seen in the model.
        /// </summary>
        public double X0 { get; set; }
        /// <summary>
        /// Bottom side of the datapoint, as seen in the model.
        /// </summary>
        public double Y0 { set; get; }
        /// <summary>
        /// Right side of the datapoint corresponding to the end date, as seen in the model.
        /// </summary>
        public double X1 { set; get; }
        /// <summary>
        /// Top side of the datapoint, as seen in the model.
        /// </summary>
        public double Y1 { set; get; }
        /// <summary>
        /// Raw value of the X-Axis data as bound to this series.
        /// </summary>
        public object X { set; get; }
        /// <summary>
        /// Raw value of the Y-Axis data as bound to this series.
        /// </summary>    
        public double Y { set; get; }

        /// <summary>
        /// Recomputes the pixel ranges first, so the result always reflects the current X value and
        /// axis mapping.
        /// </summary>
        internal double[] GetXPixelRange()
        {
            GetPixelRanges();
            return new double[]{x0Pxl, x1Pxl};
        }

        /// <summary>
        /// When set, Background uses a brush built from this color instead of the series brush.
        /// </summary>
        public Color? OwnColor { get; set; }

        /// <summary>
        /// Converts X0, X1, Y0, Y1 into their target pixel ranges, and puts them into
        /// x0Pxl, x1Pxl, y0Pxl, y1Pxl, taking bar width into account.
        /// </summary>
        public void GetPixelRanges()
        {
            // A DateTime X is widened to the date range the series assigns to it, and a TimeRange
            // uses its own Start and End. For any other X, the X0 and X1 already stored on the
            // point are used unchanged.
            if (X is DateTime)
            {
                DateTime[] range = series.DateLevelRange((DateTime)X);
                X0 = series.XAxisMapping.Logical(range[0]);
                X1 = series.XAxisMapping.Logical(range[1]);
            }
            else if (X is ComponentArt.Win.DataVisualization.Data.TimeRange)
            {
                X0 = this.series.XAxisMapping.Logical((X as ComponentArt.Win.DataVisualization.Data.TimeRange).Start);
                X1 = this.series.XAxisMapping.Logical((X as ComponentArt.Win.DataVisualization.Data.TimeRange).End);
            }

            double rawX0 = series.XPixel(X0);
            double rawX1 = series.XPixel(X1);

            // apply bar offset
            double a = series.RelativeBarX0 * rawX1 + (1.0d - series.RelativeBarX0) * rawX0;
            double b = series.RelativeBarX1 * rawX1 + (1.0d - series.RelativeBarX1) * rawX0;

            x0Pxl = a;
            x1Pxl = b;

            // Ordering the values first means y0Pxl always comes from the larger value and y1Pxl
            // from the smaller, whichever of Y0 and Y1 is bigger. Bar rendering treats y0Pxl as
            // the top edge.
            double rawY0 = Math.Min(Y0, Y1);
            double rawY1 = Math.Max(Y0, Y1);

            y0Pxl = series.YPixel(rawY1);
            y1Pxl = series.YPixel(rawY0);
        }

        protected double x0Pxl;
        protected double x1Pxl;
        protected double y0Pxl;
        protected double y1Pxl;

        public virtual void Render()
        {
            GetPixelRanges();
        }

        private Brush ownBrush;
        /// <summary>
        /// An OwnColor brush is built on first use and then kept, even if OwnColor is changed
        /// later. Without an OwnColor, the series' shared DataPointBrush is returned.
        /// </summary>
        public virtual Brush Background
        {
            get
            {
                if(OwnColor != null) {
                    if(ownBrush == null) {
                        ownBrush = this.Series.CreateSeriesBrush(OwnColor.Value, "MicroBar");
                    }
                    return ownBrush;
                }

                return (this.Series as MicroBarSeries).DataPointBrush;
            }
        }
    }

    /// <summary>
    /// Data point, always drawn as horizontal bar with width along x dimension.
    /// This data point can be element of a vertical or horizontal series, and it is rendered accordingly.
    /// </summary>
    class MicroBarDataPoint : MicroDataPoint
    {
        Rectangle rectangle;

        /// <summary>
        /// RoundedBlock bars get a 2 px corner radius; every other kind keeps square corners.
        /// </summary>
        public MicroBarDataPoint(MicroSeries series)
            : base(series)
        {
            if ((this.Series as MicroBarSeries).BarKind == BarKind.RoundedBlock)
            {
                CornerRadius = 2;
            }
        }

        /// <summary>
        /// Computes padded pixel bounds. In metadata mode it appends one [x, y, width, height]
        /// entry, then stops. In view mode it shows, hides or moves a single Rectangle that is
        /// created once and reused on later renders.
        /// </summary>
        public override void Render()
        {
            base.Render();  // get actual screen coordinates, including bar markings

            // remove the bar padding on both sides of the allocated bar range
            double barRange = x1Pxl - x0Pxl;
            // Padding is asked for in terms of the slot width, so the series can scale the gap
            // between neighbouring bars to the space available.
            x0Pxl += ((this.Series as MicroBarSeries).ActualBarLeftPadding(barRange));
            x1Pxl -= ((this.Series as MicroBarSeries).ActualBarRightPadding(barRange));


            if (Series.IsRenderingMetaData)
            {
                // The first bar rendered in a metadata pass finds no "PointsData" entry and sets
                // up the shared entries; later bars only append. The shared ColorStops therefore
                // come from the first bar's Background.
                bool createMetaDataContainers = !Series.MetaData.ContainsKey("PointsData");
                List<double[]> bars;
                if (createMetaDataContainers)
                {
                    bars = new List<double[]>();
                    
                    Series.MetaData["ElementType"] = "BarSeries";
                    Series.MetaData["lineWidth"] = 0;
                    Series.MetaData["ColorStops"] = MCStyle.GetJSGradient(this.Background);
                    // The "Horizontal" flag is true only for Cylinder bars, which use a horizontal
                    // gradient (angle 0 in CreateDataPointBrush).
                    Series.MetaData["Horizontal"] = ((this.Series as MicroBarSeries)).BarKind == BarKind.Cylinder;
                    Series.MetaData["PointsData"] = bars;
                }
                else
                {
                    bars = Series.MetaData["PointsData"] as List<double[]>;
                }

                // Width and height are differences of already-rounded edges, so neighbouring bars
                // that share an edge line up exactly.
                bars.Add(new double[] { 
                        Math.Round(x0Pxl),
                        Math.Round(y0Pxl),
                        Math.Round(x1Pxl) - Math.Round(x0Pxl),
                        Math.Round(y1Pxl) - Math.Round(y0Pxl)
                });
                return;
            }

            // visual render - create objects
            if (x1Pxl < 0 || x0Pxl > Series.XAxisLength)
            {
                // no room to draw this point
                if (rectangle != null)
                {
                    rectangle.Visibility = System.Windows.Visibility.Collapsed;
                }
                return;
            }

            bool createVisualElements = rectangle == null;

            if (createVisualElements)
            {
                rectangle = new Rectangle();
                if (CornerRadius != 0)
                {
                    rectangle.RadiusX = CornerRadius;
                    rectangle.RadiusY = CornerRadius; 
                }            
            }

            // add fix for setting the fill color whenever the foreground or other attributes have changed.
            rectangle.Fill = Background;

            // clean left area not rendered because of clipping
            y0Pxl = Math.Max(0, y0Pxl);
            y1Pxl = Math.Min(Series.YAxisLength, y1Pxl);           

            // commit position
            double width = Math.Max(0, x1Pxl - x0Pxl);
            double height = Math.Max(0, y1Pxl - y0Pxl);
            // A bar whose clamped width or height is zero is collapsed instead of being drawn as
            // an empty shape.
            if (x1Pxl > 0 && x0Pxl <= Series.XAxisLength && width > 0 && height > 0)
            {
                rectangle.Visibility = System.Windows.Visibility.Visible;
                rectangle.SetValue(Canvas.LeftProperty, x0Pxl);
                rectangle.SetValue(Canvas.TopProperty, y0Pxl);
                rectangle.Width = width;
                rectangle.Height = height;
                rectangle.Fill = Background;
            }
            else
            {
                rectangle.Visibility = System.Windows.Visibility.Collapsed;
            }

            // insert into drawing canvas
            if (createVisualElements)
            {
                Series.TargetCanvas.Children.Add(rectangle);
            }
        }

        internal double CornerRadius { get; set; }
    }

    public class MicroBarSeries : MicroSeries
    {
        public static readonly DependencyProperty BarKindProperty = DependencyProperty.Register(
            "BarKind", typeof(BarKind), typeof(MicroBarSeries),
                new PropertyMetadata()
                {
                    DefaultValue = BarKind.Block,
                    PropertyChangedCallback = OnBarKindChanged
                });
        public BarKind BarKind
        {
            get { return (BarKind)GetValue(BarKindProperty); }
            set { SetValue(BarKindProperty, value); }
        }
        /// <summary>
        /// Changing the bar kind triggers a data-level refresh, because corner radius and brush are
        /// only chosen when points and brushes are created.
        /// </summary>
        static void OnBarKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroBarSeries self = (MicroBarSeries)o;
            self.Invalidate(RefreshLevel.DataRefreshLevel);
        }

        internal override MicroDataPoint CreateDataPoint()
        {
            // bar series data points paint themself
            var p = new MicroBarDataPoint(this);
            return p;
        }

        public override MicroSeries CreateChildSeries()
        {
            // The child copies only YPath from this series; no other setting is carried over.
            return new MicroBarSeries()
                {
                    YPath = this.YPath                    
                };
        }

        internal Brush CreateDataPointBrush(Color color)
        {
            // Cylinder bars get a horizontal gradient generated from a ColorShiftStopCollection
            // stop description applied to the given color. Every other kind uses the plain
            // "MicroBar" series brush.
            if (BarKind == BarKind.Cylinder)
            {
                Common.ColorShiftStopCollection shifter = new Common.ColorShiftStopCollection("12 27 B60 S50 45 75 B-30 S25 100 B-30 S-40");
                GradientStopCollection uus = shifter.GradientStopCollection(color);

                LinearGradientBrush bb = new LinearGradientBrush(uus, 0);
                bb.MappingMode = BrushMappingMode.RelativeToBoundingBox;

                return bb;
            }
            else
            {
                return CreateSeriesBrush(color, "MicroBar");
            }
        }

        /// <summary>
        /// Built once from ActualColor and stored in ActualBrush. It is rebuilt only when
        /// ActualBrush is null again, so it is shared by every point that has no OwnColor.
        /// </summary>
        internal Brush DataPointBrush
        {
            get
            {
                if (ActualBrush == null)
                {
                    ActualBrush = CreateDataPointBrush(ActualColor);
                }
                return ActualBrush;
            }

        }
    }

    /// <summary>
    /// This series is just a table row used as a subseries of a MicroGroupSeries.
    /// Not to be used by itself directly.
    /// </summary>
    public class MicroDataRow : MicroSeries
    {
        public static readonly DependencyProperty ValuePathProperty =
            DependencyProperty.Register(
            "ValuePath", typeof(string), typeof(MicroDataRow),
                new PropertyMetadata()
                {
                    PropertyChangedCallback = OnValuePathChanged
                });

        public string ValuePath
        {
            get { return (string)GetValue(ValuePathProperty); }
            set { SetValue(ValuePathProperty, value); }
        }
        /// <summary>
        /// A new ValuePath only needs a coordinate-level refresh, not a data-level one.
        /// </summary>
        static void OnValuePathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroDataRow self = (MicroDataRow)o;
            self.Invalidate(RefreshLevel.CoordinateRefreshLevel);
        }
    }

    /// <summary>
    /// Expects collection of items (one item per sub-series).
    /// Implements DataTemplates from XAML for producing sub-series.
    /// The template is required to have a data-bound YPath
    /// </summary>
    public class MicroGroupSeries : MicroSeries
    {
        public static readonly DependencyProperty ChildSeriesTemplateProperty =
            DependencyProperty.Register(
            "ChildSeriesTemplate", typeof(DataTemplate), typeof(MicroGroupSeries),
                new PropertyMetadata()
                {
                    PropertyChangedCallback = OnChildSeriesTemplateChanged
                });
        public DataTemplate ChildSeriesTemplate
        {
            get { return (DataTemplate)GetValue(ChildSeriesTemplateProperty); }
            set { SetValue(ChildSeriesTemplateProperty, value); }
        }
        /// <summary>
        /// A new template requires the child series to be rebuilt, hence the data-level refresh.
        /// </summary>
        static void OnChildSeriesTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroGroupSeries self = (MicroGroupSeries)o;
            self.Invalidate(RefreshLevel.DataRefreshLevel);
        }

        /// <summary>
        /// Rebuilds all children from DataSource. It first clears the existing SubSeries and
        /// Children, so repeated calls never duplicate them. A null DataSource leaves the group
        /// empty. A missing template, a source that is not IEnumerable, a source with no numeric
        /// column, or a template that does not yield a MicroSeries each throws an
        /// ExceptionWithContext.
        /// </summary>
        protected override void PopulateSubSeries()
        {
            // remove existing sub series
            SubSeries.Clear();
            this.Children.Clear();
            if (DataSource == null)
            {
                return;
            }
            if (ChildSeriesTemplate == null)
            {
                throw new Common.ExceptionWithContext("The 'MicroGroupSeries' has to have 'ChildSeriesTemplate'.", null, this);
            }

            IEnumerable ienum = DataSource as IEnumerable;

            if (ienum == null)
            {
                throw new Common.ExceptionWithContext("The 'DataSource' of a series is not 'IEnumerable'.", null, this);
            }

            Data.GenericTable dataTable = new Data.GenericTableFromIEnumerable(ienum);

            // generate child series from columns
            if (dataTable.NumericColumns == null || dataTable.NumericColumns.Count == 0)
            {
                throw new Common.ExceptionWithContext("The 'DataSource' of a series doesn't have any numeric column.", null, this);
            }

            // Creates one child per numeric column. Each child gets a fresh instance from the
            // template, this group's XPath and palette, and the column name as its YPath.
            foreach (Data.GenericTableColumn col in dataTable.NumericColumns)
            {
                string name = Utils.SanitizeElementName(col.Name);
                MicroSeries s = ChildSeriesTemplate.LoadContent() as MicroSeries;

                if (s == null)
                {
                    throw new Common.ExceptionWithContext("The 'SubseriesTemplate' does not describe a micro series'.", null, this);
                }
                // With more than one column, every child draws against a reference value even if
                // the group does not. With a single column, the child follows the group's own
                // setting.
                s.UseReferenceValue = dataTable.NumericColumns.Count > 1 || UseReferenceValue;
                s.ChartPalette = this.ChartPalette;
                s.Name = name;
                s.XPath = this.XPath;
                s.YPath = col.Name;
                SubSeries.Add(s);
                // ParentSeries is what makes ActualMarkerFill use the group palette's default
                // marker fill for line children.
                s.ParentSeries = this;
            }
        }
    }



    public class MicroSeriesCollection : List<MicroSeries>
    {
        Collection<MicroSeries> shadow = new Collection<MicroSeries>();
    }
}
