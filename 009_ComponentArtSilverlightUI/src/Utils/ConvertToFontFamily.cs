/*
 * Turns a bound font family name string into a FontFamily built from it and, going back, returns
 * the family's Source text; non-string input throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class ConvertToFontFamily : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                return new FontFamily((string)value);
            }
            else 
            {
                throw new NotSupportedException("Cannot convert \"" + value.ToString() + " to FontFamily because it is not a string.");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast requires a FontFamily; any other value throws InvalidCastException.
            return ((FontFamily)value).Source.ToString();
        }
    }
}
