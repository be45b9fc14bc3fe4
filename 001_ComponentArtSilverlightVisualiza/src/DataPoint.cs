/*
 * Represents one chart data point as a Silverlight control. Its values live in dependency
 * properties, which BindToData normally fills by applying the owning Series' value bindings to a
 * data item. Rendering runs in a fixed order. PrepareLogicalCoordinates maps X and either Y,
 * From/To or Open/Close/Low/High onto axis logical values. PrepareTargetCoordinates turns those
 * into target-space corners, and a financial step computes device Y values for candlestick and
 * OHLC kinds. The Actual* properties resolve appearance by falling back from the point's own value
 * to the Series. Appearance changes rebuild the visual through the cached Builder and notify the
 * Series, but only after the chart has moved past data projection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Resources;
using System.Windows.Markup;

using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// Chart point control that is also an IAnimationProvider: Animate runs either an explicitly
    /// assigned Animator or the one DataPointAnimator supplies for this point.
    /// </summary>
    public class DataPoint : Control, IAnimationProvider
    {
        // ---------------
        //
        // Lifecycle
        //
        // ---------------

        private Series series;
        /// <summary>
        /// Holds the point's built visual. MainVisual, ShadowVisual, AnnotationVisual and
        /// MarkerVisual all look up named parts in its Visual. It is assigned only in the
        /// constructor.
        /// </summary>
        private ObjectModelNode objectModelNode;
        private DataPointAnnotation dataPointAnnotation;
        /// <summary>
        /// Cached visual builder. The Builder property replaces it whenever it is null or its
        /// CanBuild rejects this point.
        /// </summary>
        private DataPointVisualBuilder builder;
        /// <summary>
        /// Backing value for DynamicHighlighted. It is a plain field rather than a dependency
        /// property, and ActualHighlighted ORs it with Highlighted.
        /// </summary>
        private bool dynamicHighlighted; 

        /// <summary>
        /// Next point down the stack. StackedY walks this chain summing Y values, and
        /// PrepareLogicalCoordinates uses that sum as this point's base.
        /// </summary>
        internal DataPoint StackingDataPoint { get; set; }

        /// <summary>
        /// When set, PrepareLogicalCoordinates rescales Y0Logical and Y1Logical so that this stack
        /// top's StackedY maps to 100.
        /// </summary>
        internal DataPoint TopOfDataPointStack { get; set; }

        /// <summary>
        /// Preceding pie or doughnut slice. Angle0 starts where its Angle1 ends, and a null value
        /// makes Angle0 zero.
        /// </summary>
        internal DataPoint PreviousDataPoint { get; set; }

        /// <summary>
        /// Defaults are assigned through the property setters, so any change callbacks they fire
        /// reach UpdateAfterPropertyChanged, which does nothing while Series is still null. Color
        /// starts with alpha 0, which ActualColor treats as 'use the palette or series colour'.
        /// </summary>
        public DataPoint()
        {
            this.objectModelNode = new ObjectModelNode(this);
            this.ChartKind = ChartKind.Auto;
            this.StackingDataPoint = null;
            this.PreviousDataPoint = null;
            this.Z = 30;
            this.Shift = 0;
            this.Color = Color.FromArgb(0, 0, 0, 0);
            this.EnableAnimation = true;
            this.AnimationProgress = 1;

            // Created once per point and exposed read-only through DataPointAnnotation.
            this.dataPointAnnotation = new DataPointAnnotation(this);
        }

        internal ObjectModelNode ObjectModelNode
        {
            get { return this.objectModelNode; }
        }

        public DataPointAnnotation DataPointAnnotation
        {
            get { return this.dataPointAnnotation; }
        }


        #region Selected

        /// <summary>
        /// No default is given in the metadata, so a new point is unselected. A change notifies the
        /// chart before the visual refreshes.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register(
            "Selected",
            typeof(bool),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnSelectedChanged))
        );

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, (bool)value); }
        }

        /// <summary>
        /// Chart is reached through Series, so a point not yet in a series skips the chart
        /// notification. The chart handles the change before UpdateAfterPropertyChanged rebuilds
        /// the visual, whose ActualColor can invert for selected points.
        /// </summary>
        static void OnSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;

            if (dataPoint.Chart != null)
                dataPoint.Chart.HandleDataPointSelectionChanged(dataPoint);

            dataPoint.UpdateAfterPropertyChanged();
        }

        #endregion // Selected

        #region LegendText

        /// <summary>
        /// Second choice for ActualLabel, used when Label is null or empty.
        /// </summary>
        public static readonly DependencyProperty LegendTextProperty = DependencyProperty.Register(
            "LegendText",
            typeof(string),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnLegendTextChanged))
        );

        public string LegendText
        {
            get { return (string)GetValue(LegendTextProperty); }
            set { SetValue(LegendTextProperty, (string)value); }
        }

        /// <summary>
        /// Only casts the sender. No visual refresh or series notification starts from a LegendText
        /// change.
        /// </summary>
        static void OnLegendTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // LegendText

        #region SeriesName

        /// <summary>
        /// Filled from the series' SeriesValueBinding. CreateDataContextObjectForDynamicSeries
        /// prefixes it to property names such as YValuePath, so the empty default yields the bare
        /// names.
        /// </summary>
        public static readonly DependencyProperty SeriesNameProperty = DependencyProperty.Register(
            "SeriesName",
            typeof(string),
            typeof(DataPoint),
            new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnSeriesNameChanged))
        );

        internal string SeriesName
        {
            get { return (string)GetValue(SeriesNameProperty); }
            set { SetValue(SeriesNameProperty, (string)value); }
        }

        static void OnSeriesNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // SeriesName

        #region ChartKind

        /// <summary>
        /// Per-point chart kind. Auto, the default, defers to the Series in ActualChartKind, and
        /// Pie or Doughnut on a point are also treated as Auto there.
        /// </summary>
        public static readonly DependencyProperty ChartKindProperty = DependencyProperty.Register(
            "ChartKind",
            typeof(ChartKind),
            typeof(DataPoint),
            new PropertyMetadata(ChartKind.Auto, new PropertyChangedCallback(OnChartKindChanged))
        );

        public ChartKind ChartKind
        {
            get { return (ChartKind)GetValue(ChartKindProperty); }
            set { SetValue(ChartKindProperty, (ChartKind)value); }
        }

        static void OnChartKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // ChartKind

        #region Label

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label",
            typeof(string),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnLabelChanged))
        );

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, (string)value); }
        }

        static void OnLabelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // Label

        #region X

        /// <summary>
        /// Raw X value of any type. Axis dimensions convert it to logical values in
        /// PrepareLogicalCoordinates, InXRange and ActualLabel.
        /// </summary>
        public static readonly DependencyProperty XProperty = DependencyProperty.Register(
           "X",
           typeof(object),
           typeof(DataPoint),
           new PropertyMetadata(new PropertyChangedCallback(OnXChanged))
       );

        public object X
        {
            get { return GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        static void OnXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // X

        #region Y

        /// <summary>
        /// Defaults to null. A null Y makes PrepareLogicalCoordinates treat the point as ranged,
        /// financial or missing.
        /// </summary>
        public static readonly DependencyProperty YProperty = DependencyProperty.Register(
           "Y",
           typeof(object),
           typeof(DataPoint),
           new PropertyMetadata(null, new PropertyChangedCallback(OnYChanged))
       );

        public object Y
        {
            get
            {
                return GetValue(YProperty);
            }
            // Strings are normalised before storing. Empty becomes null, numeric text becomes a
            // double in the current culture, other text that parses as a date becomes a DateTime,
            // and anything else stays a string. For example, "12.5" stores 12.5. Bindings set
            // YProperty directly, so this conversion applies only to assignments made through this
            // CLR property.
            set
            {
                if (value is string)
                {
                    if (string.IsNullOrEmpty((string)value))
                    {
                        value = null;
                    }
                    else
                    {
                        try
                        {
                            value = Convert.ToDouble(value);
                        }
                        catch
                        {
                            try
                            {
                                value = Convert.ToDateTime(value);
                            }
                            catch
                            {

                            }
                        }
                    }
                }

                SetValue(YProperty, value);
            }
        }

        /// <summary>
        /// The conversion result is discarded, so its only effect is the check. A null Y converts
        /// to 0 and passes.
        /// </summary>
        static void OnYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
            double yValue = Convert.ToDouble(dataPoint.Y);   // Throws an exception when Y value does not convert
                                                             // to a proper double number
        }
        #endregion // Y

        #region Z

        /// <summary>
        /// Bubble size input. ActualMarkerSize multiplies it by the series' bubble sizing factor.
        /// The constructor sets it to 30.
        /// </summary>
        public static readonly DependencyProperty ZProperty = DependencyProperty.Register(
            "Z",
            typeof(double),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnZChanged))
        );

        public double Z
        {
            get { return (double)GetValue(ZProperty); }
            set { SetValue(ZProperty, (double)value); }
        }

        static void OnZChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // Z

        #region State

        /// <summary>
        /// Regular by default. PrepareLogicalCoordinates sets Missing when none of Y, From or Open
        /// is present. Interpolated makes ActualMarkerStyle and ActualChartKind use the series'
        /// missing-point settings.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State",
            typeof(DataPointState),
            typeof(DataPoint),
            new PropertyMetadata(DataPointState.Regular, new PropertyChangedCallback(OnStateChanged))
        );

        public DataPointState State
        {
            get { return (DataPointState)GetValue(StateProperty); }
            set { SetValue(StateProperty, (DataPointState)value); }
        }

        static void OnStateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }

        #endregion // State

        #region Shift

        /// <summary>
        /// A change refreshes the visual. The value is also copied into dynamic-series data items
        /// when the series has a ShiftValueBinding.
        /// </summary>
        public static readonly DependencyProperty ShiftProperty = DependencyProperty.Register(
            "Shift",
            typeof(double),
            typeof(DataPoint),
            new PropertyMetadata(0.0d, new PropertyChangedCallback(OnShiftChanged))
        );

        public double Shift
        {
            get { return (double)GetValue(ShiftProperty); }
            set { SetValue(ShiftProperty, (double)value); }
        }

        static void OnShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
            dataPoint.UpdateAfterPropertyChanged();
        }

        #endregion // Shift

        #region Color

        /// <summary>
        /// An alpha of 0 tells ActualColor to pick a palette or series colour instead of this one.
        /// A change refreshes the visual.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color",
            typeof(Color),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnColorChanged))
        );

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, (Color)value); }
        }

        static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
            dataPoint.UpdateAfterPropertyChanged();
        }
        #endregion // Color

        #region From

        /// <summary>
        /// Lower end of a ranged value. When Y is null and From is set, PrepareLogicalCoordinates
        /// throws unless To is also set.
        /// </summary>
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register(
           "From",
           typeof(object),
           typeof(DataPoint),
           new PropertyMetadata(new PropertyChangedCallback(OnFromChanged))
       );

        public object From
        {
            get { return GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        static void OnFromChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // From

        #region To

        public static readonly DependencyProperty ToProperty = DependencyProperty.Register(
           "To",
           typeof(object),
           typeof(DataPoint),
           new PropertyMetadata(new PropertyChangedCallback(OnToChanged))
       );

        public object To
        {
            get { return GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        static void OnToChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // To

        #region Open

        /// <summary>
        /// Financial opening value. Used for the Y range when Y and From are null, and required by
        /// the candlestick and OHLC device step.
        /// </summary>
        public static readonly DependencyProperty OpenProperty = DependencyProperty.Register(
           "Open",
           typeof(object),
           typeof(DataPoint),
           new PropertyMetadata(new PropertyChangedCallback(OnOpenChanged))
       );

        public object Open
        {
            get { return GetValue(OpenProperty); }
            set { SetValue(OpenProperty, value); }
        }

        static void OnOpenChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // Open

        #region Low

        /// <summary>
        /// Optional. When null, the device step uses the smaller of the open and close device Y
        /// values, and GetLogicalYValueRange maps it as it is.
        /// </summary>
        public static readonly DependencyProperty LowProperty = DependencyProperty.Register(
           "Low",
           typeof(object),
           typeof(DataPoint),
           new PropertyMetadata(new PropertyChangedCallback(OnLowChanged))
       );

        public object Low
        {
            get { return GetValue(LowProperty); }
            set { SetValue(LowProperty, value); }
        }

        static void OnLowChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // Low

        #region High

        /// <summary>
        /// Optional. When null, the device step uses the larger of the open and close device Y
        /// values.
        /// </summary>
        public static readonly DependencyProperty HighProperty = DependencyProperty.Register(
           "High",
           typeof(object),
           typeof(DataPoint),
           new PropertyMetadata(new PropertyChangedCallback(OnHighChanged))
       );

        public object High
        {
            get { return GetValue(HighProperty); }
            set { SetValue(HighProperty, value); }
        }

        static void OnHighChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // High

        #region Close

        /// <summary>
        /// Required by the candlestick and OHLC device step. ActualColor compares it with Open to
        /// pick the up or down palette colour.
        /// </summary>
        public static readonly DependencyProperty CloseProperty = DependencyProperty.Register(
           "Close",
           typeof(object),
           typeof(DataPoint),
           new PropertyMetadata(new PropertyChangedCallback(OnCloseChanged))
       );

        public object Close
        {
            get { return GetValue(CloseProperty); }
            set { SetValue(CloseProperty, value); }
        }

        static void OnCloseChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }
        #endregion // Close

        #region Highlighted

        /// <summary>
        /// Persistent highlight. ActualHighlighted ORs it with DynamicHighlighted, and the result
        /// brightens ActualColor.
        /// </summary>
        public static readonly DependencyProperty HighlightedProperty = DependencyProperty.Register(
            "Highlighted",
            typeof(bool),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnHighlightedChanged))
        );

        public bool Highlighted
        {
            get { return (bool)GetValue(HighlightedProperty); }
            set { SetValue(HighlightedProperty, (bool)value); }
        }

        static void OnHighlightedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
            dataPoint.UpdateAfterPropertyChanged();
        }
        #endregion // Highlighted

        #region MarkerStyle

        /// <summary>
        /// Point-level marker style. When null, ActualMarkerStyle uses the series style, with a
        /// separate series style for interpolated points.
        /// </summary>
        public static readonly DependencyProperty MarkerStyleProperty = DependencyProperty.Register(
            "MarkerStyle",
            typeof(Style),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnMarkerStyleChanged))
        );

        public Style MarkerStyle
        {
            get { return (Style)GetValue(MarkerStyleProperty); }
            set { SetValue(MarkerStyleProperty, (Style)value); }
        }

        static void OnMarkerStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
            dataPoint.UpdateAfterPropertyChanged();
        }
        #endregion // MarkerStyle

        #region MarkerSize

        /// <summary>
        /// The metadata default is 10, but ActualMarkerSize uses this value only when Utils.IsSet
        /// reports it set on the point.
        /// </summary>
        public static readonly DependencyProperty MarkerSizeProperty = DependencyProperty.Register(
            "MarkerSize",
            typeof(double),
            typeof(DataPoint),
            new PropertyMetadata(10.0d, new PropertyChangedCallback(OnMarkerSizeChanged))
        );

        public double MarkerSize
        {
            get { return (double)GetValue(MarkerSizeProperty); }
            set { SetValue(MarkerSizeProperty, (double)value); }
        }

        static void OnMarkerSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
            dataPoint.UpdateAfterPropertyChanged();
        }
        #endregion // MarkerSize

        #region MarkerVisible

        /// <summary>
        /// Read by ActualMarkerVisible only when Utils.IsSet reports it set on the point; otherwise
        /// the series setting applies.
        /// </summary>
        public static readonly DependencyProperty MarkerVisibleProperty = DependencyProperty.Register(
            "MarkerVisible",
            typeof(bool),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnMarkerVisibleChanged))
        );

        public bool MarkerVisible
        {
            get { return (bool)GetValue(MarkerVisibleProperty); }
            set { SetValue(MarkerVisibleProperty, (bool)value); }
        }

        static void OnMarkerVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
            dataPoint.UpdateAfterPropertyChanged();
        }
        #endregion // MarkerVisible

        #region MarkerStroke

        public static readonly DependencyProperty MarkerStrokeProperty = DependencyProperty.Register(
            "MarkerStroke",
            typeof(Brush),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnMarkerStrokeChanged))
        );

        public Brush MarkerStroke
        {
            get { return (Brush)GetValue(MarkerStrokeProperty); }
            set { SetValue(MarkerStrokeProperty, (Brush)value); }
        }

        static void OnMarkerStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
            dataPoint.UpdateAfterPropertyChanged();
        }
        #endregion // MarkerStroke

        #region MarkerStrokeThickness

        /// <summary>
        /// Read by ActualMarkerStrokeThickness only when set on the point; otherwise the series
        /// thickness applies.
        /// </summary>
        public static readonly DependencyProperty MarkerStrokeThicknessProperty = DependencyProperty.Register(
            "MarkerStrokeThickness",
            typeof(double),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnMarkerStrokeThicknessChanged))
        );

        public double MarkerStrokeThickness
        {
            get { return (double)GetValue(MarkerStrokeThicknessProperty); }
            set { SetValue(MarkerStrokeThicknessProperty, (double)value); }
        }

        static void OnMarkerStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
            dataPoint.UpdateAfterPropertyChanged();
        }
        #endregion // MarkerStrokeThickness

        #region MarkerFill

        /// <summary>
        /// A non-null value wins in ActualMarkerFill over every series or colour-derived fill.
        /// </summary>
        public static readonly DependencyProperty MarkerFillProperty = DependencyProperty.Register(
            "MarkerFill",
            typeof(Brush),
            typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnMarkerFillChanged))
        );

        public Brush MarkerFill
        {
            get { return (Brush)GetValue(MarkerFillProperty); }
            set { SetValue(MarkerFillProperty, (Brush)value); }
        }

        static void OnMarkerFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
            dataPoint.UpdateAfterPropertyChanged();
        }

        #endregion // MarkerFill

        #region ValueFormattingString

        /// <summary>
        /// The default is "G", but ActualValueFormattingString uses this value only when it is set
        /// on the point. Otherwise the series string applies.
        /// </summary>
        public static readonly DependencyProperty ValueFormattingStringProperty = DependencyProperty.Register(
            "ValueFormattingString",
            typeof(string),
            typeof(DataPoint),
            new PropertyMetadata("G", new PropertyChangedCallback(OnValueFormattingStringChanged))
        );

        public string ValueFormattingString
        {
            get { return (string)GetValue(ValueFormattingStringProperty); }
            set { SetValue(ValueFormattingStringProperty, (string)value); }
        }

        static void OnValueFormattingStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        }

        #endregion // ValueFormattingString

        // ---------------
        //
        // Properties
        //
        // ---------------
        void UpdateAfterPropertyChanged()
        {
            // Shared refresh for appearance properties. It needs a Series with an owning chart,
            // and it runs only when ChartState is beyond ProjectingData, which relies on the order
            // of the ChartState values. It then rebuilds the visual in place and tells the series
            // that the point changed.
            if (this.Series != null && this.Chart != null)
            {
                if (this.Chart.ChartState > ChartState.ProjectingData)
                {
                    this.UpdateVisual();
                    this.Series.NotifyPointChanged(this);
                }
            }
        }

        internal string ActualValueFormattingString
        {
            get
            {
                // A locally set value wins; otherwise the series' resolved string is used, which
                // needs Series to be non-null.
                if (Utils.IsSet(DataPoint.ValueFormattingStringProperty, this))
                    return this.ValueFormattingString;

                return this.Series.ActualValueFormattingString;
            }
        }

        /// <summary>
        /// When true, ActualMarkerVisible returns true regardless of point or series settings.
        /// </summary>
        internal bool MarkerVisibilityEnforced
        {
            set;
            get;
        }

        // MarkerVisible (Resolved)
        internal bool ActualMarkerVisible
        {
            get
            {
                // Resolution order: the enforced flag, then a value set on the point, then the
                // series' resolved visibility.
                if (this.MarkerVisibilityEnforced)
                    return true;

                if (Utils.IsSet(DataPoint.MarkerVisibleProperty, this))
                    return this.MarkerVisible;

                return this.Series.ActualMarkerVisible;
            }
        }

        // MarkerSize (Resolved)
        internal double ActualMarkerSize
        {
            get
            {
                // Resolution order: the point's own MarkerSize, then a MarkerSize set on the
                // series, then bubble sizing from Z, then the series' resolved size. Example: Z 30
                // and sizing factor 1.2 give Math.Sqrt(36) = 6 for ScaleByArea, but 36 for width
                // or height scaling.
                if (Utils.IsSet(DataPoint.MarkerSizeProperty, this))
                    return this.MarkerSize;

                if (Utils.IsSet(SeriesBase.MarkerSizeProperty, this.Series))
                    return this.Series.MarkerSize;

                if (this.ActualChartKind == ChartKind.Bubble)
                {
                    // The square root makes the marker's area, not its width, grow in proportion
                    // to Z.
                    if (this.ActualScalingType == ScalingType.ScaleByArea) 
                        return Math.Sqrt(this.Z * this.ActualBubbleSizingFactor);

                    else if (this.ActualScalingType == ScalingType.ScaleByWidth)
                        return this.Z * this.ActualBubbleSizingFactor;

                    else   // Height
                        return this.Z * this.ActualBubbleSizingFactor;
                }

                return this.Series.ActualMarkerSize;
            }
        }

        // MarkerStyle (Resolved)
        internal Style ActualMarkerStyle
        {
            get
            {
                // Tested for null rather than with Utils.IsSet. An interpolated point without its
                // own style takes the series' missing-point style.
                if (this.MarkerStyle != null)
                    return this.MarkerStyle;

                if (this.State == DataPointState.Interpolated)
                    return this.Series.ActualMissingPointMarkerStyle;

                return this.Series.ActualMarkerStyle;
            }
        }

        // MarkerStroke (Resolved)
        internal Brush ActualMarkerStroke
        {
            get
            {
                // A null stroke falls back to the series' resolved stroke.
                if (this.MarkerStroke != null)
                    return this.MarkerStroke;

                return this.Series.ActualMarkerStroke;
            }
        }

        // MarkerStrokeThickness (Resolved)
        internal double ActualMarkerStrokeThickness
        {
            get
            {
                // Uses Utils.IsSet because a double has no null state that could mean 'unset'.
                if (Utils.IsSet(DataPoint.MarkerStrokeThicknessProperty, this))
                    return this.MarkerStrokeThickness;

                return this.Series.ActualMarkerStrokeThickness;
            }
        }


        // MarkerFill (Resolved)
        internal Brush ActualMarkerFill
        {
            get
            {
                // Resolution order: the point's MarkerFill, then the point's own colour brush for
                // Bubble and Marker kinds, then the series fill. If that is null too, a new brush
                // is made from ActualColor passed through Utils.Highlight with 1.3 and 128.
                if (this.MarkerFill != null)
                    return this.MarkerFill;

                if (this.ActualChartKind == ChartKind.Bubble || this.ActualChartKind == ChartKind.Marker)
                    return this.Brush;

                Brush seriesColor = this.Series.ActualMarkerFill;

                if (seriesColor != null)
                    return seriesColor;

                return new SolidColorBrush(Utils.Highlight(this.ActualColor, 1.3, 128));
            }
        }



        // Label (Resolved)
        public string ActualLabel
        {
            get
            {
                // Resolution order: Label, then LegendText, then X formatted by the chart's X axis
                // dimension with an empty format. This reads the owning chart's XAxis, not the
                // series' XAxis.
                if (String.IsNullOrEmpty(this.Label) == false)
                    return this.Label;

                if (String.IsNullOrEmpty(this.LegendText) == false)
                    return this.LegendText;

                return this.Series.OwningChart.XAxis.Dimension.Format(X, "");
            }
        }

        public Chart Chart
        {
            // Null while the point has no Series. Callers such as OnSelectedChanged and
            // UpdateAfterPropertyChanged check for that.
            get
            {
                if (this.Series != null)
                    return this.Series.OwningChart;

                return null;
            }
        }

        /// <summary>
        /// A plain field setter with no notification or binding. DefineBindings needs Series and
        /// its chart in place before BindToData is called.
        /// </summary>
        public Series Series
        {
            get { return series; }
            set { series = value; }
        }

        internal Axis XAxis
        {
            // Delegates to the series' axis, so the point follows whichever axis its series is
            // attached to.
            get { return this.Series.XAxis; }
        }

        internal Axis YAxis
        {
            get { return this.Series.YAxis; }
        }

        public Brush Brush
        {
            // Builds a new SolidColorBrush on every read, so it reflects the current ActualColor,
            // including any selection inversion and highlight.
            get
            {
                return new SolidColorBrush(this.ActualColor);
            }
        }

      

        // ---------------
        //
        // Data Binding
        //
        // ---------------

        // Angle0 (Resolved)
        internal double Angle0
        {
            get
            {
                // The first slice, which has no PreviousDataPoint, starts at 0 degrees. Every
                // other slice starts at its predecessor's end angle.
                if (PreviousDataPoint == null)
                    return 0;

                return PreviousDataPoint.Angle1;
            }
        }

        // Angle1 (Resolved)
        internal double Angle1
        {
            get
            {
                // Cumulative end angle in degrees. AccumulatedY is assigned by other code.
                // Example: AccumulatedY 30 with Sum 120 gives 30 / 120 * 360 = 90.
                return this.AccumulatedY / this.Series.Sum * 360;
        }
        }


        // ActualAngle0
        internal double ActualAngle0
        {
            get
            {
                // When the series sums to zero, the first slice spans a fixed 0 to 359.99 before
                // transformation, instead of dividing by the zero Sum.
                if ((this.Series.Sum == 0) && this.PreviousDataPoint == null)
                    return this.TransformedAngle(0);

                return this.TransformedAngle(this.Angle0);
            }
        }   
        
        // ActualAngle1
        internal double ActualAngle1
        {
            get
            {
                // The zero-sum first slice ends at 359.99, which TransformedAngle maps to just
                // short of the series end angle.
                if ((this.Series.Sum == 0) && this.PreviousDataPoint == null)
                    return this.TransformedAngle(359.99);

                return this.TransformedAngle(this.Angle1);
            }
        }

        /// <summary>
        /// Maps a 0 to 360 angle onto the series' begin-to-end sweep.
        /// </summary>
        double TransformedAngle(double angle)
        {
            // The end angle is raised by whole turns until it is not below the begin angle, and
            // the result is then interpolated linearly. Example: begin 90 and end 0 give a start
            // of 360. Angle 180 gives f = 0.5, so 0.5 * 360 + 0.5 * 90 = 225.
            double start = this.Series.EndPieDoughnutAngle;     
            while (start < this.Series.BeginPieDoughnutAngle)
                start += 360;

            double f = angle / 360;

            return f * start + (1 - f) * this.Series.BeginPieDoughnutAngle;
        }



        // StackedY - the accumulating Y value for all stacked points upon this one              
        internal double StackedY
        {
            get
            {
                double StackedY = 0;

                for (DataPoint dataPoint = this; dataPoint != null; dataPoint = dataPoint.StackingDataPoint)
                {
                    double yValue;
                    try
                    {
                        yValue = Convert.ToDouble(dataPoint.Y);
                    }
                    catch
                    {
                        throw new Exception("Series '" + dataPoint.Series.Id + "' cannot be stacked.");
                    }

                    StackedY += yValue;
                }

                return StackedY;
            }
        }

        /// <summary>
        /// Needs the point to be in a series that is attached to a chart, and throws otherwise.
        /// Each value binding defined on the series is applied to the matching dependency property,
        /// and the bindings resolve against the DataContext set by BindToData.
        /// </summary>
        void DefineBindings()
        {
            if (this.Chart == null)
            {
                throw new Exception("Data points can only be defined using 'Chart.DataSource' property.");
            }

            this.DefineBinding(this.series.SeriesValueBinding, DataPoint.SeriesNameProperty);
            this.DefineBinding(this.series.XValueBinding, DataPoint.XProperty);
            this.DefineBinding(this.series.YValueBinding, DataPoint.YProperty);
            this.DefineBinding(this.series.ZValueBinding, DataPoint.ZProperty);
            this.DefineBinding(this.series.ChartKindValueBinding, DataPoint.ChartKindProperty);
            this.DefineBinding(this.series.LabelValueBinding, DataPoint.LabelProperty);

            this.DefineBinding(this.series.ShiftValueBinding, DataPoint.ShiftProperty);
            this.DefineBinding(this.series.ColorValueBinding, DataPoint.ColorProperty);

            this.DefineBinding(this.series.FromValueBinding, DataPoint.FromProperty);
            this.DefineBinding(this.series.ToValueBinding, DataPoint.ToProperty);

            this.DefineBinding(this.series.OpenValueBinding, DataPoint.OpenProperty);
            this.DefineBinding(this.series.CloseValueBinding, DataPoint.CloseProperty);
            this.DefineBinding(this.series.HighValueBinding, DataPoint.HighProperty);
            this.DefineBinding(this.series.LowValueBinding, DataPoint.LowProperty);
        }

        void DefineBinding(Binding binding, DependencyProperty property)
        {
            // A null binding leaves the property at its default or locally set value.
            if (binding != null)
            {
                this.SetBinding(property, binding);
            }
        }

        /// <summary>
        /// The DataContext is assigned before the bindings are created, so each binding resolves
        /// against this source item.
        /// </summary>
        internal void BindToData(object source)
        {
            this.DataContext = source;
            this.DefineBindings();
        }

        /// <summary>
        /// Builds a data item from the point's current values. It creates objectType through its
        /// parameterless constructor. Then, for each value binding the series defines, it writes
        /// the matching value into a property found by name. X goes to XValuePath without a prefix,
        /// and the others are prefixed with SeriesName; for example, series name Sales writes Y
        /// into SalesYValuePath. An absent property name makes GetProperty return null, and the
        /// following SetValue call throws.
        /// </summary>
        internal object CreateDataContextObjectForDynamicSeries(Type objectType)
        {
            object obj = Activator.CreateInstance(objectType);
            PropertyInfo prop;

            if (this.Series.XValueBinding != null)
            {
                prop = objectType.GetProperty("XValuePath");
                prop.SetValue(obj, this.X, null);
            }

            if (this.Series.YValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "YValuePath");
                prop.SetValue(obj, this.Y, null);
            }

            if (this.Series.ZValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "ZValuePath");
                prop.SetValue(obj, this.Z, null);
            }

            if (this.Series.ChartKindValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "ChartKindValuePath");
                prop.SetValue(obj, this.ChartKind, null);
            }

            if (this.Series.LabelValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "LabelValuePath");
                prop.SetValue(obj, this.Label, null);
            }

            if (this.Series.ShiftValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "ShiftValuePath");
                prop.SetValue(obj, this.Shift, null);
            }

            if (this.Series.ColorValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "ColorValuePath");
                prop.SetValue(obj, this.Color, null);
            }

            if (this.Series.FromValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "FromValuePath");
                prop.SetValue(obj, this.From, null);
            }

            if (this.Series.ToValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "ToValuePath");
                prop.SetValue(obj, this.To, null);
            }

            if (this.Series.OpenValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "OpenValuePath");
                prop.SetValue(obj, this.Open, null);
            }

            if (this.Series.CloseValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "CloseValuePath");
                prop.SetValue(obj, this.Close, null);
            }

            if (this.Series.LowValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "LowValuePath");
                prop.SetValue(obj, this.Low, null);
            }

            if (this.Series.HighValueBinding != null)
            {
                prop = objectType.GetProperty(this.SeriesName + "HighValuePath");
                prop.SetValue(obj, this.High, null);
            }

            return obj;
        }

        // ---------------
        //
        // State
        //
        // ---------------

        #region Animation
        internal double X0Target { get; set; }

        /// <summary>
        /// X0Target, X1Target, Y0Target and Y1Target are opposite corners in target space.
        /// PrepareTargetCoordinates writes them and DistanceFromViewPoint reads them.
        /// </summary>
        internal double X1Target { get; set; }

        internal double Y0Target { get; set; }

        internal double Y1Target { get; set; }


        #endregion
        #region Geometry

        // The logical/device geometry of the current data point in various coordinate systems and units.

        // XLogical, X0Logical, X1Logical, YLogical, Y0Logical, Y1Logical
        internal double XLogical { get; set; }

        /// <summary>
        /// X0Logical to X1Logical is the X slot after the series merge fractions. Y0Logical to
        /// Y1Logical is the point's base-to-top or low-to-high span.
        /// </summary>
        internal double X0Logical { get; set; }

        internal double X1Logical { get; set; }

        internal double YLogical { get; set; }

        internal double Y0Logical { get; set; }

        internal double Y1Logical { get; set; }

        // XDevice
        internal double XDevice { get; set; }

        // Financial values
        internal double YOpenDevice { get; set; }
        /// <summary>
        /// YOpenDevice, YHighDevice, YLowDevice, YCloseDevice and XDevice are written only for
        /// candlestick and OHLC kinds. Points skipped as out of range keep their previous values.
        /// </summary>
        internal double YHighDevice { get; set; }       
        internal double YLowDevice { get; set; }

        internal double YCloseDevice { get; set; }

        /// <summary>
        /// Set only by the financial device step. It is true when the slot centre lies outside the
        /// X axis logical range.
        /// </summary>
        internal bool ToSkip { get; set; }

        /// <summary>
        /// The order is required: the target and financial steps read the X0/X1 and Y0/Y1 logical
        /// values that the first step writes.
        /// </summary>
        internal void PrepareForRendering()
        {
            this.PrepareLogicalCoordinates();
            this.PrepareTargetCoordinates();
            this.PrepareFinancialDeviceCoordinates();
        }

        // Step1. Obtain X/Y/Z logical coordinates

        internal void PrepareLogicalCoordinates()
        {
            Series series = this.Series;
            SeriesMapping mapping = series.Mapping;   
     
            // X
            this.XLogical = this.XAxis.Data2Logical(this.X);
            // The slot bounds come from the axis dimension, and the slot is then narrowed by the
            // series' MergeX0 and MergeX1 fractions. Example: slot 2 to 3 with MergeX0 0.25 and
            // MergeX1 0.75 gives 2.25 to 2.75.
            this.X0Logical = this.XAxis.Dimension.LogicalMin(this.X);
            this.X1Logical = this.XAxis.Dimension.LogicalMax(this.X);

            double range = this.X1Logical - this.X0Logical;

            // X1 is computed before X0 is shifted, because both fractions are measured from the
            // original X0.
            this.X1Logical = this.X0Logical + this.Series.MergeX1 * range;
            this.X0Logical += this.Series.MergeX0 * range;

            // Y


            if (this.Y != null && this.YAxis != null && this.YAxis.Dimension != null )
            {
                // A non-stacked point spans from the axis reference value up to Y. A stacked point
                // starts at the StackedY of the point below it. Example: if the two points below
                // have Y values 6 and 4, the base is 10, so a Y of 5 spans 10 to 15.
                this.YLogical = this.YAxis.Data2Logical(this.Y);

                if (this.StackingDataPoint != null)
                {
                    this.Y0Logical = this.StackingDataPoint.StackedY;
                    this.Y1Logical = this.Y0Logical + this.YLogical;
                }
                else
                {
                    this.Y1Logical = this.YLogical;

                    if (this.YAxis != null)
                        this.Y0Logical = this.YAxis.ActualReferenceValue;
                    else
                        this.Y0Logical = 0;
                }

                if (this.TopOfDataPointStack != null)
                {
                    // Percent stacking scales both ends so that the stack total maps to 100.
                    // Example: a total of 40 turns 10 to 15 into 25 to 37.5. A total of zero or
                    // less leaves the values unscaled.
                    double topStackedY = this.TopOfDataPointStack.StackedY;

                    if (topStackedY > 0)  // 100% of height
                    {
                        this.Y0Logical *= 100.0 / topStackedY;
                        this.Y1Logical *= 100.0 / topStackedY;
                    }
                }
            }
            else // Ranged data, markers, or financial points
            {
                // Ranged case: From and To are mapped through the Y axis. Otherwise Open seeds
                // both ends, and Close, Low and High widen the range to the overall minimum and
                // maximum. Example: Open 10, Close 12, Low 9, High 14 gives 9 to 14. These
                // financial values are taken as raw doubles, not mapped through the axis.
                if (this.From != null)
                {
                    if (this.To == null)
                        throw new Exception("In data point '" + this.X.ToString() + "' value 'From' is defined but value 'To' is not.");

                    this.Y0Logical = this.YAxis.Data2Logical(this.From);
                    this.Y1Logical = this.YAxis.Data2Logical(this.To);
                }
                else if (this.Open != null)
                {
                    this.Y0Logical = Convert.ToDouble(Open);
                    this.Y1Logical = Convert.ToDouble(Open);

                    double tempDouble = 0;

                    if (this.Close != null)
                    {
                        tempDouble = Convert.ToDouble(this.Close);

                        this.Y0Logical = Math.Min(this.Y0Logical, tempDouble);
                        this.Y1Logical = Math.Max(this.Y1Logical, tempDouble);
                    }

                    if (this.Low != null)
                    {
                        tempDouble = Convert.ToDouble(this.Low);

                        this.Y0Logical = Math.Min(this.Y0Logical, tempDouble);
                        this.Y1Logical = Math.Max(this.Y1Logical, tempDouble);
                    }

                    if (this.High != null)
                    {
                        tempDouble = Convert.ToDouble(this.High);

                        this.Y0Logical = Math.Min(this.Y0Logical, tempDouble);
                        this.Y1Logical = Math.Max(this.Y1Logical, tempDouble);
                    }

                    
                }
                else
                {
                    // Y0Logical and Y1Logical keep whatever values they had before.
                    this.State = DataPointState.Missing;
                }
            }
        }


        // Step2.
        private void PrepareTargetCoordinates()
        {
            // When the series has no Y axis, the target values keep whatever they held before.
            Series series = this.Series;
            CoordinateSystem coordinateSystem = series.CoordinateSystem;
            Axis y = series.YAxis;

            if (y != null)
            {
                // Step1. Prepare Target X,Y based on Logical X,Y

                double f = series.RelativePointSpace * 0.5;
                double f1 = (1 - series.RelativePointSpace * 0.5);

                double x1 = f1 * this.X1Logical + (1 - f1) * this.X0Logical;
                double x0 = f * this.X1Logical + (1 - f) * this.X0Logical;

                Point p0 = coordinateSystem.Logical2Target(x0, Y0Logical);
                Point p1 = coordinateSystem.Logical2Target(x0, Y1Logical);
                Point p2 = coordinateSystem.Logical2Target(x1, Y0Logical);
                Point p3 = coordinateSystem.Logical2Target(x1, Y1Logical);

                // The target corners come from (x0, Y0Logical) and (x1, Y1Logical).
                this.X0Target = p0.X;
                this.X1Target = p3.X;
                this.Y0Target = p0.Y;
                this.Y1Target = p3.Y;
            }
        }


        private void PrepareFinancialDeviceCoordinates()
        {
            // Applies only to candlestick and OHLC kinds. It uses the slot centre, skips points
            // outside the X axis logical range, and throws if Open or Close is missing.
            if (this.ActualChartKind == ChartKind.Candlestick || this.ActualChartKind == ChartKind.OpenHighLowClose)
            {
                Series series = this.Series;
                CoordinateSystem coordinateSystem = series.CoordinateSystem;
                Axis y = series.YAxis;

                this.ToSkip = false;

                // Example: slot 2.25 to 2.75 gives a centre of 2.5, which must lie within the axis
                // logical minimum and maximum.
                double xLog = (this.X0Logical + this.X1Logical) * 0.5;
                if (xLog < this.XAxis.LogicalMinValue || xLog > this.XAxis.LogicalMaxValue)
                {
                    this.ToSkip = true;
                    return;
                }
                
                if (this.Open == null)
                    throw new Exception("Data point '" + this.X.ToString() + "' doesn't have the 'Open' value.");

                Point p = coordinateSystem.Logical2Device(xLog, this.YAxis.Data2Logical(this.Open), 0);

                this.XDevice = p.X;
                this.YOpenDevice = p.Y;

                if (this.Close == null)
                    throw new Exception("Data point '" + this.X.ToString() + "' doesn't have the 'Close' value.");

                p = coordinateSystem.Logical2Device(xLog, this.YAxis.Data2Logical(this.Close), 0);
                this.YCloseDevice = p.Y;

                if (this.High == null)
                    this.YHighDevice = Math.Max(this.YOpenDevice, this.YCloseDevice);
                else
                {
                    p = coordinateSystem.Logical2Device(xLog, this.YAxis.Data2Logical(this.High), 0);
                    this.YHighDevice = p.Y;
                }

                if (this.Low == null)
                    this.YLowDevice = Math.Min(this.YOpenDevice, this.YCloseDevice);
                else
                {
                    p = coordinateSystem.Logical2Device(xLog, this.YAxis.Data2Logical(this.Low), 0);
                    this.YLowDevice = p.Y;
                }
            }
        }

        #region Target rendering

        internal DataPointVisualBuilder Builder
        {
            get
            {
                // PrepareForBuilding runs only when a new builder is chosen. A cached builder that
                // still accepts this point is reused as it is.
                if (this.builder == null || this.builder.CanBuild(this) == false)
                {
                    this.builder = DataPointVisualBuilder.GetBuilder(this);
                    this.builder.PrepareForBuilding();
                }

                return this.builder;
            }
        }

        internal void BuildVisual()
        {
            // Replaces the node's visual with a newly built one. An explicitly assigned Animator
            // is then retargeted to the new Main part.
            this.ObjectModelNode.Visual = this.Builder.BuildVisual();

            if (this.Animator != null && this.MainVisual != null)
                this.Animator.TargetObject = this.MainVisual;
        }

        internal void UpdateVisual()
        {
            // Unlike BuildVisual, this keeps the existing visual object and swaps its elements, so
            // BuildVisual must have run first.
            this.ObjectModelNode.Visual.ReplaceElements(this.Builder.BuildVisual());

            if (this.Animator != null && this.MainVisual != null)
                this.Animator.TargetObject = this.MainVisual;
        }

        internal FrameworkElement MainVisual
        {
            get
            {
                // The 'as' cast yields null when the Main part is absent or is not a
                // FrameworkElement.
                if (this.ObjectModelNode.Visual != null)
                    return this.ObjectModelNode.Visual["Main"] as FrameworkElement;

                return null;
            }
        }

        internal FrameworkElement ShadowVisual
        {
            get
            {
                // Null when there is no visual or no Shadow part.
                if (this.ObjectModelNode.Visual != null)
                    return this.ObjectModelNode.Visual["Shadow"] as FrameworkElement;

                return null;
            }
        }

        internal FrameworkElement AnnotationVisual
        {
            get
            {
                // Null when there is no visual or no Annotation part.
                if (this.ObjectModelNode.Visual != null)
                    return this.ObjectModelNode.Visual["Annotation"] as FrameworkElement;

                return null;
            }
        }

        internal Marker MarkerVisual
        {
            get
            {
                // The Marker part is cast to Marker, so any other element type yields null.
                if (this.ObjectModelNode.Visual != null)
                    return this.ObjectModelNode.Visual["Marker"] as Marker;

                return null;
            }
        }

        #endregion // Target rendering

        #endregion // Geometry

        #region Helper Methods

        // View-related helper stuff


        // DistanceFromViewPoint
        internal double DistanceFromViewPoint()
        {
            // Recomputes all coordinates first, then measures how far the point's target rectangle
            // is from the view point. On each axis the distance is the gap to the nearest edge, or
            // zero when the view point lies within that span.
            CoordinateSystem coordinateSystem = this.Series.CoordinateSystem;
            this.PrepareForRendering();

            Point viewPointTarget = coordinateSystem.GetTargetViewPoint();

            double xVP = viewPointTarget.X;
            double yVP = viewPointTarget.Y;

            // X

            double dataPointCenterX = xVP;
            double min = Math.Min(this.X0Target, this.X1Target);
            double max = Math.Max(this.X0Target, this.X1Target);

            if (max < xVP)
                dataPointCenterX = max;

            if (min > xVP)
                dataPointCenterX = min;


            // Y

            double dataPointCenterY = yVP;
            double min1 = Math.Min(this.Y0Target, this.Y1Target);
            double max1 = Math.Max(this.Y0Target, this.Y1Target);

            if (max1 < yVP)
                dataPointCenterY = max1;

            if (min1 > yVP)
                dataPointCenterY = min1;

            double dX = Math.Abs(dataPointCenterX - xVP);
            double dY = Math.Abs(dataPointCenterY - yVP);

            // X gaps are weighted 1000 times Y gaps. Example: X span 2 to 4 with view X 5 gives dX
            // 1; a Y span containing the view Y gives dY 0, so the result is 1000.
            dX *= 1000;

            return dX + dY;
        }


        internal bool InXRange
        {
            get
            {
                // Charts that are not in the Xy category count every point as in range.
                if (this.ChartCategory != ChartCategory.Xy)
                    return true;

                DataDimension dataDimension = this.XAxis.Dimension;

                double q = dataDimension.Logical(this.X);

                // A null axis bound is open-ended through Double.MinValue or Double.MaxValue, and
                // both comparisons include the bound itself.
                double min = this.XAxis.MinValue == null ? Double.MinValue : dataDimension.Logical(this.XAxis.MinValue);
                double max = this.XAxis.MaxValue == null ? Double.MaxValue : dataDimension.Logical(this.XAxis.MaxValue);

                return min <= q && q <= max;
            }
        }

        internal DataTemplate DataPointAnnotationTemplate
        {
            get { return this.Series.ActualDataPointAnnotationTemplate; }
        }

        internal void GetLogicalYValueRange(out double min, out double max)
        {
            // With Y, both ends are Y1Logical, the stacked and scaled top, so
            // PrepareLogicalCoordinates must have run. Ranged points map From and To afresh.
            // Financial points map Low and High and ignore Open and Close.
            if (this.Y != null)
            {
                min = this.Y1Logical;
                max = this.Y1Logical;
                return;
            }

            if (this.From != null)
            {
                min = this.YAxis.Data2Logical(this.From);
                max = this.YAxis.Data2Logical(this.To);
                return;
            }

            // Open / Hight/ Low / Close
            min = this.YAxis.Data2Logical(this.Low);
            max = this.YAxis.Data2Logical(this.High);
        }

        /// <summary>
        /// Getting Builder can itself prepare a newly chosen builder, so PrepareForBuilding may run
        /// twice on that call.
        /// </summary>
        internal Point Relative2Device(double xRelative, double yRelative, double zRelative)
        {
            this.Builder.PrepareForBuilding(); // To make sure property are up to date (we could have single point update)
            return this.Builder.Relative2Device(xRelative, yRelative, zRelative);
        }


        internal ChartCategory ChartCategory
        {
            // Taken from the chart's root series, so every point in a chart reports the same
            // category.
            get { return this.Series.OwningChart.RootSeries.GetChartCategory(); }
        }

        internal double R0
        {
            // R0 and R1 are the series' doughnut radii, shared by every slice.
            get { return this.Series.DoughnutR0; }
        }

        internal double R1
        {
            get { return this.Series.DoughnutR1; }
        }

        /// <summary>
        /// Running Y total that Angle1 divides by Series.Sum. It is assigned from outside this
        /// class.
        /// </summary>
        internal double AccumulatedY { get; set; }

        internal int Index
        {
            // A linear IndexOf search on each read. It returns -1 when the point is not in its
            // series' DataPoints.
            get { return this.series.DataPoints.IndexOf(this); }
        }

        #endregion // HelperMethods

        #region ResolvedProperties

        internal Color ActualColor
        {
            get
            {
                // A pie series whose Sum is zero paints every slice with the fixed opaque RGB 240,
                // 240, 240, ignoring selection and highlight.
                if (this.Series.Sum == 0 && this.Series.IsPieKind)
                    return Color.FromArgb(255, 240, 240, 240);


                Color color = this.Color;

                // Alpha 0 means no explicit colour. Pie kinds take a palette colour by Index.
                // Financial series choose up when Open is below Close, so equal values count as
                // down. All other series use the series colour.
                if (color.A == 0)
                {
                    if (this.Series.IsPieKind)
                        color = this.Series.OwningChart.Palette.PrimaryColors[this.Index];
                    else if (this.Series.IsFinancial)
                    {
                        if (Convert.ToDouble(this.Open) < Convert.ToDouble(this.Close))
                            color = this.Chart.Palette.CandlestickUpColor;
                        else
                            color = this.Chart.Palette.CandlestickDownColor;
                    }
                    else
                        color = this.Series.ActualColor;
                }

                // Inversion is applied before highlighting, so a selected and highlighted point is
                // inverted first and then brightened.
                if (this.Selected && this.Series.ActualSelectionVisualHint == SelectionVisualHint.InvertedColor)
                    color = Utils.Invert(color);

                if (this.ActualHighlighted)
                    color = Utils.Highlight(color);

                return color;
            }
        }


        internal bool ActualHighlighted
        {
            get { return this.Highlighted || this.DynamicHighlighted; }
        }

        internal bool ActualSelected
        {
            // A selected series counts all of its points as selected, while ActualColor checks
            // only the point's own Selected.
            get
            {
                bool actualSelected = this.Selected || this.Series.Selected;
                return actualSelected;
            }
        }

        internal bool ActualShowAnnotation
        {
            get { return this.Series.ShowPointAnnotations; }
        }


        internal bool DynamicHighlighted
        {
            get { return this.dynamicHighlighted; }
            // Unlike UpdateAfterPropertyChanged, this refreshes unconditionally, so it needs a
            // Series and a built visual. Setting the same value again still rebuilds.
            set
            {
                dynamicHighlighted = value; // Internal only and doesn't have to be a property

                this.UpdateVisual();
                this.Series.NotifyPointChanged(this);
            }
        }

        internal ChartKind ActualChartKind
        {
            get
            {
                // Example: a point with ChartKind Pie in a series that resolves to Line renders as
                // Line. An interpolated point uses the series' missing-point kind, and if that is
                // Auto it falls through to the series kind.
                ChartKind ck = this.ChartKind;

                if (ck == ChartKind.Pie || ck == ChartKind.Doughnut)
                    ck = ChartKind.Auto;


                if (this.State == DataPointState.Interpolated)
                    ck = this.Series.MissingPointChartKind;

                if (ck != ChartKind.Auto)
                    return ck;

                return this.Series.ActualChartKind;
            }
        }


        internal ScalingType ActualScalingType
        {
            get
            {
                // Every kind other than Bubble reports ScaleByHeight, whatever the series setting.
                if (this.ActualChartKind != ChartKind.Bubble)
                    return ScalingType.ScaleByHeight;

                return this.Series.ScalingType;
            }
        }


        internal double ActualMaximumBubbleSize
        {
            get { return this.Series.MaximumBubbleSize; }
        }

        internal double ActualBubbleSizingFactor
        {
            get { return this.Series.BubbleSizingFactor; }
        }


        #endregion // Resolved properties

        #region Annimation and Transition
        /// <summary>
        /// A plain CLR property that the constructor sets to true. When it is false, Animate
        /// returns without touching any animator.
        /// </summary>
        public bool EnableAnimation
        {
            get;
            set;
        }

        public static readonly DependencyProperty AnimatorProperty =
           DependencyProperty.Register(
               "Animator",
               typeof(Animator),
               typeof(DataPoint),
               new PropertyMetadata(OnAnimatorChanged));

        public Animator Animator
        {
            get { return (Animator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }

        static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dataPoint = (DataPoint)o;
        
            // A new Animator is pointed at the current Main part, which is null before the first
            // build; BuildVisual and UpdateVisual retarget it later. Clearing the property leaves
            // the old animator targeted.
            Animator newValue = e.NewValue as Animator;
            if (newValue != null)
            {
                newValue.TargetObject = dataPoint.MainVisual;
            }
        }

        public Animator ActualAnimator
        {
            // Without an explicit Animator, DataPointAnimator.GetAnimator is called on every read,
            // and its result is not stored.
            get
            {
                if(this.Animator != null)
                    return this.Animator;
                return DataPointAnimator.GetAnimator(this);
            }
        }

        public void Animate(TimeSpan duration)
        {
            if(!this.EnableAnimation) return;
            // A null animator from either source makes the call do nothing.
            Animator animator = this.ActualAnimator;
            if(animator!=null)
                animator.Animate(duration);
        }

        internal double AnimationProgress
        {
            // Set to 1 by the constructor.
            set;
            get;
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            // Format is {SeriesId.X Y=value}. A null X falls back to Index, and an empty series Id
            // drops the prefix. Example: series S1, X 3 and Y 7 give {S1.3 Y=7}.
            string x = X == null ? Index.ToString() : X.ToString();
            string prefix = String.IsNullOrEmpty(this.Series.Id) ? "" : this.Series.Id + ".";
            string y = this.Y == null ? "null" : this.Y.ToString();
            return "{" + prefix + x + " Y=" + y + "}";
        }


        #endregion // ToString
    }
}
