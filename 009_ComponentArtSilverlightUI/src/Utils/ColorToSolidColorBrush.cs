/*
 * Wraps a bound Color in a new SolidColorBrush of that color and, going back, reads the brush's
 * Color; input that is not a Color throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class ColorToSolidColorBrush : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color)
            {
                return new SolidColorBrush((Color)value);
            }
            else 
            {
                throw new NotSupportedException("Cannot convert \"" + value.ToString() + " to SolidColorBrush because it is not a color.");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws InvalidCastException unless the value is a SolidColorBrush.
            return ((SolidColorBrush)value).Color;
        }
    }
}
