/*
 * Holds the user-settable look of radar axis labels as dependency properties and works out the
 * template and label positions in effect. Every property change calls the inherited UpdateVisual
 * or BuildVisual, so setting a value redraws the labels without a separate refresh. ActualTemplate
 * and ActualCoordinates prefer an explicitly set value. Otherwise they fall back to a chart
 * default or to the axis annotation, caching that fallback after the first successful lookup.
 * LabelTemplateName and Axis are virtual and select those fallbacks; the base versions return
 * "Undefined" and null.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents labels on a radar axis.
    /// </summary>
    public class RadarAxisLabels : MainChartAreaMember
    {
        #region TemplateProperty
        /// <summary>
        /// DependencyProperty accessor to get or set Template.
        /// </summary>
        public DataTemplate Template
        {
            get { return (DataTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        /// <summary>
        /// DependencyProperty accessor to get or set Template.
        /// </summary>
        public static readonly DependencyProperty TemplateProperty =
         DependencyProperty.Register("Template",
            typeof(DataTemplate),
            typeof(RadarAxisLabels),
            new PropertyMetadata(null,OnTemplateChanged));

        /// <summary>
        /// A Template change calls UpdateVisual, while the format, font and converter callbacks
        /// below call BuildVisual instead.
        /// </summary>
        static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var v = (RadarAxisLabels)o;
            v.UpdateVisual();
        }
        #endregion // TemplateProperty

        #region ActualTemplate

        /// <summary>
        /// Gets - The template that should be used for the current label.
        /// </summary>
        protected DataTemplate ActualTemplate
        {
            get
            {
                // An explicit Template always wins and is read fresh on each get, so it is never
                // cached.
                if (Template != null)
                    return Template;

                // The default is looked up once by LabelTemplateName and then kept. A lookup that
                // yields null, or an entry that is not a DataTemplate, is tried again on the next
                // get. Once a template is cached, later changes to the chart's defaults are not
                // seen.
                if (this.actualTemplate == null)
                    this.actualTemplate = Chart.DefaultDataTemplates[LabelTemplateName] as DataTemplate;

                return this.actualTemplate;
            }
        }

        /// <summary>
        /// Get the name used to retrieve the DataTemplate from the Chart's
        /// DefaultDataTemplates collection.
        /// </summary>
        internal virtual string LabelTemplateName
        {
            // Virtual key into Chart.DefaultDataTemplates that ActualTemplate uses when Template
            // is null.
            get { return "Undefined"; }
        }

        DataTemplate actualTemplate;

        #endregion // ActualTemplate

        #region Coordinates Property

        /// <summary>
        /// A Coordinates change calls UpdateVisual, and ActualCoordinates sees the new value on its
        /// next get because explicit coordinates are never cached.
        /// </summary>
        static void OnCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var m = (RadarAxisLabels)o;
            m.UpdateVisual();
        }

        /// <summary>
        /// Gets or sets the coordinates along the axis.
        /// </summary>
        public Coordinates Coordinates
        {
            get { return (Coordinates)GetValue(CoordinatesProperty); }
            set { SetValue(CoordinatesProperty, value); }
        }

        /// <summary>
        /// Identifies the Coordinates dependency property.
        /// </summary>
        public static readonly DependencyProperty CoordinatesProperty =
            DependencyProperty.Register("Coordinates", typeof(Coordinates),
            typeof(RadarAxisLabels), new PropertyMetadata(null,
            OnCoordinatesChanged));

        #endregion // Coordinates Property

        #region ActualAxisLabelCoordinates

        /// <summary>
        /// Explicit Coordinates are converted with GetCoordinateValues on every get. Otherwise the
        /// axis annotation's label coordinates are computed once and cached, taken from
        /// ActualAnnotation if present and from the axis's default annotation if not. With no axis,
        /// as in this base class, the result is null and the lookup runs again on each get.
        /// </summary>
        internal Collection<Coordinate> ActualCoordinates
        {
            get
            {
                if (Coordinates != null)
                    return Coordinates.GetCoordinateValues();

                // Once cached, the fallback ignores later changes to the axis, and it is returned
                // again if Coordinates is set back to null.
                if (this.computedCoordinates == null)
                {
                    // Get the axis
                    AxisAnnotation defaultAnnotation = null;
                    if (Axis != null)
                    {
                        // Get the annotation
                        defaultAnnotation =
                            (Axis.ActualAnnotation == null)
                            ? Axis.GetDefaultAxisAnnotation()
                            : Axis.ActualAnnotation;
                    }

                    // Take the coordinates from the annotation
                    if (defaultAnnotation != null)
                        this.computedCoordinates =
                            defaultAnnotation.ActualLabelCoordinates.GetCoordinateValues();
                }

                return computedCoordinates;
            }
        }
        Collection<Coordinate> computedCoordinates;
        #endregion // ActualAxisLabelCoordinates

        #region Axis property
        /// <summary>
        /// The base returns null, so in this class the fallback coordinates are always null.
        /// </summary>
        internal virtual Axis Axis
        {
            get { return null; }
        }
        #endregion // Axis property

        #region Format property

        /// <summary>
        /// Format, font and converter changes rebuild the labels through BuildVisual rather than
        /// UpdateVisual.
        /// </summary>
        static void OnFormatChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var m = (RadarAxisLabels)o;
            m.BuildVisual();
        }

        /// <summary>
        /// Gets or sets the format text (e.g., "P2" for 2 decimal places).
        /// </summary>
        public string Format
        {
            // Defaults to "g", the .NET general numeric format, when unset.
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        /// <summary>
        /// Identifies the Format dependency property.
        /// </summary>
        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format", typeof(string),
            typeof(RadarAxisLabels), new PropertyMetadata("g",
            OnFormatChanged));

        #endregion // Format property

        #region FontFamily

        static void OnFontFamilyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAxisLabels m = (RadarAxisLabels)o;
            m.BuildVisual();
        }

        /// <summary>
        /// Gets or sets the font family with which to render text.
        /// </summary>
        public FontFamily FontFamily
        {
            // Defaults to the Segoe UI family when unset.
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        /// <summary>
        /// Identifies the FontFamily dependency property.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty =
         DependencyProperty.Register("FontFamily",
            typeof(FontFamily),
            typeof(RadarAxisLabels),
            new PropertyMetadata(new FontFamily("Segoe UI"), 
                OnFontFamilyChanged));
        #endregion // FontFamily

        #region FontSize

        static void OnFontSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAxisLabels m = (RadarAxisLabels)o;
            m.BuildVisual();
        }

        /// <summary>
        /// Gets or sets the font size with which to render text.
        /// </summary>
        public double FontSize
        {
            // Defaults to 11.0 device-independent units when unset.
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Identifies the FontSize dependency property.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
         DependencyProperty.Register("FontSize",
            typeof(double),
            typeof(RadarAxisLabels),
            new PropertyMetadata(11.0, OnFontSizeChanged));
        #endregion // FontSize

        #region FontStyle

        static void OnFontStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAxisLabels m = (RadarAxisLabels)o;
            m.BuildVisual();
        }

        /// <summary>
        /// Gets or sets the font style with which to render text.
        /// </summary>
        public FontStyle FontStyle
        {
            // Defaults to FontStyles.Normal when unset.
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        /// <summary>
        /// Identifies the FontStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty FontStyleProperty =
         DependencyProperty.Register("FontStyle",
            typeof(FontStyle),
            typeof(RadarAxisLabels),
            new PropertyMetadata(FontStyles.Normal,
                OnFontStyleChanged));
        #endregion // FontStyle

        #region FontWeight

        static void OnFontWeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAxisLabels m = (RadarAxisLabels)o;
            m.BuildVisual();
        }

        /// <summary>
        /// Gets or sets the font weight with which to render text.
        /// </summary>
        public FontWeight FontWeight
        {
            // Defaults to FontWeights.Normal when unset.
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        /// <summary>
        /// Identifies the FontWeight dependency property.
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty =
         DependencyProperty.Register("FontWeight",
            typeof(FontWeight),
            typeof(RadarAxisLabels),
            new PropertyMetadata(FontWeights.Normal,
                OnFontWeightChanged));
        #endregion // FontWeight

        #region FontBrush

        static void OnFontBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAxisLabels m = (RadarAxisLabels)o;
            m.BuildVisual();
        }

        /// <summary>
        /// Gets or sets the font brush to use to paint the text bands with.
        /// </summary>
        public Brush FontBrush
        {
            // Null unless set.
            get { return (Brush)GetValue(FontBrushProperty); }
            set { SetValue(FontBrushProperty, value); }
        }

        /// <summary>
        /// Identifies the FontBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty FontBrushProperty =
         DependencyProperty.Register("FontBrush",
            typeof(Brush),
            typeof(RadarAxisLabels),
            new PropertyMetadata(null,
                OnFontBrushChanged));
        #endregion // FontBrush

        #region LabelValueConverter property
        static void OnLabelValueConverterChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAxisLabels m = (RadarAxisLabels)o;
            m.BuildVisual();
        }

        /// <summary>
        /// Gets or sets an IValueConverter that is invoked upon each label before passing
        /// it to the DataTemplate.
        /// </summary>
        public IValueConverter LabelValueConverter
        {
            // Null unless set.
            get { return (IValueConverter)GetValue(LabelValueConverterProperty); }
            set { SetValue(LabelValueConverterProperty, value); }
        }
        /// <summary>
        /// Identifies the LabelValueConverter dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelValueConverterProperty =
         DependencyProperty.Register("LabelValueConverter",
            typeof(IValueConverter),
            typeof(RadarAxisLabels),
            new PropertyMetadata(null,
                OnLabelValueConverterChanged));
        #endregion // LabelValueConverter property
    }
}
