/*
 * Holds one chart value as a WPF control: X, Y and Z, an optional From/To range and optional
 * Open/High/Low/Close values, all stored as dependency properties, plus the coordinates and visual
 * derived from them. BindToData fills these properties from the owning series' binding providers.
 * PrepareForRendering then turns them into logical coordinates through the axis mappings, into
 * target coordinates through the series coordinate system, and, for financial kinds, into device
 * coordinates. BuildVisual and UpdateVisual ask a cached builder for a ChartVisual and keep it on
 * the ObjectModelNode. Most Actual* properties take the value set on the point and fall back to
 * the series when there is none, so a point only needs to set what differs from its series.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using ComponentArt.Win.DataVisualization.Utils;
using System.ComponentModel;
using ComponentArt.Win.DataVisualization.Common;


namespace ComponentArt.Win.DataVisualization.Charting
{
    public class DataPoint : Control
    {
        /// <summary>
        /// Z starts at 30 and AnimationProgress at 1, the fully drawn state. Color is set to a
        /// colour with alpha 0, which ActualColor treats as "no colour of its own" and replaces
        /// with a palette, candlestick or series colour. Setting Shift and Color here runs their
        /// change callbacks, but UpdateAfterPropertyChanged does nothing yet because Series is
        /// still null.
        /// </summary>
        public DataPoint()
            : base()
        {
            objectModelNode = new ObjectModelNode(this );
            this.StackingDataPoint = null;			
			this.PreviousDataPoint = null;
            this.Z = 30;
			this.Shift = 0 ;
            this.Color = Color.FromArgb(0, 0, 0, 0);
            this.EnableAnimation = true;
            this.AnimationProgress = 1;
        }

        /// <summary>
        /// StackingDataPoint is the point this one sits on in a stack; StackedY walks this chain
        /// downward. TopOfDataPointStack, when set, makes PrepareLogicalCoordinates rescale the Y
        /// values to a percentage of that point's StackedY. PreviousDataPoint supplies the pie
        /// angle this point starts from.
        /// </summary>
        internal DataPoint StackingDataPoint { get; set; }
        internal DataPoint TopOfDataPointStack { get; set; }
        internal DataPoint PreviousDataPoint { get; set; }


        /// <summary>
        /// Created once in the constructor and never replaced, so its Visual slot is the single
        /// place where the built ChartVisual for this point is kept.
        /// </summary>
        ObjectModelNode objectModelNode;
        internal ObjectModelNode ObjectModelNode
        {
            get { return objectModelNode; }
        }

        internal int DataSourceIndex { get; set; }

		/// <summary>
		/// Collects annotations from the point's series and from every series above it through
		/// OwningSeries, in that order. Annotations count as enabled if any level has
		/// ShowPointAnnotations set. If nothing was collected but some level enables them, the
		/// series' default annotations are returned instead. With no Series the loop never runs and
		/// an empty collection comes back.
		/// </summary>
		internal DataPointAnnotationCollection GetAnnotations()
		{
			DataPointAnnotationCollection result = new DataPointAnnotationCollection();

			bool annotationsEnabled = false;

			for (SeriesBase s = this.Series; s != null; s = s.OwningSeries)
			{
				// The flag is ORed across levels, so a single enabling ancestor is enough even if
				// the point's own series has ShowPointAnnotations off.
				annotationsEnabled = annotationsEnabled || s.ShowPointAnnotations;

				foreach (DataPointAnnotation a in s.DataPointAnnotations)
				{
					result.Add(a);
				}
			}

			// The defaults apply only when no level supplied any annotation. Explicit annotations
			// on any level suppress them completely.
			if (result.Count == 0)
			{
				if (annotationsEnabled)
				{
					return this.Series.GetDefaultAnnotations();
				}
			}

			return result;
		}

        #region Dependency properties
        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }        
        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(bool), typeof(DataPoint),
                new PropertyMetadata(new PropertyChangedCallback(OnSelectedChanged)));
        /// <summary>
        /// The chart is told about the selection before the visual is refreshed, so chart-level
        /// selection handling runs first. The refresh matters because ActualColor inverts the
        /// colour of a selected point when the series hint is InvertedColor.
        /// </summary>
        private static void OnSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            if (dp.Chart != null)
                dp.Chart.HandleDataPointSelectionChanged(dp);
            dp.UpdateAfterPropertyChanged();
        }

        public string LegendText
        {
            get { return (string)GetValue(LegendTextProperty); }
            set { SetValue(LegendTextProperty, value); }
        }
        public static readonly DependencyProperty LegendTextProperty =
            DependencyProperty.Register("LegendText", typeof(string), typeof(DataPoint),
                new PropertyMetadata(new PropertyChangedCallback(OnLegendTextChanged)));
        private static void OnLegendTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;            
        }

        /// <summary>
        /// Internal on the CLR side, but its dependency property is public, so it can still be set
        /// through SetValue or a binding. Its default is an empty string rather than null.
        /// </summary>
        internal string SeriesName
        {
            get { return (string)GetValue(SeriesNameProperty); }
            set { SetValue(SeriesNameProperty, value); }
        }
        public static readonly DependencyProperty SeriesNameProperty =
            DependencyProperty.Register("SeriesName", typeof(string), typeof(DataPoint),
            new PropertyMetadata(string.Empty, new System.Windows.PropertyChangedCallback(OnSeriesNameChanged)));
        private static void OnSeriesNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;            
        }


        public string Label {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(DataPoint),
                new PropertyMetadata(new PropertyChangedCallback(OnLabelChanged)));
        private static void OnLabelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        public object X
        {
            get { return GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(object), typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnXChanged)));
        private static void OnXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        /// <summary>
        /// String input is normalised before it is stored. An empty or null string becomes null,
        /// which PrepareLogicalCoordinates treats as "no Y" and then falls through to From/To or
        /// Open. Text that parses as a number is stored as a double, for example "12.5" becomes
        /// 12.5 under a culture using '.' as the decimal separator. Otherwise the text is tried as
        /// a DateTime, and if both fail the original string is kept. Non-string values pass through
        /// unchanged. Values that reach YProperty directly through SetValue, as WPF bindings do,
        /// skip this conversion.
        /// </summary>
        public object Y
        {
            get { return GetValue(YProperty); }
            set
            {
                if (value is string)
                {
                    string s = (string)value;

                    if (string.IsNullOrEmpty(s))
                    {
                        value = null;
                    }
                    else
                    {
                        try
                        {
                            double v = Convert.ToDouble(value);
                            value = v;
                        }
                        catch
                        {
                            try
                            {
                                DateTime t = Convert.ToDateTime(value);
                                value = t;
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
        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(object), typeof(DataPoint),
            new PropertyMetadata(null, new PropertyChangedCallback(OnYChanged)));
        private static void OnYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        /// <summary>
        /// ActualMarkerSize multiplies Z by the bubble sizing factor for marker charts that have a
        /// Z path. That makes Z the bubble size input, with 30 as its default from the constructor.
        /// </summary>
        public double Z {
            get { return (double)GetValue(ZProperty); }
            set { SetValue(ZProperty, value); } 
        }
        public static readonly DependencyProperty ZProperty =
            DependencyProperty.Register("Z", typeof(double), typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnZChanged)));
        private static void OnZChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        /// <summary>
        /// Defaults to Regular. PrepareLogicalCoordinates sets Missing when no usable Y, From/To or
        /// Open value exists, and ActualChartKind switches to the series' missing-point kind when
        /// the state is Interpolated.
        /// </summary>
        public DataPointState State
        {
            get { return (DataPointState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(DataPointState), typeof(DataPoint),
            new PropertyMetadata(DataPointState.Regular, new PropertyChangedCallback(OnStateChanged)));
        private static void OnStateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }

        public double Shift
        {
            get { return (double)GetValue(ShiftProperty); }
            set { SetValue(ShiftProperty, value); }
        }
        public static readonly DependencyProperty ShiftProperty =
            DependencyProperty.Register("Shift", typeof(double), typeof(DataPoint),
            new PropertyMetadata(default(double), new PropertyChangedCallback(OnShiftChanged)));
        private static void OnShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            dp.UpdateAfterPropertyChanged();
        }


        /// <summary>
        /// An alpha of 0 means "not set". ActualColor then substitutes a palette, candlestick or
        /// series colour, so a fully transparent point cannot be produced through this property.
        /// </summary>
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnColorChanged)));
        private static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            dp.UpdateAfterPropertyChanged();
        }


        /// <summary>
        /// From and To are used together as a vertical range only when Y is null. A From without a
        /// To is reported and marks the point Missing.
        /// </summary>
        public object From
        {
            get { return GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(object), typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnFromChanged)));
        private static void OnFromChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        public object To
        {
            get { return GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(object), typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnToChanged)));
        private static void OnToChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        /// <summary>
        /// Open, Low, High and Close feed both the vertical extent in PrepareLogicalCoordinates and
        /// the candlestick device positions in PrepareFinancialDeviceCoordinates. Missing High or
        /// Low falls back to the body edges there.
        /// </summary>
        public object Open
        {
            get { return GetValue(OpenProperty); }
            set { SetValue(OpenProperty, value); }
        }
        public static readonly DependencyProperty OpenProperty =
            DependencyProperty.Register("Open", typeof(object), typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnOpenChanged)));
        private static void OnOpenChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        public object Low
        {
            get { return GetValue(LowProperty); }
            set { SetValue(LowProperty, value); }
        }
        public static readonly DependencyProperty LowProperty =
            DependencyProperty.Register("Low", typeof(object), typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnLowChanged)));
        private static void OnLowChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        public object High
        {
            get { return GetValue(HighProperty); }
            set { SetValue(HighProperty, value); }
        }
        public static readonly DependencyProperty HighProperty =
            DependencyProperty.Register("High", typeof(object), typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnHighChanged)));
        private static void OnHighChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        public object Close
        {
            get { return GetValue(CloseProperty); }
            set { SetValue(CloseProperty, value); }
        }
        public static readonly DependencyProperty CloseProperty =
            DependencyProperty.Register("Close", typeof(object), typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnCloseChanged)));
        private static void OnCloseChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        public bool Highlighted
        {
            get { return (bool)GetValue(HighlightedProperty); }
            set { SetValue(HighlightedProperty, value); }
        }
        public static readonly DependencyProperty HighlightedProperty =
            DependencyProperty.Register("Highlighted", typeof(bool), typeof(DataPoint),
            new PropertyMetadata(new PropertyChangedCallback(OnHighlightedChanged)));
        /// <summary>
        /// Highlighting only triggers a redraw for bar, marker and pie series. For other series
        /// kinds the flag still changes ActualColor, but nothing is rebuilt from here.
        /// </summary>
        private static void OnHighlightedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            dp.HandleDataPointHighlight();

        }


        /// <summary>
        /// The TypeConverter attribute lets XAML and designers set Marker from text, through
        /// MarkerTypeConverter.
        /// </summary>
        [System.ComponentModel.TypeConverter( typeof( MarkerTypeConverter ))]
        public Marker Marker
        {
            get { return (Marker)GetValue(MarkerProperty); }
            set { SetValue(MarkerProperty, value); }
        }

        

        public static readonly DependencyProperty MarkerProperty =
            DependencyProperty.Register("Marker", typeof(Marker), typeof(DataPoint),
            new PropertyMetadata( new PropertyChangedCallback(OnMarkerChanged)));

        private static void OnMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }


        public double MarkerSize
        {
            get { return (double)GetValue(MarkerSizeProperty); }
            set { SetValue(MarkerSizeProperty, value); }
        }
        /// <summary>
        /// The 10.0 default is never returned by ActualMarkerSize, which reads MarkerSize only when
        /// a value has been set locally on this point.
        /// </summary>
        public static readonly DependencyProperty MarkerSizeProperty =
            DependencyProperty.Register("MarkerSize", typeof(double), typeof(DataPoint),
                new PropertyMetadata(10.0, new PropertyChangedCallback(OnMarkerSizeChanged)));
        private static void OnMarkerSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            dp.UpdateAfterPropertyChanged();
        }


        public bool MarkerVisible
        {
            get { return (bool)GetValue(MarkerVisibleProperty); }
            set { SetValue(MarkerVisibleProperty, value); }
        }
        public static readonly DependencyProperty MarkerVisibleProperty =
            DependencyProperty.Register("MarkerVisible", typeof(bool), typeof(DataPoint),
                new PropertyMetadata(new PropertyChangedCallback(OnMarkerVisibleChanged)));
        private static void OnMarkerVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            dp.UpdateAfterPropertyChanged();
        }


        public Brush MarkerStroke
        {
            get { return (Brush)GetValue(MarkerStrokeProperty); }
            set { SetValue(MarkerStrokeProperty, value); }
        }
        public static readonly DependencyProperty MarkerStrokeProperty =
            DependencyProperty.Register("MarkerStroke", typeof(Brush), typeof(DataPoint),
                new PropertyMetadata(new PropertyChangedCallback(OnMarkerStrokeChanged)));
        private static void OnMarkerStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            dp.UpdateAfterPropertyChanged();
        }


        public double MarkerStrokeThickness
        {
            get { return (double)GetValue(MarkerStrokeThicknessProperty); }
            set { SetValue(MarkerStrokeThicknessProperty, value); }
        }
        public static readonly DependencyProperty MarkerStrokeThicknessProperty =
            DependencyProperty.Register("MarkerStrokeThickness", typeof(double), typeof(DataPoint),
                new PropertyMetadata(new PropertyChangedCallback(OnMarkerStrokeThicknessChanged)));
        private static void OnMarkerStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            dp.UpdateAfterPropertyChanged();
        }


        public Brush MarkerFill
        {
            get { return (Brush)GetValue(MarkerFillProperty); }
            set { SetValue(MarkerFillProperty, value); }
        }
        public static readonly DependencyProperty MarkerFillProperty =
            DependencyProperty.Register("MarkerFill", typeof(Brush), typeof(DataPoint),
                new PropertyMetadata(new PropertyChangedCallback(OnMarkerFillChanged)));
        private static void OnMarkerFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            dp.UpdateAfterPropertyChanged();
        }

        public string ValueFormattingString
        {
            get { return (string)GetValue(ValueFormattingStringProperty); }
            set { SetValue(ValueFormattingStringProperty, value); }
        }
        /// <summary>
        /// As with MarkerSize, the "G" default is not what ActualValueFormattingString returns.
        /// That property reads this value only when it is set explicitly.
        /// </summary>
        public static readonly DependencyProperty ValueFormattingStringProperty =
            DependencyProperty.Register("ValueFormattingString", typeof(string), typeof(DataPoint),
                new PropertyMetadata( "G", new PropertyChangedCallback(OnValueFormattingStringChanged)));
        private static void OnValueFormattingStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
        }
        
        #region InputData

        public object InputData
        {
            get { return GetValue(InputDataProperty); }
            set { SetValue(InputDataProperty, value); }
        }
        public static readonly DependencyProperty InputDataProperty =
            DependencyProperty.Register("InputData", typeof(object), typeof(DataPoint),
                new PropertyMetadata(new PropertyChangedCallback(OnInputDataChanged)));
        /// <summary>
        /// Moves the change subscription from the old source to the new one, so a source that has
        /// been replaced can no longer invalidate the chart through this point.
        /// </summary>
        private static void OnInputDataChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            if (e.OldValue is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)e.OldValue).PropertyChanged -= dp.inpc_PropertyChanged;
            }
            if (e.NewValue is INotifyPropertyChanged)
            {
                dp.RegisterPropetyChangeHandling(e.NewValue as INotifyPropertyChanged );
            }
        }

        private void RegisterPropetyChangeHandling(INotifyPropertyChanged inpc)
        {
            inpc.PropertyChanged += new PropertyChangedEventHandler(inpc_PropertyChanged);
        }

        /// <summary>
        /// Any property change on the source invalidates the whole series and chart visual with a
        /// descriptive reason string. The handler then unsubscribes itself, so one subscription
        /// produces at most one invalidation until OnInputDataChanged registers the handler again
        /// for a new value.
        /// </summary>
        void inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Chart.InvalidateSeriesAndChartVisual("Property changed :" + e.PropertyName);
            ((INotifyPropertyChanged)sender).PropertyChanged -= inpc_PropertyChanged;
            
        }
        #endregion  InputData
        #endregion

		
        /// <summary>
        /// The point's share of the series total, computed as YLogical / Series.Sum; for example
        /// YLogical 25 and Sum 200 give 0.125. The result is 0 when there is no series or when Sum
        /// is not positive, which includes NaN because !(NaN &gt; 0) is true. YLogical must already
        /// be computed by PrepareLogicalCoordinates.
        /// </summary>
        public double YBySeriesTotal
        {
            get
            {
				if (this.Series == null || !(this.Series.Sum > 0))
				{
					return 0;
				}
				else
				{
					return this.YLogical / this.Series.Sum;
				}
            }
        }


        private void HandleDataPointHighlight()
        {
            // Reads the series field directly; with no series none of the type tests match and
            // nothing happens.
            if ( series is BarSeries || series is MarkerSeries || series is PieSeries )
            {
                this.UpdateAfterPropertyChanged ();                
            }
        }
        
        /// <summary>
        /// Shared refresh path for the appearance callbacks (Selected, Shift, Color, marker
        /// properties). It rebuilds this point's visual in place and then tells the series, so
        /// series-level drawing that depends on the point also updates.
        /// </summary>
        private void UpdateAfterPropertyChanged ()
        {
            // Changes are ignored until the chart has gone past the DataTreeCreated state. Pie charts
            // skip the per-point rebuild but still have the series notified.
            if ( this.Series != null && this.Chart != null && this.Chart.ChartState > BuildState.DataTreeCreated)
            {
				if (!(this.Chart is PieChart))
				{
					this.UpdateVisual();
				}

                this.Series.NotifyPointChanged( this ) ;
            }
        }

        /// <summary>
        /// Resolution order: the point's own format if it is set locally, then the series' format
        /// if ValueFormattingStringProperty is set on the series, otherwise a numeric format
        /// derived from the current Y value.
        /// </summary>
        internal string ActualValueFormattingString
        {
            get
            {
                if (Utils.IsSet(DataPoint.ValueFormattingStringProperty, this))
                {
                    return this.ValueFormattingString;
                }
                else
                {
                    if (Utils.IsSet(SeriesBase.ValueFormattingStringProperty, this.Series))
                    {
                        return this.Series.ActualValueFormattingString;
                    }
                    else
                    {
                        return Utils.GetNumericFormatString(this.Y);
                    }
                }                
            }
        }


        /// <summary>
        /// When true, it overrides both the point's and the series' MarkerVisible settings and
        /// forces the marker on.
        /// </summary>
        internal bool MarkerVisibilityEnforced { get; set; }

        /// <summary>
        /// Precedence is enforcement first, then a locally set MarkerVisible, then the series
        /// value. A point can therefore hide its marker while the series shows markers, unless
        /// visibility is enforced.
        /// </summary>
        internal bool ActualMarkerVisible
        {
            get
            {
                if (this.MarkerVisibilityEnforced == true)
                {
                    return true;
                }
                else
                {
                    if (Utils.IsSet(DataPoint.MarkerVisibleProperty, this))
                    {
                        return this.MarkerVisible;
                    }
                    else
                    {
                        return this.Series.ActualMarkerVisible;
                    }
                }
            }
        }


        /// <summary>
        /// Precedence: a MarkerSize set on the point, then a MarkerSizeInternal set on the series,
        /// then bubble sizing for marker charts that have a Z path, and finally the series'
        /// ActualMarkerSize. Bubble sizing with Z = 30 and factor 0.25 gives 30 * 0.5 = 15 for
        /// ScaleByArea and 30 * 0.25 = 7.5 otherwise.
        /// </summary>
        internal double ActualMarkerSize
        {
            get
            {
                if (Utils.IsSet(DataPoint.MarkerSizeProperty, this))
                {
                    return this.MarkerSize;
                }
                else
                {
                    if ((Utils.IsSet(SeriesBase.MarkerSizeInternalProperty, this.Series)))
                    {
                        
                        return this.Series.MarkerSizeInternal;
                    }
                    else
                    {
                        if (this.ActualChartKind == ChartKind.Marker && this.Series.ZPathInternal != null)
                        {
                            // Scaling by area takes the square root of the factor, so the marker's
                            // area rather than its width grows in proportion to the factor.
                            if (this.ActualScalingType == ScalingType.ScaleByArea)
                            {
                                return this.Z * Math.Sqrt(this.ActualBubbleSizingFactor);
                            }
                            if (this.ActualScalingType == ScalingType.ScaleByWidth)
                            {
                                return this.Z * this.ActualBubbleSizingFactor;
                            }
                            
                            // Every scaling type other than ScaleByArea, including ScaleByHeight
                            // (which ActualScalingType returns for non-marker series), uses the
                            // same linear formula as ScaleByWidth.
                            return this.Z * this.ActualBubbleSizingFactor;  
                        }
                        else
                        {
                            return this.Series.ActualMarkerSize;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Without a locally set Marker, each call constructs a new Marker from the series'
        /// ActualMarker, so callers get a separate instance rather than the series' own object.
        /// </summary>
        internal Marker ActualMarker
        {
            get
            {
                if (Utils.IsSet(DataPoint.MarkerProperty, this))
                {
                    return this.Marker;
                }
                else
                {
                    return new Marker( this.Series.ActualMarker );
                }
            }
        }

        /// <summary>
        /// Unlike the thickness below, this falls back on a null check instead of Utils.IsSet, so
        /// binding MarkerStroke to null also selects the series' stroke.
        /// </summary>
        internal Brush ActualMarkerStroke
        {
            get
            {
                if (this.MarkerStroke != null)
                {
                    return this.MarkerStroke;
                }
                else
                {
                    return this.Series.ActualMarkerStroke;
                }
            }
        }
        internal double ActualMarkerStrokeThickness
        {
            get
            {
                if (Utils.IsSet(DataPoint.MarkerStrokeThicknessProperty, this))
                {
                    return this.MarkerStrokeThickness;
                }
                else
                {
                    return this.Series.ActualMarkerStrokeThickness;
                }
            }
        }

        /// <summary>
        /// Order: the point's own MarkerFill; for Bubble and Marker kinds the point's Brush, so the
        /// marker fills with the point colour; then the series' fill; and as a last resort a solid
        /// brush made by Utils.Highlight from ActualColor.
        /// </summary>
        internal Brush ActualMarkerFill
        {
            get
            {
                if (this.MarkerFill != null)
                {
                    return this.MarkerFill;
                }
                else
                {
                    if (this.ActualChartKind == ChartKind.Bubble || this.ActualChartKind == ChartKind.Marker)
                    {
                        return this.Brush;
                    }


                    Brush res = this.Series.ActualMarkerFill;

                    if (res != null)
                    {
                        return res;
                    }
                    else
                    {
                        return new SolidColorBrush( Utils.Highlight( this.ActualColor, 1.3, 128));
                    }
                } 
            }
        }
    

        /// <summary>
        /// Uses Label, then LegendText, then the X value formatted by the chart's X axis dimension.
        /// Empty strings count as absent, so an empty Label falls through to LegendText.
        /// </summary>
        public string ActualLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Label))
                {
                    return this.Label;
                }

                if (!string.IsNullOrEmpty(this.LegendText))
                {
                    return this.LegendText;
                }

                return this.Series.OwningChart.XAxis.AxisMapping.Dimension.Format(this.X, "");
            }
        }

        /// <summary>
        /// Null whenever the point has no series. Members such as IsVertical, XAxis and
        /// inpc_PropertyChanged dereference Chart without that check, so they need an attached
        /// series.
        /// </summary>
        public ChartBase Chart
        {
            get
            {
                if (this.Series != null)
                {
                    return this.Series.OwningChart;
                }
   
                return null;
            }
        }

        public bool IsVertical
        {
            get
            {
                return ! this.Chart.IsHorizontal;
            }
        }

        /// <summary>
        /// Plain field behind Series. Assigning it raises no change notification and does not
        /// rebuild anything.
        /// </summary>
        Series series;

        /// <summary>
        /// Reference to a parent Series for this data point.
        /// </summary>
        public Series Series
        {
            get { return this.series; }
            set { this.series = value; }
        }


        /// <summary>
        /// The X axis is always the chart-wide axis named "XAxis". The Y axis comes from the
        /// series, so different series can map Y through different axes while sharing X.
        /// </summary>
        internal Axis XAxis
        {
            get
            {
                return this.Chart.ChartAreasManager.GetAxis( "XAxis");
            }
        }

        internal Axis YAxis
        {
            get
            {
                return this.Series.ActualYAxis;
            }
        }

        internal AxisCoordinatesMapping XAxisMapping
        {
            get
            {
                return this.XAxis.AxisMapping;
            }
        }

        internal AxisCoordinatesMapping YAxisMapping
        {
            get
            {
                return this.YAxis.AxisMapping;
            }
        }


        /// <summary>
        /// Builds a new SolidColorBrush from ActualColor on every call, so it reflects the current
        /// selection and highlight state at the moment it is read.
        /// </summary>
        public Brush Brush
        {
            get
            {
                return new SolidColorBrush(this.ActualColor);
            }
        }

        /// <summary>
        /// The pie start angle in the unscaled 0..360 range is where the previous point's slice
        /// ended, or 0 for the first point.
        /// </summary>
        internal double Angle0
        {
            get
            {
                if (this.PreviousDataPoint == null)
                {
                    return 0;
                }

                return this.PreviousDataPoint.Angle1;
            }
        }

        /// <summary>
        /// Maps AccumulatedY as a fraction of Series.Sum onto 360 degrees; AccumulatedY 50 with Sum
        /// 200 gives 90. A zero Sum yields 360.
        /// </summary>
        internal double Angle1
        {
            get
            {
                if (this.Series.Sum != 0)
                {
                    return (this.AccumulatedY / this.Series.Sum) * 360;
                }
                else
                {
                    return 360;
                }
            }
        }


        /// <summary>
        /// For an all-zero series, the first point spans 0 to 359.99, just under a full turn,
        /// before being mapped into the series' angle window by TransformedAngle.
        /// </summary>
        internal double ActualAngle0
        {
            get
            {
                if (this.Series.Sum == 0 && this.PreviousDataPoint == null)
                {
                    return this.TransformedAngle(0);                    
                }

                return this.TransformedAngle(this.Angle0);                
            }
        }


        internal double ActualAngle1
        {
            get
            {
                if (this.Series.Sum == 0 && this.PreviousDataPoint == null)
                {
                    return this.TransformedAngle(359.99);
                }

                return this.TransformedAngle(this.Angle1);
            }
        }


        /// <summary>
        /// Maps an angle from 0..360 linearly onto the series' Begin..End window. End is first
        /// raised by whole turns until it is not below Begin. With Begin 270 and End 90, s becomes
        /// 450, and angle 180 gives 0.5 * 450 + 0.5 * 270 = 360.
        /// </summary>
        private double TransformedAngle( double angle )
        {
            double s = this.Series.EndPieDonutAngle;
            while (s < this.Series.BeginPieDonutAngle)
            {
                s += 360;
            }
            
            double val = angle / 360;


            return val * s + ( 1 - val ) * this.Series.BeginPieDonutAngle;
        }






        /// <summary>
        /// Sums the raw Y values of this point and every point below it through StackingDataPoint;
        /// for example 10 on 20 on 5 gives 35. A null Y converts to 0. A Y that cannot be converted
        /// is reported through Utils.ExceptionHandler and contributes nothing. The sum uses data
        /// values, not axis-mapped YLogical.
        /// </summary>
        internal double StackedY
        {
            get
            {
                double val = 0;
                DataPoint dp = this;

                while (dp != null)
                {
                    try
                    {
                        double ll = Convert.ToDouble(dp.Y);
                        val += ll;
                    }
                    catch
                    {
                        Utils.ExceptionHandler(this, new Exception( "Series '" + dp.Series.Id + "' cannot be stacked."));
                    }
                    
                    dp = dp.StackingDataPoint;                    
                }

                return val;
            }
        }

        
        #region Databinding 

        /// <summary>
        /// DefineBindings has to run before any provider is read, because the IsValid checks and
        /// values below depend on it for this source. Y goes through its CLR setter, so string
        /// values are converted there, and assigning InputData subscribes to the source's change
        /// notifications. Properties whose provider is not valid keep their previous values.
        /// </summary>
        internal void BindToData(object source )
        {
            this.DataContext = source;
            this.InputData = source;
            this.Series.DefineBindings(source);

            if( this.Series.ColorBP.IsValid) this.Color = this.Series.ColorBP.GetColor;
            if (this.Series.LabelBP.IsValid) this.Label = this.Series.LabelBP.GetString;
            if (this.Series.XBP.IsValid) this.X = this.Series.XBP.Value;
            if (this.Series.YBP.IsValid) this.Y = this.Series.YBP.Value;
            if (this.Series.ZBP.IsValid) this.Z = this.Series.ZBP.GetDouble;
            if (this.Series.ShiftBP.IsValid) this.Shift = this.Series.ShiftBP.GetDouble;
            if (this.Series.FromBP.IsValid) this.From = this.Series.FromBP.GetDouble;
            if (this.Series.ToBP.IsValid) this.To = this.Series.ToBP.GetDouble;

            if (this.Series.OpenBP.IsValid) this.Open = this.Series.OpenBP.GetDouble;
            if (this.Series.CloseBP.IsValid) this.Close = this.Series.CloseBP.GetDouble;
            if (this.Series.HighBP.IsValid) this.High = this.Series.HighBP.GetDouble;
            if (this.Series.LowBP.IsValid) this.Low = this.Series.LowBP.GetDouble;
            if (this.Series.MarkerBP.IsValid) this.Marker = this.Series.MarkerBP.GetMarker;
        }

        #endregion

        #region Logical, device and target vlaues
        
        /// <summary>
        /// Target coordinates come from CoordinateSystem.Logical2Target and are filled by
        /// PrepareTargetCoordinates. Logical values come from the axis mappings, and the device
        /// values come from Logical2Device for financial kinds.
        /// </summary>
        internal double X0Target { get; set; }

        internal double X1Target { get; set; }

        internal double Y0Target { get; set; }
        internal double Y1Target { get; set; }


        internal double XLogical { get; set; }
        internal double X0Logical { get; set; }
        internal double X1Logical { get; set; }

        internal double YLogical { get; set; }
        internal double Y0Logical { get; set; }
        internal double Y1Logical { get; set; }


        internal double XDevice { get; set; }



        internal double YOpenDevice { get; set; }
        internal double YHighDevice { get; set; }
        internal double YLowDevice { get; set; }
        internal double YCloseDevice { get; set; }

        /// <summary>
        /// Set by PrepareFinancialDeviceCoordinates when the point's horizontal centre lies outside
        /// the X axis' visible logical range.
        /// </summary>
        internal bool ToSkip { get; set; }

        /// <summary>
        /// The order is required: target coordinates are built from the logical ones, and the
        /// financial device step reads X0Logical and X1Logical.
        /// </summary>
        internal void PrepareForRendering()
        {
            this.PrepareLogicalCoordinates( );
            this.PrepareTargetCoordinates();
            this.PrepareFinancialDeviceCoordinates();

        }


        /// <summary>
        /// The vertical extent actually occupied by the point, as lower and upper logical values.
        /// It is reset to NaN at the start of PrepareLogicalCoordinates and stays NaN when no
        /// usable value is found.
        /// </summary>
        internal double YLogicalComputed0 { get; private set; } 
        internal double YLogicalComputed1 { get; private set; }

        internal void PrepareLogicalCoordinates()
        {
            Series series = this.Series;

            // horizontal logical coordinates
            try
            {
				// If the X mapping throws, the chart is invalidated and the method returns before
				// the Y values are touched, leaving them as they were from the previous pass.
				this.XLogical = this.XAxisMapping.Data2Logical(this.X);
				this.X0Logical = this.XAxisMapping.Dimension.LogicalMin(this.X);
				this.X1Logical = this.XAxisMapping.Dimension.LogicalMax(this.X);
            }
            catch( Exception )
            {
                this.Chart.InvalidateSeriesAndChartVisual("Mapping not redy");
                return;
            }

            // A zero width, as for a value with no logical extent, is replaced by the series'
            // minimum point distance centred on the value. X0 = X1 = 5 with a distance of 2 gives
            // X0 = 4 and w = 2.
            double w = this.X1Logical - this.X0Logical;

            if (w == 0)
            {
                w = this.Series.MinimumLogicalDataPointDistance;
                this.X0Logical = this.X0Logical - w * 0.5;
            }

            // MergeX0 and MergeX1 pick a sub-slice of the slot, which lets several series share
            // one X slot. X1 is computed from the unshifted X0, so the order of these two lines
            // matters. X0 4, w 2, MergeX0 0.25 and MergeX1 0.75 give X1 = 5.5 and X0 = 4.5.
            this.X1Logical = X0Logical + this.Series.MergeX1 * w;
            this.X0Logical += this.Series.MergeX0 * w;

            //
            // Vertical logical coordinates
            //

            this.YLogicalComputed0 = double.NaN;
            this.YLogicalComputed1 = double.NaN;

            // Y takes priority. The From/To and Open branches below are reached only when Y is
            // null or the Y axis or its dimension is not available.
            if (this.Y != null && this.YAxis != null && this.YAxisMapping.Dimension != null)
            {
                this.YLogical = this.YAxisMapping.Data2Logical(this.Y);

                if (this.StackingDataPoint != null)
                {
                    // A stacked point starts at the running total of the points below it and adds
                    // its own mapped value. Below at 35 and YLogical 10 gives 35..45.
                    this.Y0Logical = this.StackingDataPoint.StackedY;
                    this.Y1Logical = this.Y0Logical + this.YLogical;

                    this.YLogicalComputed0 = Math.Min(this.Y0Logical, this.Y1Logical);
                    this.YLogicalComputed1 = Math.Max(this.Y0Logical, this.Y1Logical);                    
                }
                else
                {
                    this.Y1Logical = this.YLogical;

                    if (this.YAxis != null)
                    {
                        // The axis reference value becomes the base only when the axis has both an
                        // actual minimum and maximum. Otherwise the base equals the value, giving
                        // zero height.
                        if( this.YAxis.AxisMapping.ActualMaxValue == null )
                        {
                            this.Y0Logical = this.YLogical;
                        }
                        else
                        {
                            if( this.YAxis.AxisMapping.ActualMinValue == null )
                            {
                                this.Y0Logical = this.YLogical;
                            }
                            else
                            {
                                this.Y0Logical = this.YAxis.AxisMapping.ActualReferenceValue;
                            }
                        }
                    }
                    else
                    {
                        this.Y0Logical = 0;
                    }

                    // With UseReferenceValue the extent spans from the reference to the value;
                    // otherwise it is just the value itself.
                    if (this.YAxis.UseReferenceValue)
                    {
                        this.YLogicalComputed0 = Math.Min(this.Y0Logical, this.Y1Logical);
                        this.YLogicalComputed1 = Math.Max(this.Y0Logical, this.Y1Logical);
                    }
                    else
                    {
                        this.YLogicalComputed0 = this.Y1Logical;
                        this.YLogicalComputed1 = this.Y1Logical;
                    }
                }

                // Special treatment for 100% stacked values
                //
                if (this.TopOfDataPointStack != null)
                {
                    // Both ends are rescaled to percent of the stack top and capped at 100; top 50
                    // with Y0 20 and Y1 30 gives 40 and 60. A non-positive top collapses both ends
                    // to 0. Afterwards the computed extent is only the upper end.
                    double t = this.TopOfDataPointStack.StackedY;

                    if (t > 0)
                    {
                        this.Y0Logical = Math.Min(100, this.Y0Logical * 100 / t);
                        this.Y1Logical = Math.Min(100, this.Y1Logical * 100 / t);
                    }
                    else
                    {
                        this.Y0Logical = 0;
                        this.Y1Logical = 0;
                    }

                    this.YLogicalComputed0 = this.Y1Logical;
                    this.YLogicalComputed1 = this.Y1Logical;
                }
            }
            else 
            {
                if (this.From != null)
                {
                    if (this.To == null)
                    {
                        // The message uses X.ToString(), so X has to be non-null on this path.
                        Utils.ExceptionHandler(this, new Exception("In data point '" + this.X.ToString() + "' value 'From' is defined but value 'To' is not."));
                        this.State = DataPointState.Missing;
                        return;
                    }
                    this.Y0Logical = this.YAxis.AxisMapping.Data2Logical(this.From);
                    this.Y1Logical = this.YAxis.AxisMapping.Data2Logical(this.To);

                    this.YLogicalComputed0 = Math.Min(this.Y0Logical, this.Y1Logical);
                    this.YLogicalComputed1 = Math.Max(this.Y0Logical, this.Y1Logical);
                }
                else if (this.Open != null)
                {
                    this.Y0Logical = Convert.ToDouble(this.Open);
                    this.Y1Logical = Convert.ToDouble(this.Open);
                    double t = 0;

                    if (this.Close != null)
                    {
                        t = Convert.ToDouble(this.Close);
                        this.Y0Logical = Math.Min(this.Y0Logical, t);
                        this.Y1Logical = Math.Max(this.Y1Logical, t);
                    }

                    if (this.Low != null)
                    {
                        t = Convert.ToDouble(this.Low);
                        this.Y0Logical = Math.Min(this.Y0Logical, t);
                        this.Y1Logical = Math.Max(this.Y1Logical, t);
                    }

                    if (this.High != null)
                    {
                        t = Convert.ToDouble(this.High);
                        this.Y0Logical = Math.Min(this.Y0Logical, t);
                        this.Y1Logical = Math.Max(this.Y1Logical, t);
                    }

                    this.YLogicalComputed0 = Math.Min(this.Y0Logical, this.Y1Logical);
                    this.YLogicalComputed1 = Math.Max(this.Y0Logical, this.Y1Logical);
                }
                else
                {
                    // Reached when none of Y, From or Open is usable. The X coordinates computed
                    // above are kept.
                    this.State = DataPointState.Missing;
                }


            }
        }




        /// <summary>
        /// Converts the logical slot into the two opposite target corners of the point's rectangle.
        /// Half of RelativePointSpace is cut from each side of the slot. X0Logical 4, X1Logical 6
        /// and RelativePointSpace 0.2 give d1 = 4.2 and d0 = 5.8.
        /// </summary>
        private void PrepareTargetCoordinates()
        {
            //
            // Vertical target coordinates
            //
            Series series = this.Series;

            // Nothing is updated when the series has no Y axis, so the target values from the last
            // successful call remain.
            ChartCoordinatesMapping coordinateSystem = series.CoordinateSystem;

            if (series.ActualYAxis != null)
            {
                double xBottom = series.RelativePointSpace * 0.5;
                double xTop = 1 - series.RelativePointSpace * 0.5;

                // holds x coordinates of the frontal plane on the device
                double d0 = xTop * this.X1Logical + (1 - xTop) * this.X0Logical;
                double d1 = xBottom * this.X1Logical + (1 - xBottom) * this.X0Logical;

                //
                // Compute the coordinates on the target
                Point t0 = coordinateSystem.Logical2Target( d1 , this.Y0Logical);
                Point t1 = coordinateSystem.Logical2Target( d1 , this.Y1Logical);
                Point t2 = coordinateSystem.Logical2Target( d0 , this.Y0Logical);
                Point t3 = coordinateSystem.Logical2Target( d0 , this.Y1Logical);



                // Only t0 (d1, Y0) and t3 (d0, Y1) are stored. Which of X0Target and X1Target is
                // smaller depends on the coordinate system, so readers such as
                // DistanceFromViewPoint take Min and Max of them.
                this.X0Target = t0.X;
                this.X1Target = t3.X;

                this.Y0Target = t0.Y;
                this.Y1Target = t3.Y;

                if (this.Series is BarSeriesBase)
                {
                    BarSeriesBase bs = this.Series as BarSeriesBase;


                    // Only a MaximumBarWidth set explicitly on the series limits the bar. The
                    // metadata default is never applied here.
                    if (Utils.IsSet(BarSeriesBase.MaximumBarWidthProperty, this.Series))
                    {
                        double mbw = bs.MaximumBarWidth;


                        // Bars wider than MaximumBarWidth are narrowed equally on both sides and
                        // stay centred. A width of 40 with a maximum of 30 moves each edge in by 5.
                        // The bar's width runs along the X target in either orientation.
                        double w = this.X1Target - this.X0Target;
                        if (w > mbw)
                        {
                            double dnw = w - mbw;
                            if (dnw > 0)
                            {
                                this.X0Target += dnw / 2;
                                this.X1Target -= dnw / 2;
                            }
                        }
                    }
                    


                }

            }
        }


        /// <summary>
        /// Runs only for candlestick and OHLC kinds, and computes the device Y of each price at the
        /// horizontal centre of the slot with depth 0. Missing Open or Close values are reported,
        /// but the method continues. XDevice is taken from the Open point only.
        /// </summary>
        private void PrepareFinancialDeviceCoordinates()
        {
            if (ActualChartKind != ChartKind.Candlestick && ActualChartKind != ChartKind.OpenHighLowClose)
            {
                return;
            }
            Series series = this.Series;

            ChartCoordinatesMapping cs = series.CoordinateSystem;
            Axis axis = series.ActualYAxis;

            // horizontal center position of the data point symbol
            ToSkip = false;

            double xCenter = (this.X0Logical + this.X1Logical) * 0.5;

            // Points whose centre falls outside the visible logical X range are flagged ToSkip and
            // get no device coordinates.
            if (xCenter < XAxisMapping.ActualLogicalMinValue || xCenter > XAxisMapping.ActualLogicalMaxValue)
            {
                ToSkip = true;
                return;
            }

            Point p;

            // open value
            if (this.Open == null)
            {
                Utils.ExceptionHandler(this, new Exception("Data point '" + this.X.ToString() + "' doesn't have the 'Open' value."));
            }
            else
            {
                p = cs.Logical2Device(xCenter, this.YAxisMapping.Data2Logical(this.Open), 0);

                this.XDevice = p.X;
                this.YOpenDevice = p.Y;
            }


            // close value
            if (this.Close == null)
            {
                Utils.ExceptionHandler(this, new Exception("Data point '" + this.X.ToString() + "' doesn't have the 'Close' value."));
            }
            else
            {
                p = cs.Logical2Device(xCenter, this.YAxisMapping.Data2Logical(this.Close), 0);

                this.YCloseDevice = p.Y;
            }

            // high value 
            if (this.High == null)
            {
                // A missing High falls back to the upper body edge (the smaller device Y), so
                // no wick is drawn above the body.
                this.YHighDevice = Math.Min(this.YOpenDevice, this.YCloseDevice);
            }
            else
            {
                p = cs.Logical2Device(xCenter, this.YAxisMapping.Data2Logical(this.High), 0);
                this.YHighDevice = p.Y;
            }


            // low value
            if (this.Low == null)
            {
                // A missing Low falls back to the lower body edge (the larger device Y).
                this.YLowDevice = Math.Max(this.YOpenDevice, this.YCloseDevice);
            }
            else
            {
                p = cs.Logical2Device(xCenter, this.YAxisMapping.Data2Logical(this.Low), 0);
                this.YLowDevice = p.Y;
            }
        }
        #endregion








        #region Visual

        //
        // Builds the visual for this data point
        //
        private DataPointVisualBuilder builder;

        /// <summary>
        /// The builder is cached and replaced only when there is none or the current one reports it
        /// cannot build this point, for example after the point's kind changes. PrepareForBuilding
        /// is called only on a newly obtained builder; Relative2Device calls it again itself.
        /// </summary>
        internal DataPointVisualBuilder Builder
        {
            get
            {
                if (this.builder == null || ! this.builder.CanBuild(this))
                {
                    this.builder = DataPointVisualBuilder.GetBuilder(this);

                    this.builder.PrepareForBuilding();
                }

                return this.builder;
            }
        }

        /// <summary>
        /// The previous visual is handed to the builder and then replaced by the result. A hidden
        /// series gets an empty ChartVisual instead. The animator is re-targeted because the main
        /// element may now be a different object.
        /// </summary>
        internal void BuildVisual()
        {
            if (this.Series.Visible)
            {
                ChartVisual v = Builder.BuildVisual(this.ObjectModelNode.Visual );

                this.ObjectModelNode.Visual = v;

                if (Animator != null && MainVisual != null)
                {
                    Animator.TargetObject = MainVisual;
                }

            }
            else
            {
                this.ObjectModelNode.Visual = new ChartVisual();
            }
        }


        /// <summary>
        /// Unlike BuildVisual, this keeps the existing ChartVisual object and swaps its elements,
        /// so anything holding that object sees the new content. A null build result leaves the
        /// current visual untouched.
        /// </summary>
        internal void UpdateVisual()
        {
            if (this.Series.Visible)
            {
                ChartVisual v = Builder.BuildVisual(this.ObjectModelNode.Visual);

                if (v != null)
                {
                    if (this.ObjectModelNode.Visual != null)
                    {
                        this.ObjectModelNode.Visual.ReplaceElements(v);
                    }
                    else
                    {
                        this.ObjectModelNode.Visual = v;
                    }
                }

                if (Animator != null && MainVisual != null)
                {
                    Animator.TargetObject = MainVisual;
                }

            }
            else
            {
                this.ObjectModelNode.Visual = new ChartVisual();
            }
        }

        /// <summary>
        /// The four *Visual properties look up named parts ("Main", "Shadow", "Annotation",
        /// "Marker") in the current visual. They return null when there is no visual or the part is
        /// missing or of another type.
        /// </summary>
        internal FrameworkElement MainVisual
        {
            get
            {
                if (this.ObjectModelNode.Visual != null )
                {
                    return this.ObjectModelNode.Visual["Main"] as FrameworkElement;
                }
                else
                {
                    return null;
                }
                
            }
        }

        internal FrameworkElement ShadowVisual
        {
            get
            {
                if (this.ObjectModelNode.Visual != null)
                {
                    return this.ObjectModelNode.Visual["Shadow"] as FrameworkElement;
                }
                else
                {
                    return null;
                }

            }
        }
        internal FrameworkElement AnnotationVisual
        {
            get
            {
                if (this.ObjectModelNode.Visual != null)
                {
                    return this.ObjectModelNode.Visual["Annotation"] as FrameworkElement;
                }
                else
                {
                    return null;
                }

            }
        }



        internal ComponentArt.Win.DataVisualization.Common.Marker MarkerVisual
        {
            get
            {
                if (this.ObjectModelNode.Visual != null)
                {
                    return this.ObjectModelNode.Visual["Marker"] as Marker;
                }
                else
                {
                    return null;
                }
            }
        }




        #endregion


        /// <summary>
        /// Recomputes the coordinates, then measures from the target view point to the nearest
        /// point of the point's target rectangle on each axis, which is zero inside it. The
        /// horizontal distance is weighted by 1000 so it dominates. View (10, 5) and a rectangle X
        /// 2..4, Y 0..8 give 6 * 1000 + 0 = 6000.
        /// </summary>
        internal double DistanceFromViewPoint()
        {
            ChartCoordinatesMapping cs = this.Series.CoordinateSystem;
            this.PrepareForRendering();

            Point vp = cs.GetTargetViewPoint();

            double x0 = vp.X;
            double y0 = vp.Y;

            double x = x0;
            double mint = Math.Min(this.X0Target, this.X1Target);
            double maxt = Math.Max(this.X0Target, this.X1Target);

            if (maxt < x0)
            {
                x = maxt;
            }
          
            if (mint > x0)
            {
                x = mint;
            }

            

            double y = y0;
            double miny = Math.Min(this.Y0Target, this.Y1Target);
            double maxy = Math.Max(this.Y0Target, this.Y1Target);

            if (maxy < y0)
            {
                y = maxy;
            }

            if (miny > y0)
            {
                y = miny;
            }



            double dx = Math.Abs(x - x0);
            double dy = Math.Abs(y - y0);


            dx = dx * 1000;

            return dx + dy;            
        }
            
        internal bool InXRange
        {
            get 
            {
                // Non-XY charts have no X range to test, so every point counts as in range.
                if( this.ChartCategory != ChartCategory.XYChart)
                {
                    return true;
                }

                DataDimension dimension = this.XAxisMapping.Dimension;

            
                // When the axis has no dimension yet, the X dimension from the series' data source
                // cache is used.
                if (dimension == null)
                {
                    dimension = this.Series.ActualDataSourceCasche.XDimension;
                }

                double p0 = dimension.LogicalMin( this.X );
                double p1 = dimension.LogicalMax( this.X );

                    
                // Unset axis bounds become double.MinValue and double.MaxValue, so an unset side
                // never excludes the point. The test is interval overlap: a point that only partly
                // reaches into the axis range still counts.
                double q0 = XAxis.AxisMapping.MinValue == null ? double.MinValue : dimension.Logical(XAxis.AxisMapping.MinValue, 0);
                double q1 = XAxis.AxisMapping.MaxValue == null ? double.MaxValue: dimension.Logical(XAxis.AxisMapping.MaxValue, 1);

               bool res =  q0 <= p1 && p0 <= q1;

                return res;
            }
        }

        /// <summary>
        /// With Y set it returns Y1Logical, the stack top or the value itself, which requires
        /// PrepareLogicalCoordinates to have run. Otherwise From/To or Low/High are mapped on the
        /// spot.
        /// </summary>
        internal void GetLogicalYValueRange(out double min, out double max)
        {
            if (this.Y != null)
            {
                min = this.Y1Logical;
                max = this.Y1Logical;
            }
            else if (From != null)
            {
                min = this.YAxisMapping.Data2Logical(From);
                max = this.YAxisMapping.Data2Logical(To);
            }
            else
            {
                min = this.YAxisMapping.Data2Logical(this.Low);
                max = this.YAxisMapping.Data2Logical(this.High);
            }
        }
		
		/// <summary>
		/// Rect.Empty is returned whenever the current builder is not a bar builder, for example
		/// for marker or pie points.
		/// </summary>
		public Rect GetScreenBarRect()
		{
			DataPointBarVisualBuilder builder = this.Builder as DataPointBarVisualBuilder;

			if (builder != null)
			{
				return builder.DeviceRect();
			}
			else
			{
				return Rect.Empty;
			}
		}

        /// <summary>
        /// A "Main" part that is a Grid holding exactly one child is unwrapped to that child, so
        /// callers get the drawn element rather than its container.
        /// </summary>
        public FrameworkElement GetRenderedElement()
        {
            FrameworkElement mainVisual = null;

            if (this.ObjectModelNode != null && this.ObjectModelNode.Visual != null)
            {
                mainVisual = this.ObjectModelNode.Visual["Main"] as FrameworkElement;
            }

            if (mainVisual is Grid)
            {
                Grid g = mainVisual as Grid;
                if (g.Children.Count == 1)
                {
                    return g.Children[0] as FrameworkElement;
                }
            }

            return mainVisual; 

            
        }

        /// <summary>
        /// Recomputes all coordinates, then maps the middle of the X slot and the top value
        /// Y1Logical, at the series' Z0 depth, to device space.
        /// </summary>
        public Point GetScreenPoint()
        {
            this.PrepareForRendering();

            double xx = this.XAxisMapping.Logical2Target((this.X0Logical + this.X1Logical) / 2);

            double yy = this.YAxisMapping.Logical2Target(this.Y1Logical);

            double zz = this.Series.Z0;

            return this.Series.CoordinateSystem.Target2Device(xx, yy, zz);
        }

        internal Point Relative2Device(double xRelative, double yRelative, double zRelative)
        {
            this.Builder.PrepareForBuilding();
            
            return this.Builder.Relative2Device(xRelative, yRelative, zRelative);
        }

        /// <summary>
        /// Taken from the chart's root series, so every point in a chart reports the same category.
        /// </summary>
        internal ChartCategory ChartCategory
        {
            get
            {
                return this.Series.OwningChart.RootSeries.GetChartCategory();
            }
        }


        internal double R0
        {
            get
            {
                return this.Series.DonutR0;
            }
        }

        internal double R1
        {
            get
            {
                return this.Series.DonutR1;
            }
        }

        /// <summary>
        /// Set outside this class and read only by Angle1 as the running total that positions the
        /// end of the slice.
        /// </summary>
        internal double AccumulatedY
        {
            get;
            set;            
        }

		/// <summary>
		/// Searches the series' point list on every call, so the cost grows with the number of
		/// points.
		/// </summary>
		public int Index
		{
			get
			{
				return this.Series.DataPoints.IndexOf(this);
			}
		}


        #region Convenience properties

        /// <summary>
        /// An all-zero pie series draws every slice in a fixed light grey. Otherwise an own colour
        /// with alpha 0 is replaced: pie series and series with different bar colours use the
        /// palette colour for Index, financial series use the up colour when Open is below Close
        /// and the down colour otherwise (equal values count as down), and other series use the
        /// series colour. Selection inversion and then highlighting are applied last.
        /// </summary>
        public Color ActualColor
        {
            get
            {
                bool isPerPointColorKind = this.Series.IsPieKind || this.Series.UseDifferentBarColors;
                

                if (this.Series.Sum == 0 && this.Series.IsPieKind)
				{
                    return Color.FromArgb(255, 240, 240, 240);
				}                

                Color result = this.Color;

                if (result.A == 0)
                {
                    if (isPerPointColorKind)
                    {
                        result = this.Series.OwningChart.ChartPalette.PrimaryColor(this.Index);
                    }
                    else
                    {

                        if (this.Series.IsFinancial)
                        {
                            // These casts unbox Open and Close, so both must hold boxed doubles,
                            // as BindToData stores them.
                            if ((double) this.Open < (double) this.Close)
                            {

                                result = this.Chart.ChartPalette.CandlestickUpColor;
                            }
                            else
                            {
                                result = this.Chart.ChartPalette.CandlestickDownColor;
                            }
                        }
                        else
                        {
                            result = this.Series.ActualColor;
                        }
                    }
                    
                }


                if (this.Selected)
                {
					if (this.Series.ActualSelectionVisualHint == SelectionVisualHint.InvertedColor)
					{
						result = Utils.Invert(result);
					}
                }

                if (this.ActualHighlighted)
                {
					result = Utils.Highlight(result);
                }

                return result;
            }
        }


        internal bool ActualHighlighted
        {
            get
            {
                return this.Highlighted || this.DynamicHighlighted;
            }
        }

        /// <summary>
        /// A point counts as selected when either it or its whole series is selected.
        /// </summary>
        internal bool ActualSelected
        {
            get
            {
                bool result = this.Selected || this.Series.Selected;

                return result;
            }
        }

        /// <summary>
        /// Reads only the series flag. GetAnnotations, by contrast, also looks at the owning series
        /// above it.
        /// </summary>
        internal bool ActualShowAnnotation
        {
            get
            {
                return this.Series.ShowPointAnnotations;
            }
        }



        /// <summary>
        /// Does something only when the value actually changes. It refreshes like
        /// UpdateAfterPropertyChanged, but without waiting for the chart's build state, and still
        /// skips the per-point rebuild for pie charts.
        /// </summary>
        internal bool DynamicHighlighted
        {
            get
            {
                return dynamicHighlighted;
            }
            set
            {
                if (dynamicHighlighted != value)
                {
                    dynamicHighlighted = value;
                    if (!(this.Chart is PieChart))
                    {
                        this.UpdateVisual();
                    }
                    this.Series.NotifyPointChanged(this);
                }
            }
        }

        private bool dynamicHighlighted;

		/// <summary>
		/// Interpolated points are drawn with the series' missing-point kind, so they can look
		/// different from measured points.
		/// </summary>
		internal ChartKind ActualChartKind
        {
            get
            {
                if (this.State == DataPointState.Interpolated)
                {
                    return this.Series.MissingPointChartKind;
                }
                else
                {
                    return this.Series.ActualChartKind;
                }
            }
        }

		/// <summary>
		/// Non-marker series report ScaleByHeight, which ActualMarkerSize handles with the linear
		/// formula.
		/// </summary>
		internal ScalingType ActualScalingType
		{
			get
			{
				MarkerSeries s = this.Series as MarkerSeries;
				if (s == null)
				{
					return ScalingType.ScaleByHeight;
				}
                return s.ScalingType;
			}
		}

		internal double ActualMaximumBubbleSize
		{
			get
			{                
				MarkerSeriesBase s = this.Series as MarkerSeriesBase;

				if (s != null)
				{
					return s.MaximumBubbleSize;
				}

				return 0;
			}
		}

		/// <summary>
		/// A factor of 1 for other series leaves Z unchanged in the bubble size formulas.
		/// </summary>
		internal double ActualBubbleSizingFactor
		{
			get
			{
				MarkerSeriesBase s = this.Series as MarkerSeriesBase;

				if (s != null)
				{
					return s.ActualBubbleSizingFactor;
				}

				return 1;
			}
		}
        #endregion

		#region Animation
        /// <summary>
        /// Enables the animation effects.
        /// </summary>
        public bool EnableAnimation { get; set; }

        public Animator Animator
        {
            get { return (Animator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }
        // Using a DependencyProperty as the backing store for Animator.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AnimatorProperty =
            DependencyProperty.Register("Animator", typeof(Animator), typeof(DataPoint), new PropertyMetadata(new PropertyChangedCallback(OnAnimatorChanged)));
        /// <summary>
        /// Targets the current main element as soon as an animator is assigned. If no visual exists
        /// yet the target is null, and BuildVisual or UpdateVisual set it later.
        /// </summary>
        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataPoint dp = (DataPoint)o;
            Animator a = e.NewValue as Animator;
            if (a != null)
            {
                a.TargetObject = dp.MainVisual;
            }
        }


        /// <summary>
        /// The point's own animator wins. Otherwise, for a bar series animator, a point animator is
        /// obtained from DataPointAnimator for that series' point animation kind, with Default
        /// mapped to Growing. Other series animators give null.
        /// </summary>
        public Animator ActualAnimator
        {
            get
            {
                if (this.Animator != null)
                {
                    return this.Animator;
                }
                else
                {
                    BarSeriesAnimator bra = this.Series.ActualAnimator as BarSeriesAnimator;

                    if (bra != null)
                    {
                        DataPointAnimationKind ak = (bra.DataPointAnimation == DataPointAnimationKind.Default) ? DataPointAnimationKind.Growing : bra.DataPointAnimation;
                        return DataPointAnimator.GetMainAnimator(ak, this);
                    }

                    return null;
                }
            }
        }

        #region AnimationProgress
        /// <summary>
        /// Progress of the animation, 0 ... 1. Progress 1 represents the properly rendered datapoint with no animation involved. 
        /// </summary>
        internal double AnimationProgress { get; set; }

        /// <summary>
        /// Initiates animation for specific duration.
        /// </summary>
        public void Animate(TimeSpan duration)
        {
            // With animation disabled or no resolvable animator, the call does nothing.
            if (!this.EnableAnimation)
            {
                return;
            }

            Animator actualAnimator = this.ActualAnimator;

            if (actualAnimator != null)
            {
                actualAnimator.Animate(duration);
            }
        }
        #endregion AnimationProgress
        #endregion Animation


        /// <summary>
        /// Produces text such as "{S1.3 Y=7}" for series Id S1, X 3 and Y 7. A null X falls back to
        /// the point's Index, and an empty or null series Id drops the prefix and dot.
        /// </summary>
        public override string ToString()
        {
            string sx = this.X == null ? (this.Index.ToString() ) : this.X.ToString();
            string sid = this.Series.Id == string.Empty || this.Series.Id == null  ? "" : (this.Series.Id + ".");
            string sy = this.Y == null ? "null" : this.Y.ToString();

            return "{" + sid + sx + " Y=" + sy + "}";
        }
    }
}
