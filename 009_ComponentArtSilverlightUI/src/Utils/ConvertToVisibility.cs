/*
 * Maps a bound string to Visibility and maps a Visibility back to its enum name.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class ConvertToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                // Only the exact, case-sensitive text "Collapsed" hides; "collapsed", "Hidden" or
                // an empty string all yield Visible.
                if (value.ToString() == "Collapsed")
                {
                    return Visibility.Collapsed;
                }
                else 
                {
                    return Visibility.Visible;
                }
            }
            else 
            {
                throw new NotSupportedException("Cannot convert \"" + value.ToString() + " to Visibility because it is not a string.");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns "Visible" or "Collapsed", both of which Convert maps back to the same value.
            return ((Visibility)value).ToString();
        }
    }
}
