/*
 * Maps TimeRange values onto a continuous numeric axis measured in days from an origin date, and
 * maps axis positions back to ranges. RegisterValue is called for each value; it widens MinValue
 * and MaxValue, fixes the origin date0 from the first range and appends ranges to XCoordinates.
 * InitializeValuesRegistration clears that state before a new pass. Logical, LogicalMin and
 * LogicalMax turn a range into its midpoint, start or end in days, while Logical2Data and
 * ConvertValue search XCoordinates for the range that covers a position. GetAnnotationList and
 * Format build axis labels from the TimeContext levels and the culture.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.Utils;
using DT = System.DateTime;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class DataDimensionTimeRange : DataDimension
    {
        /// <summary>
        /// Origin for every logical value: positions are counted in days since this date. It stays
        /// at MinValue until the first RegisterValue sets it to that range's start.
        /// </summary>
        private DT date0 = DT.MinValue;
        
        internal DataDimensionTimeRange()
            : base()
        {
            // The bounds start inverted so the first registered range always replaces both, since
            // any start is below MaxValue and any end is above MinValue.
            MinValue = DT.MaxValue;
            MaxValue = DT.MinValue;
        }

        internal TimeUnit TimeUnit { get; set; }
        private TimeUnit maxTimeUnit;
        private TimeUnit minTimeUnit = TimeUnit.Millennium;

        internal override bool IsContinuous
        {
            get { return true; }
        }

        internal override bool Equal(object x1, object x2)
        {
            if (object.Equals(x1, x2))
            {
                return true;
            }

            TimeRange rx1 = x1 as TimeRange;
            TimeRange rx2 = x2 as TimeRange;

            return (rx1 != null && rx2 != null &&
                rx1.Start == rx2.Start && rx1.End == rx2.End);
        }

        internal TimeNode[] GetCoordinates(int levelIndex)
        {
            // Looks up the level for TimeUnit in the context's map, so TimeUnit must be one of its
            // keys, and returns that level's nodes spanning the registered MinValue to MaxValue.
            TimeContext.GetBasicUnits(TimeContext.Levels);
            TimeLevel level = TimeContext.LevelMap[TimeUnit];
            return level.GetNodes(TimeContext, (DT)MinValue, (DT)MaxValue);
        }
        internal AxisAnnotationSchemeCollection GetAnnotationList(Axis axis, int parentOrder, bool isLastLevel)
        {
            AxisAnnotationSchemeCollection schemes = new AxisAnnotationSchemeCollection();

            // Collects the enabled levels, in the map's enumeration order, up to and including
            // this dimension's TimeUnit, then steps parentOrder levels back from the end. If the
            // map yields Year, Month and Day, all enabled, and TimeUnit is Day, then parentOrder 0
            // picks Day and parentOrder 1 picks Month. If parentOrder reaches past the first
            // level, maxTimeUnit is kept.
            TimeUnit tuni = this.maxTimeUnit;
            Dictionary<TimeUnit, TimeLevel> dmap = TimeContext.LevelMap;
            Collection<TimeUnit> us = new Collection<TimeUnit>();
            foreach (TimeUnit u in dmap.Keys)
            {
                if ((u & TimeContext.Levels) != 0)
                {
                    us.Add(u);

                    if (u == this.TimeUnit)
                    {
                        break;
                    }
                }
            }
            int ix = us.Count - 1 - parentOrder;
            if (ix >= 0)
            {
                tuni = us[ix];
            }

            // When there is no unit to label, or the innermost level would need millisecond
            // labels, the method returns null instead of an empty collection.
            if (tuni == TimeUnit.None)
            {
                return null;
            }

            if (isLastLevel && tuni == TimeUnit.Millisecond)
            {
                return null;
            }

            TimeFormattingSchemaCollection fmtScfList = TimeNodeFormatter.GetSchemas(tuni, isLastLevel);
            // Builds one annotation scheme per formatting schema, with ids numbered from 00 by
            // position. Each level merges neighbouring cells whose Text is equal, so a repeated
            // label spans a single cell.
            for (int i = 0; i < fmtScfList.Count; i++)
            {
                AxisAnnotationScheme scheme = new AxisAnnotationScheme() { Id = "DynamicTimeHierarchySchema." + i.ToString("00") };
                scheme.LabelCoordinates = new DateTimeHierarchyCoordinates()
                {
                    TimeFormattingSchema = fmtScfList[i]
                };
                scheme.Levels.Add(new AxisAnnotationLevel()
                {
                    MergeCellsOnEqualProperty = "Text"
                });
                schemes.Add(scheme);
            }

            return schemes;
        }

        internal override DataDimensionKind Kind
        {
            get { return DataDimensionKind.HierarchyNode; }
        }

        internal override double Logical(object coordinate)
        {
            if (coordinate is DT)
            {
                // A plain date maps to its day offset from date0, fractional days included.
                return ((DT)coordinate - date0).TotalDays;
            }

            if (coordinate is TimeRange)
            {

                TimeRange range = coordinate as TimeRange;
                // A range sits at its midpoint. A range starting 2 days after date0 and ending 4
                // days after it gives 0.5 * (2 + 4) = 3.
                return 0.5 * ((range.Start - date0).TotalDays + (range.End - date0).TotalDays);
            }

            // Any other type is reported through the exception handler and is then placed at 0.
            Utils.ExceptionHandler(this, new Exception("Cannot use coordinate '" + coordinate.ToString() + "' type '" + coordinate.GetType().Name + "' on a DateTime type axis"));
            return 0;
        }
        internal override double LogicalMax(object coordinate)
        {
            DT end = new DT();

            bool strt = false;

            if (coordinate is TimeRange)
            {
                end = (coordinate as TimeRange).End;
                strt = true;
            }
            else if (coordinate is DT)
            {
                // A date is first resolved to the registered range that covers it, so its maximum
                // is that range's end. If no range covers it, the date itself is used.
                TimeRange time = (TimeRange)this.ConvertValue(coordinate);
                if (time != null)
                {
                    end = time.End;
                }
                else
                {
                    end = (DT)coordinate;
                }
                strt = true;
            }
            else if (coordinate != null)
            {
                // Other values, such as strings, are parsed with Convert.ToDateTime. A failed
                // parse leaves the flag unset and leads to the ArgumentException below.
                try
                {
                    end = Convert.ToDateTime(coordinate);
                    strt = true;
                }
                catch { }
            }

            if (strt)
            {
                return (end - this.date0).TotalDays;
            }

            throw new ArgumentException("Wrong arg type or value for 'LogMax'", "coordinate");
        }
        /// <summary>
        /// Mirrors LogicalMax but measures at the start: a date inside a registered range returns
        /// that range's start, in days from date0.
        /// </summary>
        internal override double LogicalMin(object coordinate)
        {
            DT strt = new DT();

            bool fll = false;

            if (coordinate is TimeRange)
            {
                strt = (coordinate as TimeRange).Start;
                fll = true;
            }
            else if (coordinate is DT)
            {
                TimeRange time = (TimeRange)this.ConvertValue(coordinate);
                if (time != null)
                {
                    strt = time.Start;
                }
                else
                {
                    strt = (DT)coordinate;
                }
                fll = true;
            }
            else if (coordinate != null)
            {
                try
                {
                    strt = Convert.ToDateTime(coordinate);
                    fll = true;
                }
                catch { }
            }


            if (fll)
            {
                return (strt - this.date0).TotalDays;
            }

            throw new ArgumentException("Wrong arg type or value for 'LogMin'", "coordinate");
        }
        internal override object Logical2Data(double logical)
        {
            // Searches the whole of XCoordinates. With no ranges registered the window is empty
            // and the result is null.
            return this.BinaryLogical2Data(logical, 0, this.XCoordinates.Count - 1);
        }

        private object BinaryLogical2Data(double logical, int ix0, int ix1)
        {
            // A window spanning fewer than five indices is scanned linearly for the first range
            // whose start and end, in days, enclose the position. If none does, the result is
            // null.
            if (ix1 - ix0 < 5)
            {
                for (int i = ix0; i <= ix1; i++)
                {
                    if (this.LogicalMin(this.XCoordinates[i]) <= logical && logical <= this.LogicalMax(this.XCoordinates[i]))
                    {
                        return this.XCoordinates[i];
                    }
                }

                return null;
            }
            else
            {
                // Otherwise the window is halved, and the midpoint stays in both halves. Comparing
                // the first and last starts tells whether the list runs ascending or descending,
                // so the right half is taken either way. For indices 0 to 20 in ascending order,
                // ix is 10, and a position at or after item 10's start continues in 10 to 20.
                int ix = (ix0 + ix1) / 2;
                if (this.LogicalMin(this.XCoordinates[ix0]) < this.LogicalMin(this.XCoordinates[ix1]))
                {
                    if (this.LogicalMin(this.XCoordinates[ix]) <= logical)
                    {
                        return this.BinaryLogical2Data(logical, ix, ix1);
                    }
                    else
                    {
                        return this.BinaryLogical2Data(logical, ix0, ix);
                    }
                }
                else
                {
                    if (this.LogicalMin(this.XCoordinates[ix]) >= logical)
                    {
                        return this.BinaryLogical2Data(logical, ix, ix1);
                    }
                    else
                    {
                        return this.BinaryLogical2Data(logical, ix0, ix);
                    }
                }
            }
        }

        internal override object Logical2UnderlyingDimension(double logicalCoordinate)
        {
            // Inverse of Logical for plain dates: 3.5 becomes date0 plus three and a half days.
            return this.date0.AddDays(logicalCoordinate);
        }

        internal override object ConvertValue(object source)
        {
            // A range passes through unchanged. Dates and date strings become the registered range
            // that covers them, or null when none does; any other type also gives null.
            if (source is TimeRange)
            {
                return source as TimeRange;
            }
            else if (source is DT)
            {
                return this.Logical2Data(((DT)source - this.date0).TotalDays);
            }
            else if (source is String)
            {
                return this.Logical2Data((Convert.ToDateTime(source) - this.date0).TotalDays);
            }

            return null;
        }

        internal override object ConvertValueToUnderlyingDimension(object source)
        {

            if (source is TimeRange)
            {
                // A range reduces to its MidTime; anything else goes through Convert.ToDateTime.
                return (source as TimeRange).MidTime;
            }
            return Convert.ToDateTime(source);
        }

        internal override string Format(object val, string formatString)
        {
            DT dt = DT.MinValue;

            if (val is DT)
            {
                dt = (DT)val;
            }
            else if (val is TimeRange)
            {
                // A range formats itself through the TimeContext. Types other than dates and
                // ranges give an empty string.
                return (val as TimeRange).ToString(false, CultureInfo, TimeContext);
            }
            else
            {
                return "";
            }


            // An empty format uses the default date string; the culture set on this dimension
            // applies only to the branch below.
            if (formatString == "")
                return dt.ToString(formatString);

            DateTimeFormatInfo info = this.CultureInfo.DateTimeFormat;
            // The codes 'y' and 'm' are replaced by the culture's year-month and month-day
            // patterns, with full month names shortened to abbreviations. The year-month pattern
            // also loses its commas.
            if (formatString == "y")
            {
                formatString = info.YearMonthPattern.Replace("MMMM", "MMM").Replace(",", "");
            }
            else if (formatString == "m")
            {
                formatString = info.MonthDayPattern.Replace("MMMM", "MMM");
            }

            return dt.ToString(formatString, this.CultureInfo);
        }


        internal override void RegisterValue(object value)
        {
            // Values that are not ranges are ignored.
            TimeRange r = value as TimeRange;
            if (r == null)
            {
                return;
            }
            if((DT)MinValue>r.Start)
                MinValue = r.Start;
            if((DT)MaxValue<r.End)
                MaxValue = r.End;
            if (date0 == DT.MinValue)
            {
                date0 = r.Start;
            }

            // A range is appended unless it is the same as the last one appended, so consecutive
            // repeats of one range are stored once.
            if (this.XCoordinates.Count == 0 || this.XCoordinates[this.XCoordinates.Count - 1] != r)
            {
                this.XCoordinates.Add(r);
            }
        }
        internal override void InitializeComputedMinMaxValues()
        {
            
        }

        /// <summary>
        /// Resets the bounds to their inverted starting values, resets the unit tracking and
        /// empties XCoordinates before a new registration pass.
        /// </summary>
        internal override void InitializeValuesRegistration()
        {
            MinValue = DT.MaxValue;
            MaxValue = DT.MinValue;
            this.maxTimeUnit = TimeUnit.None;
            this.minTimeUnit = TimeUnit.Millennium;
            this.XCoordinates.Clear();
        }

        /// <summary>
        /// Registered ranges in registration order. The halving search in Logical2Data relies on
        /// them being sorted by start, either ascending or descending.
        /// </summary>
        internal Collection<TimeRange> XCoordinates = new Collection<TimeRange>();

        public override CultureInfo CultureInfo
        {
            get
            {
                return base.CultureInfo;
            }
            set
            {
                base.CultureInfo = value;
                // Keeps the time context's culture in step, so range labels use the same culture
                // as date formatting. A null context is skipped.
                if (TimeContext != null)
                {
                    this.TimeContext.Culture = value;
                }
            }
        }
    }
}
