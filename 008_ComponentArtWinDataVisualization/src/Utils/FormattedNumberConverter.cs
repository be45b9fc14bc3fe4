/*
 * Formats a bound number for display. It takes a NumberFormat from the binding's
 * ConverterParameter, or from the Parameter property when the binding gives none, and passes it
 * with the culture name to NumberFormatting.FormatNumber. The conversion runs one way only;
 * ConvertBack always returns null.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

#endregion

namespace ComponentArt.Win.DataVisualization.Utils
{
    /// <summary>
    /// A ValueConverter that formats a number object according to the given parameter.
    /// </summary>
    public class FormattedNumberConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts the given value object to the specified type, using the specified converter parameter and culture information.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <seealso cref="IValueConverter.Convert"/>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The culture name selects the language that FormatNumber builds and caches its
            // NumberFormatInfo for. The invariant culture's empty name falls back to en-US there.
            string numberLanguage = culture.Name;
            // Used when the parameter is missing or is of any type other than NumberFormat or
            // string.
            NumberFormat format = NumberFormat.General;
            // A ConverterParameter set on the binding takes priority over the Parameter property.
            if (parameter == null)
            {
                parameter = this.Parameter;
            }

            if (parameter is NumberFormat)
            {
                format = (NumberFormat)parameter;
            }
            else if (parameter is string)
            {
                // Accepts enum names such as "Percent", case-sensitively. An unknown name leaves
                // format at the enum's zero value, because TryParse sets the out value to its
                // default on failure.
                Enum.TryParse<NumberFormat>(parameter as string, out format);
            }

            return NumberFormatting.FormatNumber(value, format, numberLanguage);
        }

        /// <summary>
        /// Gets or sets the ConverterParameter.
        /// </summary>
        public object Parameter { get; set; }

        /// <summary>
        /// Converts the value backwards. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>An Object.</returns>
        /// <seealso cref="IValueConverter.ConvertBack"/>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Sorry, this is a true one way street...
            return null;
        }
    }
}
