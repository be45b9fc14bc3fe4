/*
 * Converts between strings and DateTime values for a TypeConverter consumer. Parsing always uses
 * en-US rules whatever culture is passed in, accepts surrounding and inner whitespace and throws
 * ArgumentException on unparseable text; formatting to string uses the culture passed in with the
 * "g" pattern.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class DateTimeTypeConverter : TypeConverter  
    {  
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)  
        {  
            if (sourceType.Equals(typeof(string)))  
            {  
                return true;  
            }  
      
            return (base.CanConvertFrom(context, sourceType));  
        }  
      
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)  
        {  
            if (destinationType.Equals(typeof(string)))  
            {  
                return true;  
            }  
      
            return (base.CanConvertTo(context, destinationType));  
        }  
      
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)  
        {  
            // The incoming culture is ignored when parsing, so day and month order always follow
            // en-US, month first.
            CultureInfo usCulture = new CultureInfo("en-US");  
            if (value is string) {
                return (getDateTime(value, usCulture));  
            }

            return base.ConvertFrom(context, usCulture, value);  
            
        }  
      
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)  
        {  
            if (destinationType.Equals(typeof(string))) 
            {  
                // A null value formats to null rather than to an empty string.
                if (value == null)  
                    return (null);  
                // The cast throws InvalidCastException for any non-DateTime value; "g" is the
                // culture's short date pattern followed by its short time pattern.
                DateTime dateTimeValue = (DateTime)value;  
                return ((dateTimeValue.ToString("g", culture.DateTimeFormat)));  
            }  
      
            return (base.ConvertTo(context, culture, value, destinationType));  
        }

        private DateTime getDateTime(object o, CultureInfo culture)
        {
            DateTime d;

            if (o is DateTime) d = (DateTime)o;
            else  
            {
                // AssumeLocal treats text without zone information as local time, and the three
                // whitespace flags let padded or spaced input parse.
                if (!DateTime.TryParse(o.ToString(), culture.DateTimeFormat, 
                    DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | 
                    DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal, out d))
                {
                    // The message embeds the rejected text through the input's ToString.
                    throw new ArgumentException(
                        string.Format(
                            "DateTimeTypeConverter: " +
                            "'{0}' is not a valid " +
                            "DateTime value. Please make " +
                            "sure dates are entered in US " +
                            "m/d/y format.", o));
                }
            }

            return d;
        }
    }
}
