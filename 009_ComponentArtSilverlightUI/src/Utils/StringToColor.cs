/*
 * Turns a color name into a Color by looking up a public static property of that exact name on
 * Colors through reflection; names with no such property yield Black. ConvertBack reads the Color
 * from a SolidColorBrush.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using System.Reflection;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class StringToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                return (Color)GetColor((string)value);
            }
            else 
            {
                throw new NotSupportedException("Cannot convert \"" + value.ToString() + " to SolidColorBrush because it is not a color.");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((SolidColorBrush)value).Color;
        }

        public Color GetColor(String value)
        {
            Type type = typeof(Colors);

            // The lookup is case-sensitive: "Red" finds Colors.Red, while "red" or "#FF0000" fall
            // back to Black.
            if (type.GetProperty(value) != null)
            {
                object colorResult = type.InvokeMember(value, BindingFlags.GetProperty, null, null, null);
                if (colorResult != null) return (Color)colorResult;
            }

            return Colors.Black;
        }
    }
}
