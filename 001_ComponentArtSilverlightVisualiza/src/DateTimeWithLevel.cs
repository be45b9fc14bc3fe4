/*
 * Pairs a date with a calendar level and steps between levels. UpperLevel and LowerLevel return
 * new pairs one level coarser or finer, throwing at Year and at Second respectively. LeftValue and
 * RightValue give the start of the date's period at its level and the start of the next period.
 */
using System;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class DateTimeWithLevel
    {
        public DateTimeWithLevel(DateTime dateTime, DateTimeLevel level)
        {
            DateTime = dateTime;
            Level = level;
        }

        public DateTime DateTime{ get; set; }
        public DateTimeLevel Level { get; set; }
        public DateTimeWithLevel UpperLevel
        {
            get
            {
                if (Level == DateTimeLevel.Year)
                {
                    throw new Exception("Upper level for DateTimeLevel='Year' doesn't exist.");
                }
                return new DateTimeWithLevel(DateTime, Level + 1);
            }
        }

        public DateTimeWithLevel LowerLevel
        {
            get
            {
                if (Level == DateTimeLevel.Second)
                {
                    throw new Exception("Lower level for DateTimeLevel='Second' doesn't exist.");
                }
                return new DateTimeWithLevel(DateTime, Level - 1);
            }
        }

        /// <summary>
        /// Keeps the fields at and above Level and resets the finer ones, with days and months
        /// reset to 1. Level Month turns 15 Jul 2021 09:30 into 1 Jul 2021 00:00.
        /// </summary>
        private DateTime LeftValue
        {
            get
            {
                int second = Level == DateTimeLevel.Second ? DateTime.Second : 0;
                int minute = Level <= DateTimeLevel.Minute ? DateTime.Minute : 0;
                int hour = Level <= DateTimeLevel.Hour ? DateTime.Hour : 0;
                int day = Level <= DateTimeLevel.Day ? DateTime.Day : 1;
                int month = Level <= DateTimeLevel.Month ? DateTime.Month : 1;
                int year = DateTime.Year;
                return new DateTime(year, month, day, hour, minute, second);
            }
        }

        /// <summary>
        /// Adds one period of Level to LeftValue, so level Month gives 1 Aug 2021 for the example
        /// above. Any other level returns LeftValue itself, leaving an empty span.
        /// </summary>
        private DateTime RightValue
        {
            get
            {
                DateTime left = LeftValue;

                switch (Level)
                {
                    case DateTimeLevel.Second:
                        return left.AddSeconds(1);
                    case DateTimeLevel.Minute:
                        return left.AddMinutes(1);
                    case DateTimeLevel.Hour:
                        return left.AddHours(1);
                    case DateTimeLevel.Day:
                        return left.AddDays(1);
                    case DateTimeLevel.Month:
                        return left.AddMonths(1);
                    case DateTimeLevel.Year:
                        return left.AddYears(1);
                    default:
                        return left;
                }
            }
        }
    }

}
