/*
 * Turns a string into a CalcProgram by assigning it as the program's Source, which parses it at
 * once. Other source types go to the base TypeConverter, and conversion from a CalcProgram to any
 * other type is not supported.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    /// <summary>
    /// Converts source code strings to CalcProgram instances.
    /// </summary>
    public class CalcProgramConverter : TypeConverter
    {

        /// <summary>
        /// Returns true for strings.
        /// </summary>
        /// <param name="context">The type descriptor context.</param>
        /// <param name="sourceType">The type to convert from.</param>
        /// <returns>Whether the conversion is supported.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Strings are accepted; any other source type is decided by the base class.
            if (sourceType == typeof(String))
                return true;
            else
                return base.CanConvertFrom(context, sourceType);
        }


        /// <summary>
        /// Compiles a string into a CalcProgram.
        /// </summary>
        /// <param name="context">The type descriptor context.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="value">The value to convert.</param>
        /// <returns>The converted value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // value must not be null; parse problems do not throw here but show up in the returned
            // program's Error, and non-string values go to the base implementation, which throws
            // NotSupportedException.
            if (value.GetType() == typeof(String))
            {
                return new CalcProgram() { Source = (String)value };
            }
            else
                return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Conversion to other types is not supported.
        /// </summary>
        /// <param name="context">The type descriptor context.</param>
        /// <param name="destinationType">The type to convert to.</param>
        /// <returns>Always false.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // No destination type is reported as supported.
            return false;
        }


        /// <summary>
        /// Conversion to other types is not supported.
        /// </summary>
        /// <param name="context">The type descriptor context.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="value">The value to convert.</param>
        /// <param name="destinationType">The type to convert to.</param>
        /// <returns>Always false.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Returns boolean false for every destination type instead of a converted value.
            return false;
        }
    }
}
