/*
 * Binding converter that formats a value with the converter parameter as a composite format string
 * in the binding's culture, e.g. "{0:N2}" turns 1234.5 into "1,234.50" under en-US, and parses
 * text back into an int.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Xml.Serialization;
using System.Globalization;

namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridNumberFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                string s = parameter.ToString();
                if (!string.IsNullOrEmpty(s))
                {
                    return String.Format(culture, s, value);
                }
            }
            // With no format, a null value shows as empty text.
            return value == null ? String.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The result is always an int, whatever targetType is; int.Parse uses the current
                // culture and throws on text such as "1,234.50".
                return int.Parse(value.ToString());
            }
            return value;
        }
    }
}
