/*
 * Lays out a row of cells on a canvas, one per data item, placing each one horizontally by mapping
 * the item's start and end values onto the strip's current width between XStart and XEnd. Every
 * property change goes through InvalidateVisual, which rebuilds the row only once the width, an
 * enumerable source, both range bounds and both position paths are all present. BuildContent
 * replaces the canvas, asks GetPixelRange for each item's span, clips that span to the strip, and
 * adds the grid that GetCell wraps around the cell content, tagged with the span. Each grid's
 * first real SizeChanged then checks whether the content fits, and delta indicators share a list
 * so that all of them can hide their content together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Utils;
using System.Collections;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class ValuesStrip : ContentControl
    {
        /// <summary>
        /// Width comes from the last SizeChanged and is the pixel length that the range
        /// XStart..XEnd is stretched across; height is the row height that cells are sized to.
        /// </summary>
        double width;
        double height;
        /// <summary>
        /// When this is false, cells get a fixed height of height minus CellSpacing in GetCell.
        /// </summary>
        bool autoHeight;
        Canvas canvas;

        /// <summary>
        /// ActualDataSource reads this copy of DataSource, which PrepareDataSource sets, rather
        /// than reading the dependency property itself.
        /// </summary>
        private object dataSource;

        /// <summary>
        /// Property readers are built lazily from their path properties on first use and then
        /// reused for every item and every rebuild.
        /// </summary>
        GenericPropertyInfo PIValue;
        GenericPropertyInfo PITarget;
        GenericPropertyInfo PIColor;
        private GenericPropertyInfo x0PI;
        private GenericPropertyInfo x1PI;
        /// <summary>
        /// Holds the delta indicators created since the last ClearContent, so that hiding one can
        /// hide them all.
        /// </summary>
        List<DeltaIndicator> deltaIndicators = new List<DeltaIndicator>();

        /// <summary>
        /// The canvas is the only content, and layout size changes drive the width used for
        /// mapping.
        /// </summary>
        public ValuesStrip()
        {
            canvas = new Canvas();
            Content = canvas;
            SizeChanged += new SizeChangedEventHandler(ValuesStrip_SizeChanged);
        }

        /// <summary>
        /// Heights strictly between 0 and 50 are taken as the row height. For anything else the row
        /// is reset to 20 and Height is fixed to 20. For example, a strip first laid out 120 high
        /// gets Height 20, and the next SizeChanged then arrives with 20 and is accepted.
        /// </summary>
        void ValuesStrip_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.width = e.NewSize.Width;

            if ((e.NewSize.Height > 0) && (e.NewSize.Height < 50))
            {
                this.height = e.NewSize.Height;

                this.autoHeight = false;
            }
            else
            {
                // The height is unknown. Let's set the default height of the row. 
                this.height = 20;
                this.Height = this.height;
                this.autoHeight = false;
            }

            // Rebuilds the cells against the new width.
            InvalidateVisual();
        }

        #region public properties

        /// <summary>
        /// Holds the path read from each item for its displayed value. For a KPIVariable source,
        /// PrepareDataSource sets it to "Value".
        /// </summary>
        public String Value
        {
            get { return (String)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Like most callbacks here, this asks for a rebuild, and nothing is drawn until every
        /// input InvalidateVisual checks is set.
        /// </summary>
        static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.PIValue = null;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(String), typeof(ValuesStrip),
            new PropertyMetadata(null, new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// Holds the path to each item's target. When it is non-empty and no template applies,
        /// cells become delta indicators that compare the value with the target.
        /// </summary>
        public String Target
        {
            get { return (String)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        static void OnTargetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(String), typeof(ValuesStrip),
            new PropertyMetadata(null, new PropertyChangedCallback(OnTargetChanged)));

        /// <summary>
        /// Holds the path to a Color or a colour string that becomes the cell grid's background. It
        /// is not applied to templated cells.
        /// </summary>
        public string BackgroundPath
        {
            get { return (String)GetValue(BackgroundPathProperty); }
            set { SetValue(BackgroundPathProperty, value); }
        }

        static void OnBackgroundPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty BackgroundPathProperty =
            DependencyProperty.Register("BackgroundPath", typeof(String), typeof(ValuesStrip),
            new PropertyMetadata(null, new PropertyChangedCallback(OnBackgroundPathChanged)));

        /// <summary>
        /// The text is placed inside a composite format item. For example, "N2" gives "{0:N2}", so
        /// 3.14159 shows as "3.14".
        /// </summary>
        public String FormatString
        {
            get { return (String)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        static void OnFormatStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof(String), typeof(ValuesStrip),
            new PropertyMetadata(null, new PropertyChangedCallback(OnFormatStringChanged)));

        /// <summary>
        /// When the template loads as a FrameworkElement, it replaces the built-in text or delta
        /// cell, and the item becomes its DataContext.
        /// </summary>
        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        static void OnCellTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(ValuesStrip),
            new PropertyMetadata(null, new PropertyChangedCallback(OnCellTemplateChanged)));

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// PrepareDataSource must run first, because ActualDataSource reads the field it sets and
        /// it may also fill in the path properties.
        /// </summary>
        static void OnDataSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.PrepareDataSource();
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(object), typeof(ValuesStrip),
            new PropertyMetadata(null, new PropertyChangedCallback(OnDataSourceChanged)));

        /// <summary>
        /// KPI sources need a unit other than None, or ActualDataSource returns null and nothing is
        /// built.
        /// </summary>
        public TimeUnit TimeUnit
        {
            get { return (TimeUnit)GetValue(TimeUnitProperty); }
            set { SetValue(TimeUnitProperty, value); }
        }

        static void OnTimeUnitChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty TimeUnitProperty =
            DependencyProperty.Register("TimeUnit", typeof(TimeUnit), typeof(ValuesStrip),
            new PropertyMetadata(TimeUnit.None, new PropertyChangedCallback(OnTimeUnitChanged)));

        /// <summary>
        /// Selects plain values, absolute deltas or percentage deltas when the source is a
        /// KPIVariable.
        /// </summary>
        public StripValueKind ValueKind
        {
            get { return (StripValueKind)GetValue(ValueKindProperty); }
            set { SetValue(ValueKindProperty, value); }
        }

        static void OnValueKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty ValueKindProperty =
            DependencyProperty.Register("ValueKind", typeof(StripValueKind), typeof(ValuesStrip),
            new PropertyMetadata(StripValueKind.Value, new PropertyChangedCallback(OnValueKindChanged)));



        /// <summary>
        /// The type of XStart selects the mapping in GetPixelRange: DateTime maps by days, String
        /// maps through AxisMapping, and anything else is converted to a number. XEnd is expected
        /// to have the same type.
        /// </summary>
        public object XStart
        {
            get { return GetValue(XStartProperty); }
            set { SetValue(XStartProperty, value); }
        }

        static void OnXStartChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty XStartProperty =
            DependencyProperty.Register("XStart", typeof(object), typeof(ValuesStrip),
            new PropertyMetadata(null, new PropertyChangedCallback(OnXStartChanged)));

        public object XEnd
        {
            get { return GetValue(XEndProperty); }
            set { SetValue(XEndProperty, value); }
        }

        static void OnXEndChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty XEndProperty =
            DependencyProperty.Register("XEnd", typeof(object), typeof(ValuesStrip),
            new PropertyMetadata(null, new PropertyChangedCallback(OnXEndChanged)));

        /// <summary>
        /// Holds the paths to each item's start and end positions on the axis.
        /// </summary>
        public string X0Path
        {
            get { return (String)GetValue(X0PathProperty); }
            set { SetValue(X0PathProperty, value); }
        }

        static void OnX0PathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.x0PI = null;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty X0PathProperty =
            DependencyProperty.Register("X0Path", typeof(String), typeof(ValuesStrip),
            new PropertyMetadata(null, new PropertyChangedCallback(OnX0PathChanged)));

        public string X1Path
        {
            get { return (String)GetValue(X1PathProperty); }
            set { SetValue(X1PathProperty, value); }
        }

        static void OnX1PathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.x1PI = null;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty X1PathProperty =
            DependencyProperty.Register("X1Path", typeof(String), typeof(ValuesStrip),
            new PropertyMetadata(null, new PropertyChangedCallback(OnX1PathChanged)));

        /// <summary>
        /// Holds the gap in pixels between cells. Half of it is trimmed from each side of a span,
        /// and it is also the height of the grid's top row.
        /// </summary>
        public double CellSpacing
        {
            get { return (double)GetValue(CellSpacingProperty); }
            set { SetValue(CellSpacingProperty, value); }
        }

        static void OnCellSpacingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ValuesStrip vs = (ValuesStrip)o;
            vs.InvalidateVisual();
        }

        public static readonly DependencyProperty CellSpacingProperty =
            DependencyProperty.Register("CellSpacing", typeof(double), typeof(ValuesStrip),
            new PropertyMetadata((double)1, new PropertyChangedCallback(OnCellSpacingChanged)));
        
        #endregion

        /// <summary>
        /// ActualDataSource is evaluated here and again when BuildContent enumerates, so a KPI
        /// range query runs twice for each rebuild.
        /// </summary>
        protected void InvalidateVisual()
        {
            if ((width > 0) && (ActualDataSource != null) && (XStart != null) && (XEnd != null) &&
                (X0Path != null) && (X1Path != null))
            {
                BuildContent();
            }
        }

        #region Internal properties

        /// <summary>
        /// Only read when XStart is a String, to turn category values into logical positions.
        /// </summary>
        internal AxisCoordinatesMapping AxisMapping { get; set; }

        /// <summary>
        /// KPI sources get their position paths, and for KPIVariable also the value path, filled in
        /// automatically. Setting them fires their callbacks, which may rebuild before this method
        /// returns.
        /// </summary>
        private void PrepareDataSource()
        {
            this.dataSource = DataSource;

            if (this.dataSource is KPIData)
            {
                X0Path = "TimeRange.Start"; 
                X1Path = "TimeRange.End";
            }
            else if (this.dataSource is KPIVariable)
            {
                Value = "Value"; 
                X0Path = "TimeRange.Start";
                X1Path = "TimeRange.End";
            }
        }

        /// <summary>
        /// Returns null when a KPI source has no TimeUnit or its bounds are not DateTime values.
        /// Any other enumerable is passed through unchanged.
        /// </summary>
        internal IEnumerable ActualDataSource
        {
            get
            {
                if (dataSource is KPIData)
                {
                    if (TimeUnit != TimeUnit.None && XStart is DateTime && XEnd is DateTime)
                    {
                        return (dataSource as KPIData).GetItemsInRange((DateTime)XStart, (DateTime)XEnd, TimeUnit);
                    }
                }
                else if (dataSource is KPIVariable)
                {
                    if (TimeUnit != TimeUnit.None && XStart is DateTime && XEnd is DateTime)
                    {
                        switch (this.ValueKind)
                        {
                            case StripValueKind.Value:
                                return (dataSource as KPIVariable).GetValuesInRange(new TimeRange((DateTime)XStart, (DateTime)XEnd), TimeUnit);
                            case StripValueKind.Delta:
                                return (dataSource as KPIVariable).GetDeltaValuesInRange(new TimeRange((DateTime)XStart, (DateTime)XEnd), TimeUnit, false);
                            case StripValueKind.DeltaPercent:
                                return (dataSource as KPIVariable).GetDeltaValuesInRange(new TimeRange((DateTime)XStart, (DateTime)XEnd), TimeUnit, true);
                        }
                    }
                }
                else if (dataSource is IEnumerable)
                {
                    return dataSource as IEnumerable;
                }

                return null;
            }
        }

        #region non-public properties

        IEnumerable InputItems { get { return ActualDataSource; } }

        double CurrentWidth { get { return width; } }

        #endregion 

        #endregion 

        /// <summary>
        /// Spans are clipped to 0..width, and empty or inverted spans are skipped. For example,
        /// with a width of 100, a span of -5..40 becomes 0..40, and 120..150 becomes 120..100 and
        /// is dropped.
        /// </summary>
        void BuildContent()
        {
            ClearContent();

            double x0, x1;
            foreach (object item in InputItems)
            {
                GetPixelRange(item, out x0, out x1);

                x0 = Math.Max(0, x0);
                x1 = Math.Min(CurrentWidth, x1);

                if (x0 >= x1) continue;

                FrameworkElement fe = GetCell(item, x0, x1);
                
                // Subscribes on the wrapping grid that GetCell returns, so fe_SizeChanged can read
                // the span from its Tag once the grid has been measured.
                fe.SizeChanged += new SizeChangedEventHandler(fe_SizeChanged);

                fe.SetValue(Canvas.LeftProperty, x0);
                canvas.Children.Add(fe);
            }
        }

        /// <summary>
        /// Throws when no value path is set, because both the text and the delta cells need it.
        /// </summary>
        GenericPropertyInfo GetValuePI()
        {
            if (PIValue == null)
            {
                if (String.IsNullOrEmpty(Value))
                    throw new Exception("The 'ValuePath' property is not defined in ValueStrip.");

                PIValue = new GenericPropertyInfo(Value);
            }

            return PIValue;
        }

        GenericPropertyInfo GetTargetPI()
        {
            if (PITarget == null)
            {
                if (String.IsNullOrEmpty(Target))
                    throw new Exception("The 'TargetPath' property is not defined in ValueStrip.");

                PITarget = new GenericPropertyInfo(Target);
            }

            return PITarget;
        }

        /// <summary>
        /// Returns null without caching when BackgroundPath is empty, so a path set later is still
        /// picked up.
        /// </summary>
        GenericPropertyInfo GetColorPI()
        {
            if (PIColor == null)
            {
                if (String.IsNullOrEmpty(BackgroundPath)) return null;

                PIColor = new GenericPropertyInfo(BackgroundPath);
            }

            return PIColor;
        }

        /// <summary>
        /// Every cell is a two-row grid: the top row is CellSpacing high and the star row below
        /// holds the content. The content is the template if it loads, else a delta indicator when
        /// Target is set, else a formatted text block.
        /// </summary>
        protected virtual FrameworkElement GetCell(object item, double x0, double x1)
        {
            FrameworkElement fe = null;

            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(CellSpacing) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Star) });

            if (CellTemplate != null)
            {
                fe = CellTemplate.LoadContent() as FrameworkElement;

                if (fe != null)
                {
                    fe.DataContext = item;
                    fe.Width = x1 - x0;

                    if (!autoHeight)
                    {
                        // Subtracting the spacing lets the content row and the gap row together
                        // fill the row height.
                        fe.Height = height-CellSpacing;
                    }
                }
            }

            if (fe == null)
            {
                if (!String.IsNullOrEmpty(Target))
                {
                    
                    DeltaIndicator di = new DeltaIndicator();
                    di.Value = Convert.ToDouble(GetValuePI().GetValue(item));
                    di.Target = Convert.ToDouble(GetTargetPI().GetValue(item));

                    di.Type = DeltaIndicatorType.Numeric;
                    di.IndicatorVisibility = System.Windows.Visibility.Collapsed;
                    di.PercentVisibility = System.Windows.Visibility.Collapsed;
                    di.ValueVisibility = System.Windows.Visibility.Visible;
                    di.Background = this.Background;
                    di.FontFamily = new FontFamily("Segoe UI");
                    di.FormatType = Common.FormatType.Short;
                    // The custom format rounds to a whole number and always shows a sign. For
                    // example, 3.6 shows "+4", -2.2 shows "-2", and zero uses the first section
                    // and shows "+0".
                    di.FormatShort = "{0:+0;-0}";
                    di.FontSize = 10;
                    di.Padding = new Thickness(-1, 0, 0, 0);

                    // Registering the indicator lets DeltaIndicator_IsContentVisibleChanged hide
                    // every indicator in the row together.
                    this.deltaIndicators.Add(di);

                    di.IsContentVisibleChanged += new System.EventHandler(DeltaIndicator_IsContentVisibleChanged);

                    fe = di;

                    fe.Width = x1 - x0;

                    if (!autoHeight)
                    {
                        fe.Height = height-CellSpacing;
                    }
                }
                else
                {
                    TextBlock tb = new TextBlock();

                    fe = tb;

                    tb.TextAlignment = TextAlignment.Center;
                    tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    GenericPropertyInfo pi = GetValuePI();
                    object val = pi.GetValue(item);

                    string s = "";

                    if (!String.IsNullOrEmpty(FormatString))
                    {
                        s = String.Format("{0:" + FormatString + "}", val);
                    }
                    else
                    {
                        // Without a format the value's ToString is used, which needs the value to
                        // be non-null.
                        s = val.ToString();
                    }

                    tb.Text = s;
                }

                GenericPropertyInfo pic = GetColorPI();

                if (pic != null)
                {
                    object val = pic.GetValue(item);

                    // Values that are neither Color nor String leave the background transparent.
                    Color c = Colors.Transparent;

                    if (val is Color) c = (Color)val;
                    else if (val is String) c = ColorExt.FromString((String)val);

                    // The brush is set on the grid, so it covers the gap row too and survives
                    // ReportNotFitting, which reuses it.
                    grid.Background = new SolidColorBrush(c);
                }

                fe.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            }

            // Places the content below the spacing row.
            fe.SetValue(Grid.RowProperty, 1);
            
            grid.Children.Add(fe);

            // This rectangle has no row set, so it sits in row 0.
            grid.Children.Add(new Rectangle() { Width = 1, Height = CellSpacing });

            // Stores the clipped span so that fe_SizeChanged and ReportNotFitting know the width
            // the cell has to fit.
            grid.Tag = new double[] { x0, x1 };

            return grid;
        }

        /// <summary>
        /// Once any indicator reports that its content is hidden, every indicator in the row is
        /// hidden, so the row shows either all delta values or none. The handler is removed before
        /// each change, so these changes cannot re-enter it.
        /// </summary>
        void DeltaIndicator_IsContentVisibleChanged(object sender, EventArgs e)
        {
            DeltaIndicator di = sender as DeltaIndicator;

            if (!di.IsContentVisible)
            {
                foreach (DeltaIndicator xdi in deltaIndicators)
                {
                    xdi.IsContentVisibleChanged -= new System.EventHandler(DeltaIndicator_IsContentVisibleChanged);

                    xdi.IsContentVisible = false;
                }
            }
        }

        /// <summary>
        /// Zero sizes are ignored so that only the first real measurement counts, and the handler
        /// is then removed so that each cell is checked once. For example, with a span of 40, a
        /// measured width of 35 is pinned to 40, while 55 sends the cell to ReportNotFitting.
        /// </summary>
        void fe_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;

            if (fe == null) return;

            if (e.NewSize.Width <= 0 || e.NewSize.Height <= 0) return;

            fe.SizeChanged -= new SizeChangedEventHandler(fe_SizeChanged);
            
            double[] coords = fe.Tag as double[];

            if (e.NewSize.Width <= (coords[1] - coords[0]))
            {
                fe.Width = coords[1] - coords[0];
            }
            else
            {
                ReportNotFitting(fe, coords[1] - coords[0]);
            }

            // A cell shorter than the row is stretched to the full row height.
            if (e.NewSize.Height < this.height)
            {
                fe.Height = this.height;
            }
            else
            {
                // When the height is automatic, the strip grows to its tallest cell without its
                // spacing. A NaN Height or one above 50 is replaced outright, and otherwise the
                // larger value is kept.
                if (autoHeight)
                {
                    double h = e.NewSize.Height - CellSpacing;

                    if(h>0)
                    {
                        if (double.IsNaN(Height) || Height > 50)
                        {
                            Height = h;
                        }
                        else
                        {
                            this.Height = Math.Max(Height, h);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first child is the content added by GetCell. A cell holding a delta indicator is
        /// left alone; any other cell loses its content and is replaced by a plain rectangle of the
        /// span width in the cell's background colour.
        /// </summary>
        private void ReportNotFitting(FrameworkElement fe, double widthToFit)
        {
            if (fe is Grid)
            {
                var gheight = fe.ActualHeight;
                // Guards against a negative or not-yet-measured ActualHeight.
                gheight = Math.Max(0, gheight);

                Grid grid = fe as Grid;
                if (grid != null)
                {
                    if (grid.Children.Count > 0 && grid.Children[0] is DeltaIndicator)
                    {
                        //cannot draw the rectangle because this would override the value...
                        return;
                    }

                    grid.Children.Clear();

                    grid.Children.Add(new Rectangle() { Width = widthToFit, Height = gheight, Fill = (fe as Grid).Background });
                }
            }
        }

        /// <summary>
        /// A new canvas replaces the old one, so the old cells and their handlers go with it.
        /// Clearing the list keeps group hiding limited to the current cells.
        /// </summary>
        void ClearContent()
        {
            canvas = new Canvas();
            Content = canvas;

            deltaIndicators.Clear();
        }

        /// <summary>
        /// Maps the item's start and end linearly from XStart..XEnd onto 0..width, trims half the
        /// spacing from each edge and rounds. Math.Round rounds halves to even: with a range of
        /// 0..10, a width of 200, an item at 2..4 and spacing 1, the mapped 40 and 80 become 40.5
        /// and 79.5, which round to 40 and 80.
        /// </summary>
        void GetPixelRange(object item, out double x0, out double x1)
        {
            x0 = 0;
            x1 = 0;

            try
            {
                if (x0PI == null)
                {
                    x0PI = new GenericPropertyInfo(X0Path);
                }

                if (x1PI == null)
                {
                    x1PI = new GenericPropertyInfo(X1Path);
                }

                object xd0 = x0PI.GetValue(item);
                object xd1 = x1PI.GetValue(item);

                double x0d = 0;
                double x1d = 0;
                double itemX0d = 0;
                double itemX1d = 0;

                // Dates are measured in days from XStart. For example, in a 30-day range across
                // 300 pixels, an item running from day 3 to day 4 maps to 30..40 before trimming.
                // The item's values must be DateTime here, or the casts throw.
                if (XStart is DateTime)
                {
                    DateTime s = (DateTime)XStart;
                    DateTime e = (DateTime)XEnd;

                    DateTime itemX0 = (DateTime)xd0;
                    DateTime itemX1 = (DateTime)xd1;

                    x0d = 0;
                    x1d = (e - s).TotalDays;

                    itemX0d = (itemX0 - s).TotalDays;
                    itemX1d = (itemX1 - s).TotalDays;
                }
                else if (XStart is String)
                {
                    // Category values go through AxisMapping, with 0 passed for start positions
                    // and 1 for end positions.
                    x0d  = AxisMapping.Data2Logical(XStart, 0);
                    x1d  = AxisMapping.Data2Logical(XEnd, 1);

                    itemX0d = AxisMapping.Data2Logical(xd0, 0);
                    itemX1d = AxisMapping.Data2Logical(xd1, 1);
                }
                else
                {
                    x0d = Convert.ToDouble(XStart);
                    x1d = Convert.ToDouble(XEnd);

                    itemX0d = Convert.ToDouble(xd0);
                    itemX1d = Convert.ToDouble(xd1);
                }

                x0 = (itemX0d - x0d) * CurrentWidth / (x1d - x0d);
                x1 = (itemX1d - x0d) * CurrentWidth / (x1d - x0d);

                x0 = x0 + 0.5 * CellSpacing;
                x1 = x1 - 0.5 * CellSpacing;

                x0 = Math.Round(x0);
                x1 = Math.Round(x1);
            }
            catch (Exception e)
            {
                // Any failure is rethrown with the original exception kept as the inner exception,
                // including a missing path, a failed cast or conversion, or an unset AxisMapping.
                throw new Exception("Cannot get x-coordinate in ValueStrip", e);
            }
        }
    }
}
