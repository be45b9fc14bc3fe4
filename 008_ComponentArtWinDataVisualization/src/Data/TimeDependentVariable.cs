/*
 * Turns timestamped table rows into a cumulative series that can be read at any instant. On
 * construction the rows are grouped into nodes of the table's input time unit. A running sum and a
 * running sample count are stored at every node boundary. CumulativeAt and CumulativeCountAt
 * interpolate linearly between boundaries, so GetValueForRange gives the value for any range,
 * including a partial one, as a difference of two cumulative readings. Derived variables shift or
 * combine these readings instead of holding rows of their own.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data
{
	public abstract class TimeDependentVariable : TimeDependentData
	{
        protected TimeDependentVariable()
        { 
        }

        /// <summary>
        /// Shared placeholder instance. Any value query on it throws, because its cumulative
        /// methods have no data.
        /// </summary>
        public static TimeDependentVariable Empty = new EmptyTimeDependentVariable();

	    public static TimeDependentVariable
	        CreateFromGenerictable(GenericTable genericTable, string valueFieldName, Common.TimeContext timeContext)
	    {
	        // The constructor processes the table at once, so a missing DateTimeColumn or an
	        // undefined input time unit throws here.
	        return new TimeDependentVariableFromGenericTable(genericTable, valueFieldName, timeContext);
        }
	    
	    internal abstract decimal CumulativeAt(DateTime date);
        internal abstract double CumulativeCountAt(DateTime date);

        /// <summary>
        /// The value is a difference of cumulative readings. With a running sum of 20 at the start
        /// and 30 at the end, Value is 10. SampleCount is found the same way and can be fractional
        /// when an end falls inside a node.
        /// </summary>
        public override ITimeRangeItem GetValueForRange(TimeRange range)
	    {
	        var result = new SingleValueTimeRangeItem()
                    {
                        TimeRange = range,
                        Value = (double)(CumulativeAt(range.End) - CumulativeAt(range.Start)),
                        SampleCount = CumulativeCountAt(range.End) - CumulativeCountAt(range.Start)
                    };
	        return result;
	    }	    
	}

    internal class EmptyTimeDependentVariable : TimeDependentVariable
    {
        internal EmptyTimeDependentVariable()
        {            
        }

        internal override decimal CumulativeAt(DateTime date)
        {
            throw new NotImplementedException("EmptyTimeDependentVariable has no data.");
        }

        internal override double CumulativeCountAt(DateTime date)
        {
            throw new NotImplementedException("EmptyTimeDependentVariable has no data.");
        }
    }

    /// <summary>
    /// Holds the cumulative arrays for one value column of a table. dates, cumulativeValues and
    /// numberOfSamples all have one entry per node boundary, that is the node count plus one, and
    /// share the same indexes.
    /// </summary>
    public class TimeDependentVariableFromGenericTable : TimeDependentVariable
    {
        //INPUT;
        GenericTable genericTable;
        string dateFieldName;
        Common.TimeUnit timeUnit;

        System.Collections.IEnumerable dataSource;

        //PROCESSED DATA
        decimal[] cumulativeValues;
        int[] numberOfSamples;
        DateTime[] dates;

        int nPoints;

        System.Collections.IEnumerable oldDataSource;
        Common.GenericPropertyInfo datePropertyInfo;
        Common.GenericPropertyInfo valuePropertyInfo;

        public TimeDependentVariableFromGenericTable(GenericTable genericTable, string valueFieldName, Common.TimeContext timeContext)
        {
            this.genericTable = genericTable;
            TimeContext = timeContext;
            ValueFieldName = valueFieldName;

            Id = valueFieldName;
            DataSource = genericTable;
        }

        public string ValueFieldName { get; private set; }

        public System.Collections.IEnumerable DataSource
        {
            get { return this.dataSource; }
            // Setting the source reprocesses the table at once, so the arrays always match the
            // latest assignment.
            set
            {                
                dataSource = value;
                ProcessDataSource();
            }
        }
        private void ProcessDataSource()
        {
            if (dataSource == null) dataSource = genericTable;


            //GET FIELD INFO           
            if (this.genericTable.DateTimeColumn == null)
            {
                throw new Exception("TimeDependentVariable '" + Id + "' cannot be computed because the input table doesn't have 'DateTimeColumn'.");
            }
            dateFieldName = this.genericTable.DateTimeColumn.Name;

            Common.TimeUnit inputDataTimeUnit;
            // The node size comes from the table's input time unit. Each node is one bucket of the
            // series.
            inputDataTimeUnit = this.genericTable.GetInputDataTimeUnit(this.TimeContext);
            if (inputDataTimeUnit == Common.TimeUnit.Undefined)
            {
                throw new Exception("TimeDependentVariable '" + this.Id + "' cannot be computed because the input table doesn't have 'InputDataTimeUnit'.");
            }
            this.timeUnit = inputDataTimeUnit;



            var it = this.dataSource.GetEnumerator();
            DateTime dataMin = DateTime.MaxValue, dataMax = DateTime.MinValue;
            // First pass, to find the earliest and latest timestamps. Rows whose date is missing
            // or unparseable come back as DateTime.MinValue and are skipped here and in the second
            // pass.
            while (it.MoveNext())
            {
                var date = this.GetDate(it.Current);
                if (date == DateTime.MinValue) continue;
                if (date < dataMin) dataMin = date;
                if (date > dataMax) dataMax = date;                
            }

            Common.TimeLevel level = this.TimeContext.LevelMap[this.timeUnit];
            // The end passed is one second after the latest timestamp. The series then spans the
            // nodes returned, from the first node's start to the last node's end.
            Common.TimeNode[] nodes = level.GetNodes(this.TimeContext, dataMin, dataMax.AddSeconds(1));

            int N = nodes.Length;            
            dataMin = nodes[0].Start;
            dataMax = nodes[N - 1].End;
            
            this.InputDataTimeRange = new TimeRange() { Start = dataMin, End = dataMax };

            // One boundary per node start plus the last node's end. For three daily nodes starting
            // Jan 1, dates holds Jan 1, Jan 2, Jan 3 and Jan 4.
            this.nPoints = nodes.Length + 1;
            this.dates = new DateTime[nPoints];
            this.cumulativeValues = new decimal[nPoints];
            this.numberOfSamples = new int[nPoints];

            for (int i = 0; i < nPoints - 1; i++)
            {
                this.dates[i] = nodes[i].Start;
                // decimal.MinValue marks a boundary that has no rows yet, so the first row there
                // replaces the marker instead of adding to it.
                this.cumulativeValues[i] = decimal.MinValue;
                this.numberOfSamples[i] = 0;
            }

            //Calculates the cumulativeValue
            dates[nPoints - 1] = nodes[nodes.Length - 1].End;

            it = this.dataSource.GetEnumerator();
            while (it.MoveNext())
            {
                var date = this.GetDate(it.Current);
                if (date == DateTime.MinValue) continue;

                var value = this.GetValue(it.Current);

                // A row is credited to the first boundary after its timestamp, which is the end of
                // its node. With the dates above, a row at Jan 2 10:00 lands at index 2, the Jan 3
                // boundary. The half-second shift also moves a timestamp less than half a second
                // before a boundary past that boundary.
                int index = this.GetClosestNextPointIndex(date.AddSeconds(0.5));
                if (cumulativeValues[index] == decimal.MinValue) cumulativeValues[index] = (decimal)value;
                else cumulativeValues[index] += (decimal)value;
                numberOfSamples[index]++;
            }            

            //Calculates the actual cumulativeValues/counts - sums/counts at each inflection point
            decimal sum = 0;
            int count = 0;
            for (int i = 0; i < nPoints; i++)
            {
                // Turns bucket totals into running totals. An entry still holding the marker adds
                // nothing, so each boundary ends with the sum and count of all rows credited at or
                // before it.
                if (cumulativeValues[i] != decimal.MinValue) sum += cumulativeValues[i];
                count += numberOfSamples[i];                
                numberOfSamples[i] = count;
                cumulativeValues[i] = sum;
            }            
        }

        void DumpDataSource()
        {
            var it = this.dataSource.GetEnumerator();
            int i = 0;
            while (it.MoveNext())
            {
                var date = this.GetDate(it.Current);
                var value = this.GetValue(it.Current);
                i++;                
            }
        }

        void DumpValues()
        {
            int n = this.dates.Length;
            for (int i = 1; i < n; i++)
            {
                var range = new TimeRange() { Start = this.dates[i - 1], End = this.dates[i] };

                var item1 = this.GetValueForRange(range);
                var item2 = this.GetValueForRangeLastYear(range);
                var value1 = (item1 as SingleValueTimeRangeItem).Value;
                var value2 = (item2 as SingleValueTimeRangeItem).Value;
            }
        }

        /// <summary>
        /// Returns the index of the first boundary strictly later than date, capped at the last
        /// index. The first guess assumes evenly spaced boundaries. A linear walk then corrects it
        /// for uneven nodes such as months.
        /// </summary>
        private int GetClosestNextPointIndex(DateTime date)
        {
            int last = this.dates.Length - 1;

            //Caculates an estimation of the node index only if the nodes are uniformely distributed in time. 
            double dist = (date - dates[0]).TotalDays / (dates[last] - dates[0]).TotalDays;
            // Clamped to 0 through last-1, so a date outside the series still gives a valid
            // starting index.
            int guess = Math.Min(last - 1, Math.Max(0, (int)(last * dist)));            

            //In case distribution in time isn't uniform
            //Uses a local linear search to find and update date to the correct node estimation.
            if (this.dates[guess] > date)
            {
                for (; guess > 0; guess--)
                {
                    if (this.dates[guess - 1] <= date) break;
                }
            }
            else
            {
                for (; guess < last - 1; guess++)
                {
                    if (this.dates[guess + 1] > date) break;
                }
                // After the walk the guess is the last boundary not after date, so stepping on by
                // one gives the first boundary after it.
                if (this.dates[guess] <= date) guess++;
            }
            
            return guess;
        }

        private void CheckAccessToMembers(object item)
        {
            // Property readers are rebuilt only when the DataSource reference changes. Reading
            // both fields from the first item makes a bad field name fail before any values are
            // used.
            if (DataSource != this.oldDataSource)
            {
                try
                {
                    this.oldDataSource = DataSource;
                    this.datePropertyInfo = new ComponentArt.Win.DataVisualization.Common.GenericPropertyInfo(dateFieldName);
                    if (this.datePropertyInfo == null)
                        throw new Exception("KPI data doesn't have date field name '" + this.dateFieldName + "'.");
                    this.datePropertyInfo.GetValue(item);
                    this.valuePropertyInfo = new ComponentArt.Win.DataVisualization.Common.GenericPropertyInfo(this.ValueFieldName);
                    if (this.datePropertyInfo == null)
                        throw new Exception("KPI data doesn't have value field name '" + this.ValueFieldName + "'.");
                    this.valuePropertyInfo.GetValue(item);
                }
                catch (Exception e)
                {
                    // Any failure while reading the fields is rethrown with a message naming the
                    // data source.
                    throw new Exception("Cannot read KPI data source: " + e.Message);
                }
            }
        }

        private DateTime GetDate(object item)
        {           
            CheckAccessToMembers(item);
            try
            {
                object timestamp = this.datePropertyInfo.GetValue(item);
                // A missing timestamp returns DateTime.MinValue, which callers treat as a row to
                // skip. An unparseable string gives the same result through TryParse.
                if (timestamp == null)
                    return DateTime.MinValue;

                DateTime result = DateTime.MinValue;
                DateTime.TryParse(timestamp.ToString(), out result);
                return result;
            }
            catch
            {
                throw new Exception("Data in '" + dateFieldName + "' is not date/time");
            }
        }
        private double GetValue(object item)
        {
            CheckAccessToMembers(item);
            try
            {
                return Convert.ToDouble(this.valuePropertyInfo.GetValue(item));
            }
            catch
            {
                throw new Exception("Data in '" + this.ValueFieldName + "' cannot be converted to 'double'.");
            }
        }


        internal override decimal CumulativeAt(DateTime date)
        {
            //If data if empty, computes it
            if (this.cumulativeValues == null)
            {
                this.ProcessDataSource();
            }

            var N = this.cumulativeValues.Length;

            //boundary cases
            if (date <= dates[0]) return cumulativeValues[0];
            if (date >= dates[N - 1]) return cumulativeValues[N - 1];

            //linear interpolation case - requires detection of the correct "bracked" first
            var position = this.GetClosestNextPointIndex(date);

            // Clamped so that position-1 and position always form a valid pair of boundaries.
            position = Math.Max(1,Math.Min(N - 1,position));
            decimal factor = (decimal)((date - dates[position - 1]).TotalDays / (dates[position] - dates[position - 1]).TotalDays);
            // Linear interpolation inside the bracket. With 10 at Jan 2, 30 at Jan 3 and date Jan
            // 2 12:00, factor is 0.5 and the result is 20.
            return cumulativeValues[position - 1] + factor * (cumulativeValues[position] - cumulativeValues[position - 1]);
        }

        internal override double CumulativeCountAt(DateTime date)
        {
            //If data if empty, computes it
            if (this.numberOfSamples == null)
            {
                this.ProcessDataSource();
            }

            var N = this.numberOfSamples.Length;

            //boundary cases
            if (date <= dates[0]) return 0;
            if (date >= dates[N - 1]) return numberOfSamples[N - 1];

            //linear interpolation case - requires detection of the correct "bracked" first
            var position = this.GetClosestNextPointIndex(date);

            position = Math.Max(1, Math.Min(N - 1, position));
            double factor = (date - dates[position - 1]).TotalDays / (dates[position] - dates[position - 1]).TotalDays;
            // The same interpolation as CumulativeAt applied to counts, so a point inside a node
            // gives a fractional count.
            return numberOfSamples[position - 1] + factor * (numberOfSamples[position] - numberOfSamples[position - 1]);
        }

    }

    /// <summary>
    /// Reads another variable one year earlier at every instant. BaseVariable must be set before
    /// any value is queried.
    /// </summary>
    class TimeDependentVariablePreviousYear : TimeDependentVariable
    {
        public TimeDependentVariablePreviousYear()
        {            
        }

        public TimeDependentVariable BaseVariable { get; set; }

        internal override decimal CumulativeAt(DateTime date)
        {
            return BaseVariable.CumulativeAt(date.AddYears(-1));
        }

        internal override double CumulativeCountAt(DateTime date)
        {
            return this.BaseVariable.CumulativeCountAt(date.AddYears(-1));
        }
    }
}
