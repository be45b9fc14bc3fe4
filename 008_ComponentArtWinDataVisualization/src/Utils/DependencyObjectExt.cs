/*
 * Stores a value into a dependency property of the target, converting it first when it arrives as
 * text. A value already of the desired type or of a subclass of it is stored as it is. A string is
 * parsed into a Color, a Marker or a DateTime. Any failure surfaces as one exception that names
 * the value and the target type.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Utils
{    
    public static class DependencyObjectExt
    {
        public static void SetValueWithConversion(this DependencyObject target, DependencyProperty depProperty, Type propertyDesiredType, object value)
        {
            try
            {
                
                // A null is stored only when the desired type is a class. For any other type the
                // null reaches value.GetType(), which throws, and the catch below reports it with
                // its message.
                if ( ( value == null && TypeExt.IsClass(propertyDesiredType) ) || value.GetType() == propertyDesiredType || value.GetType().IsSubclassOf(propertyDesiredType))
                {
                    target.SetValue(depProperty, value);
                }
                else if (value is string)
                {
                   if( propertyDesiredType==typeof(System.Windows.Media.Color) )
                   {
                        target.SetValue(depProperty, ColorExt.FromString((string) value));
                   }                 
                   else if (propertyDesiredType == typeof(ComponentArt.Win.DataVisualization.Common.Marker))
                   {                        
                        target.SetValue(depProperty, new ComponentArt.Win.DataVisualization.Common.Marker((string)value));
                    }                                  
                   else if (propertyDesiredType == typeof(DateTime))
                   {
                       
                       DateTimeTypeConverter converter = new DateTimeTypeConverter();
                       // Parses with the current culture, so the same text can yield different
                       // dates under different regional settings.
                       target.SetValue(depProperty, converter.ConvertFrom(null, CultureInfo.CurrentCulture, (string)value));
                   }
                   else
                   {
                        throw new Exception("Cannot set value '" + (value == null ? "null" : value.ToString()) + "' to a(n) '" + propertyDesiredType.Name + "' property.");
                   }
                }
                else
                {
                    throw new Exception("Cannot set value '" + value.ToString() + "' to a(n) '" + propertyDesiredType.Name + "' property.");
                }


            }
            catch
            {
                // Every error raised in the try block ends here and is replaced by this message,
                // including parse failures and the exception thrown just above.
                throw new Exception("Cannot set value '" + (value == null ? "null" : value.ToString()) + "' to a(n) '" + propertyDesiredType.Name + "' property.");

            }

        }
    }
}
