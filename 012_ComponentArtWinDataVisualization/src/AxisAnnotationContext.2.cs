using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;
using ComponentArt.Win.DataVisualization.Charting;
using ComponentArt.Win.DataVisualization;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents the <see cref="AxisAnnotation"/> data context.
    /// </summary>
    public class AxisAnnotationContext
    {
        private string formattingString;
        private IValueConverter valueConverter;
        /// <summary>
        /// Builds the data context bound to one label's visual. Date values get the subclass that
        /// exposes day, month and year parts for templates.
        /// </summary>
        internal static AxisAnnotationContext CreateContext(Coordinate annotationValue, object axisCoordinates, IValueConverter valueConverter)
        {
            AxisAnnotationContext result;
            if (annotationValue.Dimension.Kind == DataDimensionKind.DateTime)
                result = new DateTimeAxisAnnotationContext();
            else
                result = new AxisAnnotationContext();
            // Only AxisCoordinates supplies a formatting string. Radar labels copy fonts only, so
            // their text uses a null format.
            if (axisCoordinates is AxisCoordinates)
                SetFontProperties(result, axisCoordinates as AxisCoordinates);
            else if (axisCoordinates is RadarAxisLabels)
                SetFontProperties(result, axisCoordinates as RadarAxisLabels);
            result.Annotation = annotationValue;
            // Start and end both begin at the label's own value.
            result.StartValue = annotationValue.Value;
            result.EndValue = annotationValue.Value;
            result.valueConverter = valueConverter;
            return result;
        }
        private static void SetFontProperties(AxisAnnotationContext context, AxisCoordinates axisCoordinates)
        {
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
        /// Gets or sets the <see cref="System.Windows.Media.Brush"/> that will be used to renader the <see cref="AxisAnnotation"/>
        /// </summary>
        public Brush FontBrush { get; set; }
        /// <summary>
        /// Gets or sets the <see cref="FontStyle"/> that will be used to renader the <see cref="AxisAnnotation"/>
        /// </summary>
        public FontStyle FontStyle { get; set; }
        /// <summary>
        /// Gets or sets the font size that will be used to renader the <see cref="AxisAnnotation"/>
        /// </summary>
        public double FontSize { get; set; }
        /// <summary>
        /// Gets or sets the <see cref="FontWeight"/> that will be used to renader the <see cref="AxisAnnotation"/>
        /// </summary>
        public FontWeight FontWeight { get; set; }
        /// <summary>
        /// Gets or sets the <see cref="FontFamily"/> that will be used to renader the <see cref="AxisAnnotation"/>
        /// </summary>
        public FontFamily FontFamily { get; set; }        
        /// <summary>
        /// Gets the <see cref="AxisAnnotation"/> value
        /// </summary>
        public object Value { get { return this.Annotation.Value; } }
        internal object StartValue { get; set; }
        internal object EndValue { get; set; }       
        /// <summary>
        /// Gets the annotation
        /// </summary>
        internal Coordinate Annotation { get; set; }        
        /// <summary>
        /// Gets the text representation of the current <see cref="AxisAnnotation"/>
        /// </summary>
        public string Text
        {
            // A value converter, when set, wins over the formatting string. The string is passed
            // to it as the converter parameter, and the current culture is used.
            get
            {
                if (this.valueConverter != null)
                    return (string)this.valueConverter.Convert(this.Annotation.Value, typeof(string), this.formattingString, CultureInfo.CurrentCulture);
                return this.Annotation.GetText(this.formattingString);
            }
        }
        /// <summary>
        /// Sets the formatting string used to render this <see cref="AxisAnnotation"/>
        /// </summary>
        /// <param name="formattingSTring">The formatting string</param>
        public void SetFormattingString(string formattingSTring) { this.formattingString = formattingSTring; }
    }

    /// <summary>
    /// Date-only context. Data casts Value to DateTime, so it must only be created for DateTime
    /// dimensions, which CreateContext ensures.
    /// </summary>
    internal class DateTimeAxisAnnotationContext : AxisAnnotationContext
    {
        internal DateTime Data { get { return (DateTime)this.Value; } }
        /// <summary>
        /// The day
        /// </summary>
        public string Day { get { return this.Data.Day.ToString(); } }
        /// <summary>
        /// The day of the week name
        /// </summary>
        public string DayOfWeekName { get { return this.Data.ToString("dddd"); } }
        /// <summary>
        /// The day of the wek name -short-
        /// </summary>
        public string DayOfWeekNameShort { get { return this.Data.ToString("ddd"); } }
        /// <summary>
        /// The first letter of the day name
        /// </summary>
        public string DayOfWeekNameInitial { get { return this.Data.ToString("dddd").Substring(0, 1); } }
        /// <summary>
        /// The number of the month
        /// </summary>
        public string Month { get { return this.Data.Month.ToString(); } }
        /// <summary>
        /// The full name of the month
        /// </summary>
        public string MonthName { get { return this.Data.ToString("MMMM"); } }
        /// <summary>
        /// The short of the month
        /// </summary>
        public string MonthNameShort { get { return this.Data.ToString("MMM"); } }
        /// <summary>
        /// The first letter of the month
        /// </summary>
        public string MonthNameInitial { get { return this.Data.ToString("MMM").Substring(0, 1); } }
        /// <summary>
        /// The year -four digits-
        /// </summary>
        public string Year { get { return this.Data.ToString("yyy"); } }
        /// <summary>
        /// The year -two digits-
        /// </summary>
        public string YearShort { get { return this.Data.ToString("yy"); } }
    }

}
