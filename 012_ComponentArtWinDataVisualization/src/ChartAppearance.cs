/*
 * Holds the chart's default look as brushes and colours that other chart code reads, and raises
 * PropertyChanged whenever one of them is assigned so bound views can refresh. The constructor
 * fills every backing field through SetDefaults, which builds each brush or colour from a packed
 * ARGB number via GetColor. Brush-typed properties store whatever brush is given. The object-typed
 * colour properties accept a Color or a string and always keep a Color internally. Each setter
 * writes its field before raising the event, so handlers already see the new value.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;
    using Common;
    using ChartUtils = ComponentArt.Win.DataVisualization.Utils;

    /// <summary>
    /// This class provides chart look and feel configuration
    /// </summary>
    public class ChartAppearance : INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies of the propery change
        /// </summary>
        /// <param name="propertyName">The name of the property that 
        /// has changed.</param>
        public void NotifyPropertyChanged(string propertyName)
        {
            // The method is public, so other code can raise the event too. The name is passed
            // through unchecked, so a wrong name reaches handlers as given and bindings to the
            // intended property will not refresh.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// SetDefaults writes the fields directly, so construction never raises PropertyChanged.
        /// Every property starts with a value except the two secondary stripe brushes, which
        /// SetDefaults leaves null.
        /// </summary>
        public ChartAppearance()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets the HorizontalCoordinateLineBrush
        /// </summary>
        public Brush HorizontalCoordinateLineBrush
        {
            get
            {
                return _valueOf_HorizontalCoordinateLineBrush;
            }
            set
            {
                // There is no equality check: assigning the same brush again still raises
                // PropertyChanged, and null is stored as given.
                _valueOf_HorizontalCoordinateLineBrush = value;
                NotifyPropertyChanged("HorizontalCoordinateLineBrush");
            }
        }
        /// <summary>
        /// Defaults to a solid brush from 0x80808080, which GetColor splits into alpha 128 and red,
        /// green and blue of 128 each.
        /// </summary>
        private Brush _valueOf_HorizontalCoordinateLineBrush;
        
        /// <summary>
        /// Gets or sets the HorizontalMinorCoordinateLineBrush
        /// </summary>
        public Brush HorizontalMinorCoordinateLineBrush
        {
            get
            {
                return _valueOf_HorizontalMinorCoordinateLineBrush;
            }
            set
            {
                _valueOf_HorizontalMinorCoordinateLineBrush = value;
                NotifyPropertyChanged("HorizontalMinorCoordinateLineBrush");
            }
        }
        /// <summary>
        /// Defaults to the same channels as the major horizontal line but with alpha 0x40 (64)
        /// instead of 0x80 (128), so minor lines draw at half that opacity.
        /// </summary>
        private Brush _valueOf_HorizontalMinorCoordinateLineBrush;

        /// <summary>
        /// Gets or sets the VerticalCoordinateLineBrush
        /// </summary>
        public Brush VerticalCoordinateLineBrush
        {
            get
            {
                return _valueOf_VerticalCoordinateLineBrush;
            }
            set
            {
                _valueOf_VerticalCoordinateLineBrush = value;
                NotifyPropertyChanged("VerticalCoordinateLineBrush");
            }
        }
        /// <summary>
        /// Vertical lines default to the same colours as the horizontal ones but get their own
        /// brush instances, so changing one direction leaves the other as it was.
        /// </summary>
        private Brush _valueOf_VerticalCoordinateLineBrush;

        /// <summary>
        /// Gets or sets the VerticalMinorCoordinateLineBrush
        /// </summary>
        public Brush VerticalMinorCoordinateLineBrush
        {
            get
            {
                return _valueOf_VerticalMinorCoordinateLineBrush;
            }
            set
            {
                _valueOf_VerticalMinorCoordinateLineBrush = value;
                NotifyPropertyChanged("VerticalMinorCoordinateLineBrush");
            }
        }
        /// <summary>
        /// Defaults like the horizontal minor brush, at alpha 64.
        /// </summary>
        private Brush _valueOf_VerticalMinorCoordinateLineBrush;

        /// <summary>
        /// Gets or sets the XYPlaneBackgroundBrush
        /// </summary>
        public Brush XYPlaneBackgroundBrush
        {
            get
            {
                return _valueOf_XYPlaneBackgroundBrush;
            }
            set
            {
                _valueOf_XYPlaneBackgroundBrush = value;
                NotifyPropertyChanged("XYPlaneBackgroundBrush");
            }
        }
        /// <summary>
        /// SetDefaults gives this a LinearGradientBrush, but any Brush type may be assigned and
        /// replaces it as a whole.
        /// </summary>
        private Brush _valueOf_XYPlaneBackgroundBrush;

        /// <summary>
        /// Gets or sets the XZPlaneBackgroundBrush
        /// </summary>
        public Brush XZPlaneBackgroundBrush
        {
            get
            {
                return _valueOf_XZPlaneBackgroundBrush;
            }
            set
            {
                _valueOf_XZPlaneBackgroundBrush = value;
                NotifyPropertyChanged("XZPlaneBackgroundBrush");
            }
        }
        /// <summary>
        /// SetDefaults gives this a very faint gradient. See SetDefaults for the stops and the span
        /// it covers.
        /// </summary>
        private Brush _valueOf_XZPlaneBackgroundBrush;

        /// <summary>
        /// Gets or sets the CoordinatePlaneFrameBrush
        /// </summary>
        public Brush CoordinatePlaneFrameBrush
        {
            get
            {
                return _valueOf_CoordinatePlaneFrameBrush;
            }
            set
            {
                _valueOf_CoordinatePlaneFrameBrush = value;
                NotifyPropertyChanged("CoordinatePlaneFrameBrush");
            }
        }
        /// <summary>
        /// Defaults to black at alpha 0xC0 (192). The axis annotation font starts with the same
        /// colour in a separate brush, so the two can be changed independently.
        /// </summary>
        private Brush _valueOf_CoordinatePlaneFrameBrush;

        /// <summary>
        /// Gets or sets the AxisAnnotationFontBrush
        /// </summary>
        public Brush AxisAnnotationFontBrush
        {
            get
            {
                return _valueOf_AxisAnnotationFontBrush;
            }
            set
            {
                _valueOf_AxisAnnotationFontBrush = value;
                NotifyPropertyChanged("AxisAnnotationFontBrush");
            }
        }
        private Brush _valueOf_AxisAnnotationFontBrush;

        /// <summary>
        /// Gets or sets the PrimaryHorizontalStripeBrush
        /// </summary>
        public Brush PrimaryHorizontalStripeBrush
        {
            get
            {
                return _valueOf_PrimaryHorizontalStripeBrush;
            }
            set
            {
                _valueOf_PrimaryHorizontalStripeBrush = value;
                NotifyPropertyChanged("PrimaryHorizontalStripeBrush");
            }
        }
        /// <summary>
        /// Primary horizontal stripes default to a translucent light fill, while the secondary ones
        /// start null.
        /// </summary>
        private Brush _valueOf_PrimaryHorizontalStripeBrush;

        /// <summary>
        /// Gets or sets the SecondaryHorizontalStripeBrush
        /// </summary>
        public Brush SecondaryHorizontalStripeBrush
        {
            get
            {
                return _valueOf_SecondaryHorizontalStripeBrush;
            }
            set
            {
                _valueOf_SecondaryHorizontalStripeBrush = value;
                NotifyPropertyChanged("SecondaryHorizontalStripeBrush");
            }
        }
        /// <summary>
        /// SetDefaults does not assign this field, so the property returns null until a value is
        /// set.
        /// </summary>
        private Brush _valueOf_SecondaryHorizontalStripeBrush;

        /// <summary>
        /// Gets or sets the PrimaryVerticalStripeBrush
        /// </summary>
        public Brush PrimaryVerticalStripeBrush
        {
            get
            {
                return _valueOf_PrimaryVerticalStripeBrush;
            }
            set
            {
                _valueOf_PrimaryVerticalStripeBrush = value;
                NotifyPropertyChanged("PrimaryVerticalStripeBrush");
            }
        }
        /// <summary>
        /// Defaults to 0x00000000, which is alpha 0, so primary vertical stripes are invisible
        /// until a visible brush is assigned.
        /// </summary>
        private Brush _valueOf_PrimaryVerticalStripeBrush;

        /// <summary>
        /// Gets or sets the SecondaryVerticalStripeBrush
        /// </summary>
        public Brush SecondaryVerticalStripeBrush
        {
            get
            {
                return _valueOf_SecondaryVerticalStripeBrush;
            }
            set
            {
                _valueOf_SecondaryVerticalStripeBrush = value;
                NotifyPropertyChanged("SecondaryVerticalStripeBrush");
            }
        }
        /// <summary>
        /// SetDefaults also leaves this field null.
        /// </summary>
        private Brush _valueOf_SecondaryVerticalStripeBrush;

        /// <summary>
        /// Gets or sets the FinancialPointStrokeBrush
        /// </summary>
        public Brush FinancialPointStrokeBrush
        {
            get
            {
                return _valueOf_FinancialPointStrokeBrush;
            }
            set
            {
                _valueOf_FinancialPointStrokeBrush = value;
                NotifyPropertyChanged("FinancialPointStrokeBrush");
            }
        }
        /// <summary>
        /// Defaults to gray 128 at alpha 192, a solid brush shared by no other property.
        /// </summary>
        private Brush _valueOf_FinancialPointStrokeBrush;

        /// <summary>
        /// Gets or sets the CandlestickDownColor
        /// </summary>
        public object CandlestickDownColor
        {
            get
            {
                // Returns the stored Color boxed as object, so a string set earlier comes back as
                // its parsed Color rather than the original text.
                return _valueOf_CandlestickDownColor;
            }
            set
            {
                // A Color is unboxed as it is. Any other value is cast to string and parsed by
                // ColorExt.FromString. A value of another type throws InvalidCastException at that
                // cast, before the field is written, so the old colour stays and no event is
                // raised.
                _valueOf_CandlestickDownColor = value is Color ? (Color)value : ChartUtils.ColorExt.FromString((string)value);
                NotifyPropertyChanged("CandlestickDownColor");
            }
        }
        /// <summary>
        /// Defaults to an opaque colour with only the red channel set, to 0xC0 (192).
        /// </summary>
        private Color _valueOf_CandlestickDownColor;

        /// <summary>
        /// Gets or sets the CandlestickUpColor
        /// </summary>
        public object CandlestickUpColor
        {
            get
            {
                return _valueOf_CandlestickUpColor;
            }
            set
            {
                _valueOf_CandlestickUpColor = value is Color ? (Color)value : ChartUtils.ColorExt.FromString((string)value);
                NotifyPropertyChanged("CandlestickUpColor");
            }
        }
        /// <summary>
        /// Set exactly as CandlestickDownColor is. Defaults to opaque with only the green channel
        /// set, to 0xC0.
        /// </summary>
        private Color _valueOf_CandlestickUpColor;

        /// <summary>
        /// Gets or sets the DataPointPopupValueColor
        /// </summary>
        public object DataPointPopupValueColor
        {
            get
            {
                return _valueOf_DataPointPopupValueColor;
            }
            set
            {
                _valueOf_DataPointPopupValueColor = value is Color ? (Color)value : ChartUtils.ColorExt.FromString((string)value);
                NotifyPropertyChanged("DataPointPopupValueColor");
            }
        }
        /// <summary>
        /// Defaults to opaque gray 128.
        /// </summary>
        private Color _valueOf_DataPointPopupValueColor;

        /// <summary>
        /// Gets or sets the DataPointPopupIndexColor
        /// </summary>
        public object DataPointPopupIndexColor
        {
            get
            {
                return _valueOf_DataPointPopupIndexColor;
            }
            set
            {
                _valueOf_DataPointPopupIndexColor = value is Color ? (Color)value : ChartUtils.ColorExt.FromString((string)value);
                NotifyPropertyChanged("DataPointPopupIndexColor");
            }
        }
        /// <summary>
        /// Defaults to opaque black.
        /// </summary>
        private Color _valueOf_DataPointPopupIndexColor;

        /// <summary>
        /// Gets or sets the DataPointAnnotationValueColor
        /// </summary>
        public object DataPointAnnotationValueColor
        {
            get
            {
                return _valueOf_DataPointAnnotationValueColor;
            }
            set
            {
                _valueOf_DataPointAnnotationValueColor = value is Color ? (Color)value : ChartUtils.ColorExt.FromString((string)value);
                NotifyPropertyChanged("DataPointAnnotationValueColor");
            }
        }
        /// <summary>
        /// The value and index annotation colours both default to opaque white.
        /// </summary>
        private Color _valueOf_DataPointAnnotationValueColor;

        /// <summary>
        /// Gets or sets the DataPointAnnotationIndexColor
        /// </summary>
        public object DataPointAnnotationIndexColor
        {
            get
            {
                return _valueOf_DataPointAnnotationIndexColor;
            }
            set
            {
                _valueOf_DataPointAnnotationIndexColor = value is Color ? (Color)value : ChartUtils.ColorExt.FromString((string)value);
                NotifyPropertyChanged("DataPointAnnotationIndexColor");
            }
        }
        private Color _valueOf_DataPointAnnotationIndexColor;

        /// <summary>
        /// Gets or sets the DataPointAnnotationBackground
        /// </summary>
        public object DataPointAnnotationBackground
        {
            get
            {
                return _valueOf_DataPointAnnotationBackground;
            }
            set
            {
                _valueOf_DataPointAnnotationBackground = value is Color ? (Color)value : ChartUtils.ColorExt.FromString((string)value);
                NotifyPropertyChanged("DataPointAnnotationBackground");
            }
        }
        /// <summary>
        /// Although this is a background, it is stored as a Color, unlike
        /// FunnelCenterAnnotationBackground, which is a Brush. It defaults to gray 128 at alpha
        /// 128.
        /// </summary>
        private Color _valueOf_DataPointAnnotationBackground;

        /// <summary>
        /// Gets or sets the FunnelSideAnnotationBrush
        /// </summary>
        public Brush FunnelSideAnnotationBrush
        {
            get
            {
                return _valueOf_FunnelSideAnnotationBrush;
            }
            set
            {
                _valueOf_FunnelSideAnnotationBrush = value;
                NotifyPropertyChanged("FunnelSideAnnotationBrush");
            }
        }
        /// <summary>
        /// Defaults to an opaque white solid brush.
        /// </summary>
        private Brush _valueOf_FunnelSideAnnotationBrush;

        /// <summary>
        /// Gets or sets the FunnelCenterAnnotationBrush
        /// </summary>
        public Brush FunnelCenterAnnotationBrush
        {
            get
            {
                return _valueOf_FunnelCenterAnnotationBrush;
            }
            set
            {
                _valueOf_FunnelCenterAnnotationBrush = value;
                NotifyPropertyChanged("FunnelCenterAnnotationBrush");
            }
        }
        /// <summary>
        /// Defaults to opaque white in its own brush, separate from the side annotation brush.
        /// </summary>
        private Brush _valueOf_FunnelCenterAnnotationBrush;

        /// <summary>
        /// Gets or sets the FunnelCenterAnnotationBackground
        /// </summary>
        public Brush FunnelCenterAnnotationBackground
        {
            get
            {
                return _valueOf_FunnelCenterAnnotationBackground;
            }
            set
            {
                _valueOf_FunnelCenterAnnotationBackground = value;
                NotifyPropertyChanged("FunnelCenterAnnotationBackground");
            }
        }
        /// <summary>
        /// Defaults to gray 128 at alpha 128, the same colour as DataPointAnnotationBackground but
        /// held as a brush.
        /// </summary>
        private Brush _valueOf_FunnelCenterAnnotationBackground;

        /// <summary>
        /// Gets or sets the default fill color for the markers
        /// </summary>
        public object DefaultMarkerFillColor
        {
            get
            {
                return _valueOf_DefaultMarkerFillColor;
            }
            set
            {
                _valueOf_DefaultMarkerFillColor = value is Color ? (Color)value : ChartUtils.ColorExt.FromString((string)value);
                NotifyPropertyChanged("DefaultMarkerFillColor");
            }
        }
        /// <summary>
        /// Converted from a Color or string like the other object-typed colours. Defaults to
        /// 0x00FFFFFF, white with alpha 0, so markers draw no fill until a colour is set.
        /// </summary>
        private Color _valueOf_DefaultMarkerFillColor;

        /// <summary>
        /// Sets the colors to defaults.
        /// </summary>
        private void SetDefaults()
        {
            // Every brush here is a new instance, so no two properties share a brush object even
            // where their colours match.
            _valueOf_HorizontalCoordinateLineBrush = new SolidColorBrush(GetColor(0X80808080));
            _valueOf_HorizontalMinorCoordinateLineBrush = new SolidColorBrush(GetColor(0X40808080));
            _valueOf_VerticalCoordinateLineBrush = new SolidColorBrush(GetColor(0X80808080));
            _valueOf_VerticalMinorCoordinateLineBrush = new SolidColorBrush(GetColor(0X40808080));
            // The object initializer replaces the start and end points set by the angle argument.
            // The gradient runs top to bottom over the first 15 percent of the height, from gray
            // at alpha 32 to alpha 0. With WPF's default pad spread, the rest stays transparent.
            _valueOf_XYPlaneBackgroundBrush = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop { Color = GetColor(0x20808080), Offset = 0 },
                new GradientStop { Color = GetColor(0X00808080), Offset = 1 }
            }, 0) { StartPoint = new Point(0.5, 0), EndPoint = new Point(0.5, 0.15) };

            // Fades from black at alpha 16 at the top to white at alpha 16 halfway down. Below
            // that the end colour continues.
            _valueOf_XZPlaneBackgroundBrush = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop { Color = GetColor(0X10000000), Offset = 0 },
                new GradientStop { Color = GetColor(0X10FFFFFF), Offset = 1 }
            }, 0) { StartPoint = new Point(0.5, 0), EndPoint = new Point(0.5, 0.5) };

            // The frame and axis text both default to black at alpha 192.
            _valueOf_CoordinatePlaneFrameBrush = new SolidColorBrush(GetColor(0XC0000000));
            _valueOf_AxisAnnotationFontBrush = new SolidColorBrush(GetColor(0XC0000000));
            // Gray 192 at alpha 64.
            _valueOf_PrimaryHorizontalStripeBrush = new SolidColorBrush(GetColor(0x40C0C0C0));
            _valueOf_PrimaryVerticalStripeBrush = new SolidColorBrush(GetColor(0X00000000));

            _valueOf_FinancialPointStrokeBrush = new SolidColorBrush(GetColor(0xC0808080));
            // Candlestick and marker defaults are plain Color values, not brushes, matching their
            // object-typed properties.
            _valueOf_CandlestickDownColor = GetColor(0XFFC00000);
            _valueOf_CandlestickUpColor = GetColor(0XFF00C000);
            _valueOf_DefaultMarkerFillColor = GetColor(0X00FFFFFF);

            // Popup value text defaults to opaque gray and popup index text to opaque black.
            _valueOf_DataPointPopupValueColor = GetColor(0XFF808080);
            _valueOf_DataPointPopupIndexColor = GetColor(0XFF000000);
            _valueOf_DataPointAnnotationValueColor = GetColor(0XFFFFFFFF);
            _valueOf_DataPointAnnotationIndexColor = GetColor(0XFFFFFFFF);
            _valueOf_DataPointAnnotationBackground = GetColor(0x80808080);

            // The funnel text brushes default to opaque white, and the centre background to
            // half-transparent gray.
            _valueOf_FunnelSideAnnotationBrush = new SolidColorBrush(GetColor(0XFFFFFFFF));
            _valueOf_FunnelCenterAnnotationBrush = new SolidColorBrush(GetColor(0XFFFFFFFF));
            _valueOf_FunnelCenterAnnotationBackground = new SolidColorBrush(GetColor(0x80808080));
        }

        /// <summary>
        /// Converts UInt to Color, used for default initialization.
        /// </summary>
        /// <param name="argb">The argb.</param>
        internal static Color GetColor(uint argb)
        {
            // Each channel is shifted down to the low eight bits and masked. For example,
            // 0x80C00010 gives alpha 0x80, red 0xC0, green 0x00 and blue 0x10.
            try
            {
                byte a = (byte)((argb >> 24) & 0xFF);
                byte r = (byte)((argb >> 16) & 0xFF);
                byte g = (byte)((argb >> 8) & 0xFF);
                byte b = (byte)((argb >> 0) & 0xFF);

                return Color.FromArgb(a, r, g, b);
            }

            catch 
            { 
            }

            // Reached only if the block above throws, in which case the result is fully
            // transparent.
            return Colors.Transparent;
        }
    }
}
