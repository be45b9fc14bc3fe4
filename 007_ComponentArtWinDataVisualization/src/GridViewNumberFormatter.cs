/*
 * Formats a bound value for display and parses edited text back to an integer. A non-empty
 * ConverterParameter acts as a composite format string, so "{0:N2}" turns 1234.5 into "1,234.50"
 * under an English culture. ConvertBack passes null through unchanged.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class GridViewNumberFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                string str = parameter.ToString();
                if (!String.IsNullOrEmpty(str)) return String.Format(str, value);
            }
            return value == null ? String.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null) return Int32.Parse(value.ToString());
            return value;
        }
    }
}
