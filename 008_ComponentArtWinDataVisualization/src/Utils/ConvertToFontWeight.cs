/*
 * Turns a font-weight name from a binding into a WPF FontWeight, and turns a FontWeight back into
 * its name.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;


namespace ComponentArt.Win.DataVisualization.Utils
{
    public class ConvertToFontWeight : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                return (FontWeight)new FontWeightConverter().ConvertFromString((string)value);
            }
            // Every non-string value ends here; with a null value, the ToString call throws
            // NullReferenceException before this exception is built.
            throw new NotSupportedException("Cannot convert \"" + value.ToString() + " to FontWeight because it is not a string.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((FontWeight)value).ToString();
        }

        #endregion
    }
}
