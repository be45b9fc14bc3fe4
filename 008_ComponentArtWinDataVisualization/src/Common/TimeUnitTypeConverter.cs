/*
 * Converts a TimeUnit, one unit or a mask of several, to and from text: names separated by
 * commas, from the coarsest unit to the finest, as in "Year,Month,Day" (part 008's time model).
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Turns TimeUnit values into comma-separated unit names and back. Parsing ORs each trimmed,
    /// non-empty name, matched case-insensitively, onto Root. Formatting walks
    /// TimeContext.AllUnits, so names always come out from coarsest to finest whatever order the
    /// text had.
    /// </summary>
    public class TimeUnitTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
                return base.ConvertFrom(context, culture, value);
            // Starting from Root means empty text or text with only commas and blanks, such as " ,
            // ", parses to Root.
            TimeUnit result = TimeUnit.Root;
            foreach (string name in text.Split(','))
            {
                // Blank pieces, as after a trailing comma in "Year,", are skipped. An unknown name
                // makes Enum.Parse throw.
                if (name.Trim().Length > 0)
                    result |= (TimeUnit)Enum.Parse(typeof(TimeUnit), name.Trim(), true);
            }
            return result;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string) || !(value is TimeUnit))
                return base.ConvertTo(context, culture, value, destinationType);
            TimeUnit units = (TimeUnit)value;
            if (units == TimeUnit.Root)
                return "Root";
            string text = "";
            // A unit is written only when all its bits are in the mask. For example, Month|Year
            // gives "Year,Month", because AllUnits lists Year before Month.
            foreach (TimeUnit unit in TimeContext.AllUnits)
            {
                if (unit != TimeUnit.Root && (units & unit) == unit)
                    text += (text.Length > 0 ? "," : "") + Enum.GetName(typeof(TimeUnit), unit);
            }
            return text;
        }
    }
}
