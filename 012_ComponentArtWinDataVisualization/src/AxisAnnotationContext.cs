/*
 * Builds the data context handed to axis label visuals and templates. CreateContext picks the
 * DateTime subtype for date dimensions, copies font settings and the formatting string from the
 * label settings, and records the coordinate, converter and culture. Text then produces the label
 * string on demand, either through the converter or through the coordinate's own formatting.
 * Callers may replace the formatting string with SetFormattingString before the context is read.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// Context class for DataBound templates used for Axis Annotation
    /// </summary>
    public class AxisAnnotationContext
    {
        /// <summary>
        /// Set from AxisCoordinates or SetFormattingString; it stays null for contexts built from
        /// RadarAxisLabels unless SetFormattingString is called.
        /// </summary>
        private string formattingString;
        private IValueConverter valueConverter;

        internal static AxisAnnotationContext CreateContext(Coordinate annotationValue, object axisCoordinates, IValueConverter valueConverter, CultureInfo cultureInfo)
        {
            AxisAnnotationContext x;
            // Only DateTime dimensions get DateTimeAxisAnnotationContext, whose date part
            // properties cast Value to DateTime.
            if (annotationValue.Dimension.Kind == DataDimensionKind.DateTime)
            {
                x = new DateTimeAxisAnnotationContext();
            }
            else
            {
                x = new AxisAnnotationContext();
            }

            // Font settings are copied only from AxisCoordinates or RadarAxisLabels; any other
            // object leaves the font properties at their defaults.
            if (axisCoordinates is AxisCoordinates)
            {
                SetFontProperties(x, (axisCoordinates as AxisCoordinates));
            }
            else if (axisCoordinates is RadarAxisLabels)
            {
                SetFontProperties(x, (axisCoordinates as RadarAxisLabels));
            }

            x.Annotation = annotationValue;
            // Start and end both begin at the coordinate's own value.
            x.StartValue = annotationValue.Value;
            x.EndValue = annotationValue.Value;
            x.valueConverter = valueConverter;
            x.CultureInfo = cultureInfo;

            return x;
        }

        private static void SetFontProperties(AxisAnnotationContext context, AxisCoordinates axisCoordinates)
        {
            // AxisCoordinates supplies its ActualFontBrush, whereas the radar overload reads
            // FontBrush directly.
            context.FontBrush = axisCoordinates.ActualFontBrush;
            context.FontStyle = axisCoordinates.FontStyle;
            context.FontSize = axisCoordinates.FontSize;
            context.FontWeight = axisCoordinates.FontWeight;
            context.FontFamily = axisCoordinates.FontFamily;
            context.formattingString = axisCoordinates.FormattingString;
        }

        private static void SetFontProperties(AxisAnnotationContext context, RadarAxisLabels axisCoordinates)
        {
            context.FontBrush = axisCoordinates.FontBrush;
            context.FontStyle = axisCoordinates.FontStyle;
            context.FontSize = axisCoordinates.FontSize;
            context.FontWeight = axisCoordinates.FontWeight;
            context.FontFamily = axisCoordinates.FontFamily;
        }

        /// <summary>
        /// Font brush used by the owner axis 
        /// </summary>
        public Brush FontBrush { get; set; }

        /// <summary>
        /// Font style used by the owner axis
        /// </summary>
        public FontStyle FontStyle { get; set; }

        /// <summary>
        /// Font size used by the owner axis
        /// </summary>
        public double FontSize { get; set; }

        /// <summary>
        /// Font weight used by the owner axis
        /// </summary>
        public FontWeight FontWeight { get; set; }

        /// <summary>
        /// Font familty used by the owner axis
        /// </summary>
        public FontFamily FontFamily { get; set; }

        /// <summary>
        /// Value of the coordinate to which this annotation is applied to
        /// </summary>
        public object Value { get { return Annotation.Value; } }

        internal object StartValue
        {
            get;
            set;
        }

        internal object EndValue
        {
            get;
            set;
        }

        internal Coordinate Annotation
        {
            get;
            set;
        }

        /// <summary>
        /// Text diaplyed by this annotation. If an annotation converter has been provided by the axis then this value will respect the conversion.
        /// </summary>
        public string Text
        {
            get
            {
                // The converter receives the stored formatting string as its parameter and
                // the CultureInfo property of this context, or CultureInfo.CurrentCulture when
                // that is null. A non-string result makes the cast throw InvalidCastException.
                if (valueConverter != null)
                {
                    return (string)valueConverter.Convert(Annotation.Value, typeof(string), formattingString, this.CultureInfo ?? CultureInfo.CurrentCulture);
                }
                else
                {
                    // Without a converter the coordinate formats itself, and formattingString may
                    // be null here.
                    return Annotation.GetText(formattingString);
                }
            }
        }

        /// <summary>
        /// Sets the formatting string that is applied to this annotation
        /// </summary>
        public void SetFormattingString(string formattingSTring)
        {
            formattingString = formattingSTring;
        }

        /// <summary>
        /// Set only by CreateContext; read by the date part properties of
        /// DateTimeAxisAnnotationContext.
        /// </summary>
        internal CultureInfo CultureInfo
        {
            get;
            private set;
        }
    }
}
