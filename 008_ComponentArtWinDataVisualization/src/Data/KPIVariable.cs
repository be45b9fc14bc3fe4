/*
 * Turns time-stamped records or a constant per-period amount into a running total that can be read
 * at any instant, and derives every reported figure from that total. GetValueForRange subtracts
 * the cumulative value at a range's start from the one at its end, and the sequence methods repeat
 * this for each sub-range produced by TimeRange.GetTimeRanges. LastYear, ScaledBy and the
 * arithmetic methods wrap existing variables in nodes that hold references to them. These nodes
 * transform the operands' cumulative values only when CumulativeAt is called, so composed KPIs
 * form an expression tree that is evaluated lazily.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using ComponentArt.Win.DataVisualization.Common;
using Microsoft.Win32;
using System.Xaml;
using System.Globalization;
using System.Collections;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Data
{
    /// <summary>
    /// Represents a KPI variable that can be used programmatically or declared in XAML.
    /// </summary>
    public abstract class KPIVariable
    {
        /// <summary>
        /// Each instance starts with its own new TimeContext. Wrappers built by LastYear, ScaledBy
        /// or the arithmetic methods therefore do not share their operand's context, so they split
        /// ranges with a default context unless one is assigned.
        /// </summary>
        private TimeContext timeContext = new TimeContext();

        /// <summary>
        /// Internally computes what is taken to be the definite integral of this KPI from its beginning of history up to the specified
        /// timestamp.
        /// </summary>
        /// <param name="date">Compute until this date and time.</param>
        internal abstract decimal CumulativeAt(DateTime date);

        /// <summary>
        /// Gets or sets the time context the KPI uses.
        /// </summary>
        public TimeContext TimeContext
        {
            get { return timeContext; }
            set { timeContext = value; }
        }

        /// <summary>
        /// Gets or sets the data time range that is part of this KPI.
        /// If a KPI has no data within a range, then it is empty; otherwise computations that rely
        /// on e.g cumulative values will produce no results.
        /// </summary>
        public virtual TimeRange InputDataTimeRange { get; set; }

        /// <summary>
        /// Gets or sets an ID for this KPI variable.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets the value for the specified time span.
        /// </summary>
        public double GetValueForRange(TimeRange range)
        {
            // Example: cumulative 100 at Start and 250 at End gives 150. The conversion to double
            // happens only after the decimal subtraction.
            return (double)(this.CumulativeAt(range.End) - this.CumulativeAt(range.Start));
        }

        public double GetValueForRange(DateTime start, DateTime end)
        {
            return (double)(this.CumulativeAt(end) - this.CumulativeAt(start));
        }

        /// <summary>
        /// Gets the value for the specified time range in the reference period of the last year.
        /// </summary>
        public double ValueInRangeLastYear(TimeRange range)
        {
            // Both ends move back one calendar year through DateTime.AddYears, which turns
            // February 29 into February 28.
            return this.GetValueForRange(new TimeRange { Start = range.Start.AddYears(-1), End = range.End.AddYears(-1) });
        }

        /// <summary>
        /// Gets the KPI values per sub-time unit for the specified time range and for the specified time unit.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public IEnumerable<KPIDataItem> GetValuesInRange(DateTime start, DateTime end, TimeUnit timeUnit)
        {
            return this.GetValuesInRange(new TimeRange(start, end), timeUnit);
        }

        /// <summary>
        /// The returned items carry last year's shifted ranges. LastYear() differs: it keeps this
        /// year's ranges and shifts only the lookup.
        /// </summary>
        public IEnumerable<KPIDataItem> GetValuesInRangeLastYear(TimeRange range, TimeUnit timeUnit)
        {
            return this.GetValuesInRange(new TimeRange { Start = range.Start.AddYears(-1), End = range.End.AddYears(-1) }, timeUnit);
        }
        
        /// <summary>
        /// Gets the KPI values for each unit of the specified time unit within the input data time range.
        /// </summary>
        /// <param name="timeUnit"></param>
        public IEnumerable<KPIDataItem> GetValuesForTimeUnit(TimeUnit timeUnit)
        {
            // This is an iterator, so InputDataTimeRange and TimeContext are read at the first
            // MoveNext, not when the method is called.
            TimeRange range = this.InputDataTimeRange;
            IEnumerator<TimeRange> rangesEnum = range.GetTimeRanges(timeUnit, this.TimeContext).GetEnumerator();

            while (rangesEnum.MoveNext())
            {
                TimeRange r = rangesEnum.Current;

                yield return new KPIDataItem
                {
                    TimeRange = r,
                    Value = this.GetValueForRange(r)
                };
            }
            yield break;
        }

        public IEnumerable<KPIDataItem> GetValuesInRange(TimeRange range, TimeUnit timeUnit)
        {
            // Yields one item per sub-range, in the order GetTimeRanges enumerates them, and each
            // item costs two CumulativeAt calls.
            IEnumerator<TimeRange> rangesEnum = range.GetTimeRanges(timeUnit, this.TimeContext).GetEnumerator();

            while (rangesEnum.MoveNext())
            {
                TimeRange r = rangesEnum.Current;

                yield return new KPIDataItem
                {
                    TimeRange = r,
                    Value = this.GetValueForRange(r)
                };
            }
            yield break;
        }

        public IEnumerable<KPIDataItem> GetDeltaValuesInRange(TimeRange range, TimeUnit timeUnit, bool computePercent)
        {
            IEnumerable<KPIDataItem> vals = this.GetValuesInRange(range, timeUnit);
            bool first = true;
            double previousVal = 0.0;
            foreach (KPIDataItem item in vals)
            {
                double val = item.Value;
                // The first item always gets 0 because it has no predecessor. Example: values 10,
                // 15, 12 give deltas 0, 5, -3.
                double delta = first ? 0.0 : (val - previousVal);
                first = false;
                if (computePercent && delta != 0.0)
                {
                    // In percent mode each delta becomes a fraction of the previous value: 10, 15,
                    // 12 give 0, 0.5, -0.2. A nonzero delta after a previous value of 0 yields a
                    // double infinity.
                    delta /= previousVal;
                }
                previousVal = val;

                yield return new KPIDataItem
                {
                    TimeRange = item.TimeRange,
                    Value = delta
                };
            }
            yield break;
        }

        /// <summary>
        /// Gets a KPI Variable that behaves like this one but computes values for the same range in the last year (rather than this year).
        /// </summary>
        public KPIVariable LastYear()
        {
            // The wrapper holds a reference to this instance, so later changes to it show up in
            // the wrapper's results.
            var ret = new KPIVariableLastYear();
            ret.BaseKPI = this;
            return ret;
        }

        /// <summary>
        /// Scaling is applied to cumulative values, so every range value scales by the same factor.
        /// </summary>
        public KPIVariable ScaledBy(double scaleFactor)
        {
            var ret = new KPIVariableScaled
            {
                BaseKPI = this,
                ScaleFactor = scaleFactor
            };
            return ret;
        }

        /// <summary>
        /// Gets a KPI that is the result of adding arg2 to this one.
        /// </summary>
        public KPIVariable Add(KPIVariable arg2)
        {
            // Addition of cumulative values is linear, so the range value of the sum equals the
            // sum of the range values.
            var ret = new KPIVariableBinOp();
            ret.KPIArg1 = this;
            ret.KPIArg2 = arg2;
            ret.Operation = KPIOperation.Add;
            return ret;
        }

        /// <summary>
        /// Gets a KPI that is the result of subtracting arg2 from this one.
        /// </summary>
        public KPIVariable Sub(KPIVariable arg2)
        {
            var ret = new KPIVariableBinOp();
            ret.KPIArg1 = this;
            ret.KPIArg2 = arg2;
            ret.Operation = KPIOperation.Sub;
            return ret;
        }

        /// <summary>
        /// Gets a KPI that is the result of multiplying this one by arg2.
        /// </summary>
        public KPIVariable Mul(KPIVariable arg2)
        {
            var ret = new KPIVariableBinOp();
            ret.KPIArg1 = this;
            ret.KPIArg2 = arg2;
            ret.Operation = KPIOperation.Mul;
            return ret;
        }

        /// <summary>
        /// Gets a KPI that is the result of dividing this one by arg2.
        /// </summary>
        public KPIVariable Div(KPIVariable arg2)
        {
            var ret = new KPIVariableBinOp();
            ret.KPIArg1 = this;
            ret.KPIArg2 = arg2;
            ret.Operation = KPIOperation.Div;
            return ret;
        }

        /// <summary>
        /// Gets a KPI that is the result of choosing the minimum between this one and arg2.
        /// </summary>
        public KPIVariable Min(KPIVariable arg2)
        {
            var ret = new KPIVariableBinOp();
            ret.KPIArg1 = this;
            ret.KPIArg2 = arg2;
            ret.Operation = KPIOperation.Min;
            return ret;
        }

        /// <summary>
        /// Computes a KPI that is the result of choosing the maximum between this one and arg2.
        /// </summary>
        public KPIVariable Max(KPIVariable arg2)
        {
            var ret = new KPIVariableBinOp();
            ret.KPIArg1 = this;
            ret.KPIArg2 = arg2;
            ret.Operation = KPIOperation.Max;
            return ret;
        }

        /// <summary>
        /// Computes a KPI that is the result of dividing the difference between this KPI and arg2 by arg2.
        /// </summary>
        public KPIVariable DeltaPercent(KPIVariable arg2)
        {
            var ret = new KPIVariableBinOp();
            ret.KPIArg1 = this;
            ret.KPIArg2 = arg2;
            ret.Operation = KPIOperation.DeltaPerc;
            return ret;
        }
    }

    /// <summary>
    /// A KPI variable obtained from a per-unit-time data source.
    /// Intended for use only at the top-level, inside a KPIData collection.
    /// </summary>
    public class KPIVariableWithDataSourcePerTimeUnit : KPIVariable
    {
        System.Collections.IEnumerable dataSource;
        decimal[] cumulativeValues; //cumulativeValues[i] = cumulative value at dates[i]
        DateTime[] dates;
        int nPoints; // = dates.Length
        /// <summary>
        /// Remembers the DataSource for which the two property accessors were last built, so they
        /// are rebuilt only when the source changes.
        /// </summary>
        System.Collections.IEnumerable oldDataSource;
        GenericPropertyInfo datePropertyInfo;
        GenericPropertyInfo valuePropertyInfo;

        public KPIVariableWithDataSourcePerTimeUnit()
            : base()
        {

        }

        public string DateFieldName { get; set; }
        public string ValueFieldName { get; set; }
        public TimeUnit TimeUnit { get; set; }

        public System.Collections.IEnumerable DataSource 
        {
            get
            {
                return dataSource;
            }
            set
            {
                // Assigning the source processes it at once, so DateFieldName, ValueFieldName,
                // TimeUnit and TimeContext must be set before DataSource. Changing them later has
                // no effect until DataSource is assigned again.
                dataSource = value;
                ProcessDataSource();
            }
        }

        private void ProcessDataSource()
        {
            // First pass: find the earliest and latest dates. Items whose date field is not a
            // DateTime come back as DateTime.MinValue and are skipped here and in the second pass.
            System.Collections.IEnumerator enumerator = dataSource.GetEnumerator();
            DateTime minDate = DateTime.MaxValue;
            DateTime maxDate = DateTime.MinValue;
            DateTime dt;
            while(enumerator.MoveNext())
            {
                dt = GetDate(enumerator.Current);
                if (dt == DateTime.MinValue) continue;

                if(dt <  minDate)
                {
                    minDate = dt;
                }
                if(dt >  maxDate)
                {
                    maxDate = dt;
                }
            }

            TimeLevel tl = this.TimeContext.LevelMap[this.TimeUnit];
            // Gets the nodes of the configured time unit spanning the data. The end is passed one
            // second past maxDate.
            TimeNode[] nodes = tl.GetNodes(this.TimeContext, minDate, maxDate.AddSeconds(1));

            int nNodes = nodes.Length;

            // The input range is widened to whole node boundaries, so it starts at the first
            // node's start and ends at the last node's end.
            minDate = nodes[0].Start;
            maxDate = nodes[nNodes - 1].End;

            this.InputDataTimeRange = new TimeRange
            {
                Start = minDate,
                End = maxDate
            };

            // The boundary grid has one more point than there are nodes: dates[i] is the start of
            // node i, and the last point is the end of the last node.
            this.nPoints = nodes.Length + 1;
            dates = new DateTime[nPoints];
            cumulativeValues = new decimal[nPoints];
            for (int i = 0; i < nPoints - 1; i++)
            {
                dates[i] = (i < nPoints - 1) ? nodes[i].Start :
                    nodes[nodes.Length - 1].End.AddSeconds(1);

                // decimal.MinValue marks a boundary that no item has been booked to yet; it is
                // read as zero when the running total is built.
                cumulativeValues[i] = decimal.MinValue;
            }

            dates[nPoints - 1] = nodes[nodes.Length - 1].End;

            enumerator = dataSource.GetEnumerator();
            DateTime date;
            double val;
            int i2;
            while (enumerator.MoveNext())
            {
                date = GetDate(enumerator.Current);

                if (date == DateTime.MinValue) continue;

                val = GetValue(enumerator.Current);
                // Adding one second makes an item that falls exactly on a node start go to the
                // following boundary. Each item's value is therefore booked at the end of its
                // node, and the cumulative value at that end includes it.
                i2 = GetClosestNextPointIndex(date.AddSeconds(1));

                if (cumulativeValues[i2] == decimal.MinValue)
                {
                    cumulativeValues[i2] = (decimal)val;
                }
                else
                {
                    // Several items in the same node add up at one boundary.
                    cumulativeValues[i2] += (decimal)val;
                }
            }

            // Turns the per-boundary amounts into a running total. Example: booked amounts [none,
            // 10, 5, none] become cumulative values [0, 10, 15, 15], so cumulativeValues[0] stays
            // 0.
            decimal cumulative = 0;
            for (i2 = 0; i2 < nPoints; i2++)
            {
                if (cumulativeValues[i2] != decimal.MinValue)
                {
                    cumulative += cumulativeValues[i2];
                }
                cumulativeValues[i2] = cumulative;
            }
        }

        void DumpDataSource()
        {
            System.Collections.IEnumerator enumerator = dataSource.GetEnumerator();
            int i = 0;
            while (enumerator.MoveNext())
            {
                DateTime date = GetDate(enumerator.Current);
                double val = GetValue(enumerator.Current);
                i++;
            }
        }

        void DumpValues()
        {
            for (int i = 1; i < dates.Length; i++)
            {
                var r = new TimeRange { Start = dates[i - 1], End = dates[i] };
                var v = this.GetValueForRange(r);
                var v2 = this.ValueInRangeLastYear(r);
            }
        }

        /// <summary>
        /// Returns the index of the first boundary strictly later than date, kept between 0 and the
        /// last index.
        /// </summary>
        int GetClosestNextPointIndex(DateTime date)
        {
            int lastPointIndex = dates.Length - 1;

            // Starts from a guess proportional to date's position in the whole span. Example: for
            // 13 monthly boundaries, a date about 45% of the way through guesses index 5.
            double p = (date - dates[0]).TotalDays / (dates[lastPointIndex] - dates[0]).TotalDays;
            int ret = Math.Min(lastPointIndex - 1, Math.Max(0, (int)(lastPointIndex * p)));

            // The guess is corrected by stepping one boundary at a time, so uneven node lengths
            // only cost extra steps.
            if (dates[ret] > date)
            {
                while ((ret > 0) && (dates[ret - 1] > date))
                {
                    ret--;
                }
            }
            else
            {
                while ((ret < lastPointIndex - 1) && (dates[ret + 1] <= date))
                {
                    ret++;
                }
                if (dates[ret] <= date)
                {
                    ret++;
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds accessors for both configured fields and reads them once from the given item, so
        /// a missing or unreadable field fails on the first item. Any failure is rethrown with the
        /// "Cannot read KPI data source" prefix.
        /// </summary>
        private void CheckAccessToMembers(object item)
        {
            if (this.DataSource != oldDataSource)
            {
                try
                {
                    this.oldDataSource = this.DataSource;
                    this.datePropertyInfo = new GenericPropertyInfo(this.DateFieldName);
                    if (this.datePropertyInfo == null)
                    {
                        throw new Exception("KPI data doesn't have date field name '" + this.DateFieldName + "'.");
                    }
                    object boundValue1 = datePropertyInfo.GetValue(item);

                    this.valuePropertyInfo = new GenericPropertyInfo(this.ValueFieldName);
                    if (this.datePropertyInfo == null)
                    {
                        throw new Exception("KPI data doesn't have value field name '" + this.ValueFieldName + "'.");
                    }
                    object boundValue2 = valuePropertyInfo.GetValue(item);
                }
                catch (Exception ex)
                {
                    throw new Exception("Cannot read KPI data source: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue for a null or non-DateTime field value, which callers treat as
        /// "skip this item". A failure while reading the field is reported as non-date data.
        /// </summary>
        private DateTime GetDate(object item)
        {
            CheckAccessToMembers(item);

            try
            {
                object dateObj = datePropertyInfo.GetValue(item);
                if (dateObj != null && dateObj is DateTime)
                {
                    return (DateTime)dateObj;
                }
                else
                    return DateTime.MinValue;
            }
            catch
            {
                throw new Exception("Data in '" + this.DateFieldName + "' is not date/time");
            }
        }

        private double GetValue(object item)
        {
            CheckAccessToMembers(item);
            try
            {
                object valueObj = valuePropertyInfo.GetValue(item);
                // Uses the invariant culture, so numeric strings must use '.' as the decimal
                // separator. A null value converts to 0.
                return Convert.ToDouble(valueObj, CultureInfo.InvariantCulture);
            }
            catch
            {
                throw new Exception("Data in '" + this.ValueFieldName + "' cannot be converted to 'double'.");
            }
        }

        /// <summary>
        /// Requires DataSource to have been assigned, because it reads the arrays built by
        /// ProcessDataSource.
        /// </summary>
        internal override decimal CumulativeAt(DateTime date)
        {
            int nPoints = cumulativeValues.Length;
            // Before the first boundary the result is cumulativeValues[0], which is 0; after the
            // last boundary it is the grand total.
            if (date <= dates[0])
            {
                return cumulativeValues[0];
            }
            else if (date >= dates[nPoints - 1])
            {
                return cumulativeValues[nPoints - 1];
            }

            int nextPtIndex = GetClosestNextPointIndex(date);

            // Keeps nextPtIndex at least 1, so nextPtIndex - 1 is a valid lower neighbour.
            nextPtIndex = Math.Max(1, Math.Min(nPoints - 1, nextPtIndex));

            // Interpolates linearly between the two boundaries, which spreads each node's amount
            // evenly across that node. Example: 10 at one boundary, 15 at the next one 28 days
            // later, and a date 14 days in give 10 + 0.5 * 5 = 12.5.
            decimal p = (decimal)((date - dates[nextPtIndex - 1]).TotalDays / (dates[nextPtIndex] - dates[nextPtIndex - 1]).TotalDays);
            return (cumulativeValues[nextPtIndex - 1] + p * (cumulativeValues[nextPtIndex] - cumulativeValues[nextPtIndex - 1]));
        }
    }

    /// <summary>
    /// Represents a constant KPI value that is distributed equally among the units of one time unit.
    /// </summary>
    public class KPIVariableConstantPerTimeUnit : KPIVariable
    {
        /// <summary>
        /// The amount added for each whole unit of TimeUnit; partial units get a proportional
        /// share.
        /// </summary>
        public double Value { get; set; }
        public TimeUnit TimeUnit { get; set; }

        /// <summary>
        /// Start of the node holding the first date ever queried. It serves as the zero point of
        /// the cumulative values.
        /// </summary>
        DateTime refDate;
        DateTime minDate;
        DateTime maxDate;
        /// <summary>
        /// The grid value at refDate, subtracted from every result. It cancels in range differences
        /// and affects only the absolute values that multiplication, division, min and max see.
        /// </summary>
        decimal refValue;
        DateTime[] dates;
        decimal[] values;

        internal override decimal CumulativeAt(DateTime date)
        {
            // TimeUnit.Error disables the KPI: every cumulative value, and therefore every range
            // value, is 0.
            if (this.TimeUnit == TimeUnit.Error) return 0;

            // The boundary grid is built lazily and rebuilt whenever a date outside it is queried,
            // so it only ever grows.
            if (dates == null || date < dates[0] || date > dates[dates.Length - 1])
            {
                UpdateNodes(date);
            }

            int lastElemI = dates.Length;
            // Guesses an index from date's position in the span and then steps back or forward
            // until dates[ret] and dates[ret + 1] surround date.
            double p = (date - dates[0]).TotalDays / (dates[lastElemI - 1] - dates[0]).TotalDays;
            int ret = Math.Min(lastElemI - 2, (int)(p * lastElemI));
            while ((dates[ret] > date))
            {
                if(ret  > 0)
                {
                    ret--;
                }
                else
                {
                    break;
                }
            }

            while ((dates[ret + 1] < date))
            {
                if (ret < lastElemI - 1)
                {
                    ret++;
                }
                else
                {
                    break;
                }
            }

            p = (date - dates[ret]).TotalDays / (dates[ret + 1] - dates[ret]).TotalDays;
            // Example: Value 100 per month, values 200 and 300 at the surrounding ends, and date
            // halfway through a 30-day month give 250 - refValue.
            decimal ret2 = (decimal)p * values[ret + 1] + (1 - (decimal)p) * values[ret] - this.refValue;

            return ret2;
        }

        /// <summary>
        /// The first call sets up a one-node grid around date. Later calls widen minDate or maxDate
        /// to include date and rebuild the grid over every node between them.
        /// </summary>
        private void UpdateNodes(DateTime date)
        {
            if (this.dates == null)
            {
                TimeLevel tl = base.TimeContext.LevelMap[this.TimeUnit];
                TimeNode[] nodes = tl.GetNodes(this.TimeContext, date, date);
                // refDate is fixed here and never moves, even when later rebuilds extend the grid
                // to earlier dates.
                this.refDate = nodes[0].Start;
                this.refValue = 0.0m;
                this.dates = new DateTime[2];
                this.values = new decimal[2];
                this.dates[0] = this.refDate;
                this.dates[1] = nodes[0].End;
                this.values[0] = 0;
                this.values[1] = (decimal)this.Value;
                this.minDate = dates[0];
                this.maxDate = dates[1];
                return;
            }
            if (date < minDate)
            {
                minDate = date;
            }
            if (date > maxDate)
            {
                maxDate = date;
            }
            TimeLevel tl2 = base.TimeContext.LevelMap[this.TimeUnit];
            TimeNode[] nodes2 = tl2.GetNodes(this.TimeContext, minDate, maxDate);
            this.dates = new DateTime[nodes2.Length + 1];
            this.values = new decimal[nodes2.Length + 1];
            this.dates[0] = nodes2[0].Start;
            this.values[0] = 0;

            for (int i = 0; i < nodes2.Length; i++)
            {
                // Cumulative values rise by Value per node: values[i] = i * Value, from 0 at the
                // first start.
                this.values[i + 1] = (i + 1) * (decimal)this.Value;
                this.dates[i + 1] = nodes2[i].End;
            }

            // After a rebuild that adds earlier nodes, refValue becomes the grid value at the
            // boundary equal to refDate, so the zero point stays at refDate. If no boundary equals
            // refDate, refValue keeps its previous value.
            for(int i = 0; i < this.dates.Length; i++)
            {
                if (dates[i] == this.refDate)
                {
                    refValue = this.values[i];
                }
            }
        }
    }

    /// <summary>
    /// Reads its base KPI one year earlier, so a range in this year yields the base's figure for
    /// the same range a year before.
    /// </summary>
    class KPIVariableLastYear : KPIVariable
    {
        internal KPIVariable BaseKPI
        {
            get;
            set;
        }

        /// <summary>
        /// The base's data period is reported one year later, because that is when the shifted
        /// values appear. The setter ignores assignments.
        /// </summary>
        public override TimeRange InputDataTimeRange
        {
            get
            {
                if (BaseKPI.InputDataTimeRange == null) return null;
                return new TimeRange
                {
                    Start = BaseKPI.InputDataTimeRange.Start.AddYears(1),
                    End = BaseKPI.InputDataTimeRange.End.AddYears(1)
                };
            }
            set
            {
            }
        }

        internal override decimal CumulativeAt(DateTime date)
        {
            if (this.BaseKPI != null)
            {
                // With no BaseKPI every cumulative value, and so every range value, is 0.
                return this.BaseKPI.CumulativeAt(date.AddYears(-1));
            }
            return 0.0m;
        }
    }

    class KPIVariableScaled : KPIVariable
    {
        internal KPIVariable BaseKPI
        {
            get;
            set;
        }

        public override TimeRange InputDataTimeRange
        {
            get
            {
                return BaseKPI.InputDataTimeRange;
            }
            set
            {
            }
        }

        public double ScaleFactor
        {
            get;
            set;
        }
        internal override decimal CumulativeAt(DateTime date)
        {
            if (this.BaseKPI != null)
            {
                // Example: with a factor of 2, a base range value of 10 becomes 20. With no
                // BaseKPI the result is 0.
                return this.BaseKPI.CumulativeAt(date) * (decimal)ScaleFactor;
            }
            return 0.0m;
        }
    }

    /// <summary>
    /// Combines two KPIs by applying Operation to their cumulative values at the same instant. It
    /// returns 0 when either argument is null or the operation is not recognised.
    /// </summary>
    class KPIVariableBinOp : KPIVariable
    {
        internal KPIVariable KPIArg1
        {
            get;
            set;
        }

        internal KPIVariable KPIArg2
        {
            get;
            set;
        }

        internal KPIOperation Operation
        {
            get;
            set;
        }

        /// <summary>
        /// Only addition and subtraction carry over to range values. For Mul, cumulatives 2 and 3
        /// at the start and 4 and 5 at the end give a range value of 20 - 6 = 14, not (4 - 2) * (5
        /// - 3).
        /// </summary>
        internal override decimal CumulativeAt(DateTime date)
        {
            if (this.KPIArg1 == null || this.KPIArg2 == null) return 0.0m;
            decimal val1 = this.KPIArg1.CumulativeAt(date);
            decimal val2 = this.KPIArg2.CumulativeAt(date);

            switch (this.Operation)
            {
                case KPIOperation.Add: return (val1 + val2);
                case KPIOperation.Sub: return (val1 - val2);
                case KPIOperation.Mul: return (val1 * val2);
                // A zero cumulative value in KPIArg2 makes decimal division throw
                // DivideByZeroException, for Div and DeltaPerc alike.
                case KPIOperation.Div: return (val1 / val2);
                case KPIOperation.DeltaPerc: return (val1 - val2) / val2;
                case KPIOperation.Min: return Math.Min(val1, val2);
                case KPIOperation.Max: return Math.Max(val1, val2);
                default: return 0.0m;
            }
        }

        public override TimeRange InputDataTimeRange
        {
            get
            {
                // The data period is the union of both arguments' periods, computed on every read.
                // The setter ignores assignments.
                return TimeRange.Union(this.KPIArg1.InputDataTimeRange, this.KPIArg2.InputDataTimeRange);
            }
            set
            {
            }
        }
    }

    /// <summary>
    /// Sums the cumulative values of its items, so each range value is the sum of the items' range
    /// values.
    /// </summary>
    class KPIVariableAggregate : KPIVariable
    {
        TimeRange inputDataTimeRange;

        internal Collection<KPIVariable> Items
        {
            get;
            private set;
        }

        public KPIVariableAggregate()
        {
            this.Items = new Collection<KPIVariable>();
        }

        /// <summary>
        /// Adds each KPI held in kpiData.Values, in enumeration order.
        /// </summary>
        public KPIVariableAggregate(KPIData kpiData)
            : this()
        {
            foreach (KPIVariable item in kpiData.Values)
            {
                Add(item);
            }
        }

        public override TimeRange InputDataTimeRange
        {
            get
            {
                return inputDataTimeRange;
            }
            set
            {
            }
        }

        public void Add(KPIVariable item)
        {
            // The data range is widened only here, from each item's range at the moment it is
            // added. Items put straight into Items, or ranges that change later, are not
            // reflected.
            this.inputDataTimeRange = TimeRange.Union(this.inputDataTimeRange, item.InputDataTimeRange);
            this.Items.Add(item);
        }

        internal override decimal CumulativeAt(DateTime date)
        {
            decimal ret = 0.0m;
            foreach (KPIVariable item in this.Items)
            {
                ret += item.CumulativeAt(date);
            }
            return ret;
        }
    }
}
