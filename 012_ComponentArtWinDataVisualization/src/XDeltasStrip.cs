/*
 * Configures and builds a strip under the horizontal axis that shows the change between values,
 * with separate brushes for rises, falls and unchanged values and several format settings. All
 * settings are dependency properties on this strip. Nothing is drawn until CreateVisual receives a
 * CoordinateAxisStackPanel. BuildVisual then replaces the strip's visual content with a fresh
 * DeltasStrip and copies every setting onto it. It also passes the visible X range converted back
 * to data values, the axis length as the width and the data source. Settings are copied only when
 * BuildVisual runs, so the inner strip holds a snapshot of them from that build.
 */
using System.Windows.Media;
using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// A strip used to display additional information about an object.
    /// </summary>
    [CloneableAttribute()]
    public class XDeltasStrip : XValuesStrip
    {
        #region Constructor

        /// <summary>
        /// Contructs a <see cref="XDeltasStrip"/> instance.
        /// </summary>   
        public XDeltasStrip()
            : base()
        {
           
        }
        #endregion

        #region NegativeBrush

        /// <summary>
        /// Identifies the <see cref="NegativeBrush"/> <see cref="DependencyProperty"/>. This
        /// field is read-only.
        /// </summary>        
        private static readonly DependencyProperty NegativeBrushProperty =
           DependencyProperty.Register("NegativeBrush", typeof(SolidColorBrush), typeof(XDeltasStrip), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the <see cref="Brush"/>.
        /// </summary>
        [CloneableAttribute(CloneAction.ConvertToSharedFreezable)]
        public SolidColorBrush NegativeBrush
        {
            // The property is registered as SolidColorBrush with a null default, so this cast
            // yields null until a brush is set, and BuildVisual hands that null on to the inner
            // strip unchanged.
            get { return (SolidColorBrush)GetValue(NegativeBrushProperty); }
            set { SetValue(NegativeBrushProperty, value); }
        }

        #endregion 

        #region PositiveBrush

        /// <summary>
        /// Identifies the <see cref="PositiveBrush"/> <see cref="DependencyProperty"/>. This
        /// field is read-only.
        /// </summary>        
        private static readonly DependencyProperty PositiveBrushProperty =
           DependencyProperty.Register("PositiveBrush", typeof(SolidColorBrush), typeof(XDeltasStrip), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the <see cref="Brush"/>.
        /// </summary>
        [CloneableAttribute(CloneAction.ConvertToSharedFreezable)]
        public SolidColorBrush PositiveBrush
        {
            // Same rules as NegativeBrush: null by default, and only SolidColorBrush values are
            // accepted because of the registered type.
            get { return (SolidColorBrush)GetValue(PositiveBrushProperty); }
            set { SetValue(PositiveBrushProperty, value); }
        }
 
        #endregion 

        #region NeutralBrush

       /// <summary>
        /// Identifies the <see cref="NeutralBrush"/> <see cref="DependencyProperty"/>. This
        /// field is read-only.
        /// </summary>        
        public static readonly DependencyProperty NeutralBrushProperty =
           DependencyProperty.Register("NeutralBrush", typeof(SolidColorBrush), typeof(XDeltasStrip), new PropertyMetadata(null, OnNeutralBrushPropertyChanged));

        [CloneableAttribute(CloneAction.ConvertToSharedFreezable)]
        public SolidColorBrush NeutralBrush
        {
            // The registered type is SolidColorBrush, so this "as" cast gives the same result as
            // the direct casts used by the other two brushes.
            get { return GetValue(NeutralBrushProperty) as SolidColorBrush; }
            set { SetValue(NeutralBrushProperty, value); }
        }  

        /// <summary>
        /// Called when the <see cref="NeutralBrush"/> has been changed.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property has changed.</param>
        /// <param name="e">The event data of the property change.</param>
        private static void OnNeutralBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            object o = e.NewValue;
        }
        #endregion

        #region ValueOrientation

        /// <summary>
        /// Defaults to HigherValuesAreBetter and is passed to the inner DeltasStrip on every build.
        /// </summary>
        public static readonly DependencyProperty ValueOrientationProperty =
          DependencyProperty.Register("ValueOrientation", typeof(ValueOrientation), typeof(XDeltasStrip),
          new PropertyMetadata(ValueOrientation.HigherValuesAreBetter, OnValueOrientationChanged));

        public ValueOrientation ValueOrientation
        {
            get { return (ValueOrientation)GetValue(ValueOrientationProperty); }
            set { SetValue(ValueOrientationProperty, value); }
        }

        private static void OnValueOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XDeltasStrip axisValuesPanel = (XDeltasStrip) o;
            axisValuesPanel.OnValueOrientationChanged((ValueOrientation) e.OldValue, (ValueOrientation) e.NewValue);
       }

        private void OnValueOrientationChanged(ValueOrientation oldValue, ValueOrientation newValue)
        {
        }

 
        #endregion

        #region Foreground
        /// <summary>
        /// The default white brush is created once in static metadata, so every instance that
        /// leaves Foreground unset shares that same brush object.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty =
          DependencyProperty.Register("Foreground", typeof(Brush), typeof(XDeltasStrip), new PropertyMetadata(new SolidColorBrush(Colors.White))); 

        [CloneableAttribute(CloneAction.ConvertToSharedFreezable)]
        public Brush Foreground
        {
            get { return GetValue(ForegroundProperty) as Brush; }
            set { SetValue(ForegroundProperty, value); }
        } 
        #endregion

        #region FormatPercent
        /// <summary>
        /// Unlike FormatLong and FormatShort, which default to an empty string, this defaults to
        /// null, and BuildVisual passes either value on as it is.
        /// </summary>
        public static readonly DependencyProperty FormatPercentProperty =
         DependencyProperty.Register("FormatPercent", typeof(string), typeof(XDeltasStrip),
         new PropertyMetadata(null, OnFormatPercentPropertyChanged));

        public string FormatPercent
        {
            get { return GetValue(FormatPercentProperty) as string; }
            set { SetValue(FormatPercentProperty, value); }
        }

        private static void OnFormatPercentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        } 

        #endregion

        #region FormatType

        /// <summary>
        /// The default is default(FormatType), the enum member whose value is zero.
        /// </summary>
        public static readonly DependencyProperty FormatTypeProperty =
          DependencyProperty.Register("FormatType", typeof(FormatType), typeof(XDeltasStrip),
          new PropertyMetadata(default(FormatType)));

        public FormatType FormatType
        {
            get { return (FormatType)GetValue(FormatTypeProperty); }
            set { SetValue(FormatTypeProperty, value); }
        }  
        #endregion

        #region UnitType

        /// <summary>
        /// The default is the zero value of UnitType.
        /// </summary>
        public static readonly DependencyProperty UnitTypeProperty =
                     DependencyProperty.Register("UnitType", typeof(UnitType), typeof(XDeltasStrip),
                     new PropertyMetadata(default(UnitType)));

        public UnitType UnitType
        {
            get { return (UnitType)GetValue(UnitTypeProperty); }
            set { SetValue(UnitTypeProperty, value); }
        }

        #endregion

        #region FormatLong

        /// <summary>
        /// Defaults to an empty string, not null, so the inner strip always receives a string
        /// unless one is explicitly set to null.
        /// </summary>
        public static readonly DependencyProperty FormatLongProperty =
          DependencyProperty.Register("FormatLong", typeof(string), typeof(XDeltasStrip),
          new PropertyMetadata(string.Empty, OnFormatLongPropertyChanged));

        public string FormatLong
        {
            get { return GetValue(FormatLongProperty) as string; }
            set { SetValue(FormatLongProperty, value); }
        }

        private static void OnFormatLongPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region FormatShortt

        public static readonly DependencyProperty FormatShortProperty =
          DependencyProperty.Register("FormatShort", typeof(string), typeof(XDeltasStrip),
          new PropertyMetadata(string.Empty, OnFormatShortPropertyChanged));

        public string FormatShort
        {
            get { return GetValue(FormatShortProperty) as string; }
            set { SetValue(FormatShortProperty, value); }
        }

        private static void OnFormatShortPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region CreateVisual()
        /// <summary>
        /// Creates the visual tree of the X axis
        /// </summary>
        /// <param name="context"></param>
        public override void CreateVisual(object context)
        {
            // Any context that is not a CoordinateAxisStackPanel, including null, leaves
            // AxisStackPanel null and skips the build.
            this.AxisStackPanel = context as CoordinateAxisStackPanel;
            if (AxisStackPanel != null)
            {
                BuildVisual();               
            }          
        }
        #endregion
 
        #region BuildVisual()
        /// <summary>
        /// Builds the strip's visual.
        /// </summary>
        internal override void BuildVisual()
        {
            // A new inner strip is created on every build, and Clear runs before Add, so the
            // visual always holds exactly one DeltasStrip and repeated builds do not stack copies.
            DeltasStrip valueStrip = new DeltasStrip();
            valueStrip.AxisMapping = Chart.XAxis.AxisMapping;
            this.Visual.Children.Clear();
            this.Visual.Children.Add(valueStrip);
            // From here each setting of this strip is copied across one by one, and later changes
            // are not pushed until the next build.
            valueStrip.Value = this.Value;
            valueStrip.Target = this.Target;
            valueStrip.BackgroundPath = this.Background;
            valueStrip.FormatString = this.FormatString;           
            valueStrip.CellTemplate = this.CellTemplate;
            valueStrip.X0Path = this.X0Path;
            valueStrip.X1Path = this.X1Path;
            valueStrip.PositiveBrush = this.PositiveBrush;
            valueStrip.NegativeBrush = this.NegativeBrush;
            valueStrip.NeutralBrush = this.NeutralBrush;
            valueStrip.Foreground = this.Foreground;
            valueStrip.FormatLong = this.FormatLong;
            valueStrip.FormatShort = this.FormatShort;
            valueStrip.FormatType = this.FormatType;
            valueStrip.UnitType = this.UnitType;
            valueStrip.FormatPercent = this.FormatPercent;
            valueStrip.ValueOrientation = this.ValueOrientation;
            // Chart is cast to XYChart here, so a chart of any other type throws
            // InvalidCastException at this point in the build.
            DataDimension dimension = ((XYChart)Chart).XAxis.AxisMapping.Dimension;
            // The axis's current logical minimum and maximum are converted back into the X
            // dimension's underlying values, giving the inner strip the data range that is
            // actually visible.
            valueStrip.XStart = dimension.Logical2UnderlyingDimension(((XYChart)Chart).XAxis.AxisMapping.ActualLogicalMinValue);
            valueStrip.XEnd = dimension.Logical2UnderlyingDimension(((XYChart)Chart).XAxis.AxisMapping.ActualLogicalMaxValue);
            // Width comes from the axis mapping's target length, so the inner strip spans the
            // whole drawn axis.
            valueStrip.Width = Axis.AxisMapping.TargetLength;
            // Height is only passed on when it is known and at most 50. For example, an
            // ActualHeight of 30 is copied, while 80 or NaN leaves the inner strip's height unset.
            if (!double.IsNaN(this.ActualHeight) && this.ActualHeight <= 50)
            {
                valueStrip.Height = this.ActualHeight;
            }
            valueStrip.TimeUnit = TimeUnit;
            valueStrip.ValueKind = ValueKind;
            valueStrip.DataSource = DataSource;
        }
        #endregion
    }
}
