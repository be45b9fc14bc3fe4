/*
 * Small DateTime helpers: building a date in a given calendar, turning an object into a DateTime,
 * and mapping a time to a numeric axis coordinate.
 */
using System;
using System.Globalization;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
    public static class DateTimeExt
    {
        public static DateTime NewDateTime(int year, int month, int day, Calendar cal)
        {
            return new DateTime(year, month, day, cal);
        }

        /// <summary>
        /// A DateTime is unboxed, a string is converted by DateTimeTypeConverter using the current
        /// culture, null gives the default DateTime, and anything else throws.
        /// </summary>
        public static DateTime GetFrom(Object obj)
        {
            if (obj is DateTime)
                return (DateTime)obj;
            else
                if (obj is String)
                {
                    DateTimeTypeConverter c = new DateTimeTypeConverter();
                    return (DateTime)c.ConvertFrom(null,CultureInfo.CurrentCulture,obj);
                }
                else
                    if (obj == null)
                        return new DateTime();
            throw new ArgumentException("Cannot get 'DateTime' from '" + obj.ToString() + "'.");
        }

        /// <summary>
        /// Returns fractional days since a fixed reference date, so a time 36 hours after it gives
        /// 1.5 and earlier times give negative values.
        /// </summary>
        public static double LogicalCoordinate(this DateTime time)
        {
            return (time - new DateTime(2000,1,1)).TotalDays;
        }
    }

}
