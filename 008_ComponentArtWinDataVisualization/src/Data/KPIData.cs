/*
 * Holds named KPIVariable series in a dictionary keyed by name and turns them into chart rows, one
 * per calendar period. AddVariable and AppendData never change the instance they are called on.
 * Each builds a shallow copy and adds to it, so the copies share the same KPIVariable objects. The
 * item methods return lazy enumerables: KPIValuesInRange gives one row per period with a double
 * column per variable, and KPIValuesInRangeWithPivot gives one row per period and variable. Both
 * read this object's TimeContext, and the flat form also takes its row layout from CreateRowType.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ComponentArt.Win.DataVisualization.Common;

    /// <summary>
    /// KPI data class
    /// </summary>
    public class KPIData : Dictionary<string, KPIVariable>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KPIData" /> class.
        /// </summary>
        public KPIData()
        {
        }

        /// <summary>
        /// The range enumerables copy this reference when they are constructed, so replacing it
        /// later does not reach enumerables that already exist.
        /// </summary>
        private TimeContext timeContext = new TimeContext();

        /// <summary>
        /// Gets or sets the TimeContext
        /// </summary>
        public TimeContext TimeContext
        {
            get
            {
                return this.timeContext;
            }

            set
            {
                this.timeContext = value;
            }
        }

        /// <summary>
        /// Gets the minimum and maximum dates for which data is available.
        /// </summary>
        public TimeRange InputDataTimeRange
        {
            get
            {
                // Starts as null because Union treats null as no range and returns the other side.
                // With no variables the property is therefore null, and one variable reporting
                // InvalidTimeRange makes the whole result InvalidTimeRange.
                TimeRange range = null;

                foreach (KPIVariable v in this.Values)
                {
                    range = TimeRange.Union(range, v.InputDataTimeRange);
                }

                return range;
            }
        }

        /// <summary>
        /// Adds a KPIV variable to this KPI data and returns a new KPIData object.
        /// </summary>
        /// <param name="var">The KPIVariable object to add.</param>
        /// <param name="varName">The name of the variable.</param>
        /// <returns>A new KPIData object with the variable added.</returns>
        public KPIData AddVariable(KPIVariable var, string varName)
        {
            // If varName is already present, Dictionary.Add throws ArgumentException and this
            // instance stays as it was.
            KPIData newData = this.CreateCopy();
            newData.Add(varName, var);
            return newData;
        }

        /// <summary>
        /// Appends the variables in a KPIData object to this one.
        /// </summary>
        /// <param name="data">The data object to append.</param>
        /// <param name="namePrefix">A prefix to be added to the variable names of the appended object.</param>
        /// <returns>A new KPIData object with the variables of both KPIData objects.</returns>
        public KPIData AppendData(KPIData data, string namePrefix)
        {
            KPIData newData = this.CreateCopy();

            foreach (string name in data.Keys)
            {
                // With prefix "B_", a variable "Sales" arrives as "B_Sales". A resulting name that
                // already exists throws ArgumentException, so an empty prefix works only when the
                // two key sets are disjoint.
                newData.Add(namePrefix + name, data[name]);
            }

            return newData;
        }

        /// <summary>
        /// Appends the variables in a KPIData object to this one.
        /// </summary>
        /// <param name="data">The data object to append.</param>
        /// <returns>A new KPIData object with the variables of both KPIData objects.</returns>
        public KPIData AppendData(KPIData data)
        {
            return this.AppendData(data, string.Empty);
        }

        /// <summary>
        /// Gets the aggregated values for each time unit.
        /// </summary>
        /// <param name="timeUnit">The time unit for aggregation.</param>
        /// <returns>The values.</returns>
        public IEnumerable GetItemsPerTimeUnit(TimeUnit timeUnit)
        {
            // Requires at least one variable, because the range is dereferenced directly and is
            // null when the dictionary is empty.
            TimeRange range = this.InputDataTimeRange;
            return this.GetItemsInRange(range.Start, range.End, timeUnit);
        }

        /// <summary>
        /// Gets the aggregated values for each time unit.
        /// </summary>
        /// <param name="start">The start of the range.</param>
        /// <param name="end">The end of the range.</param>
        /// <param name="timeUnit">The time unit for aggregation.</param>
        /// <returns>The values.</returns>
        public IEnumerable GetItemsInRange(DateTime start, DateTime end, TimeUnit timeUnit)
        {
            // Nothing is computed here; periods and values are produced each time the result is
            // enumerated.
            return new KPIValuesInRange(this, start, end, timeUnit);
        }

        /// <summary>
        /// Gets aggregated values for each time unit, with a columns "pivot" for each KPI variable.
        /// </summary>
        /// <param name="timeUnit">The time unit for aggregation.</param>
        /// <returns>The values.</returns>
        public IEnumerable GetItemsWithPivotPerTimeUnit(TimeUnit timeUnit)
        {
            TimeRange range = this.InputDataTimeRange;
            return this.GetItemsWithPivotInRange(range.Start, range.End, timeUnit);
        }

        /// <summary>
        /// Gets aggregated values for each time unit in the range, with a columns "pivot" for each KPI variable.
        /// </summary>
        /// <param name="start">The start range.</param>
        /// <param name="end">The end of the range.</param>
        /// <param name="timeUnit">The time unit for aggregation.</param>
        /// <returns>The values.</returns>
        public IEnumerable GetItemsWithPivotInRange(DateTime start, DateTime end, TimeUnit timeUnit)
        {
            return new KPIValuesInRangeWithPivot(this, start, end, timeUnit);
        }

        /// <summary>
        /// Gets an object that aggregates (by summation) all the KPI variables.
        /// </summary>
        /// <returns>The object that aggregates the KPI variables.</returns>
        public KPIVariable GetSumOfVariables()
        {
            return new KPIVariableAggregate(this);
        }

        /// <summary>
        /// Column order is TimeRange first, then one double per variable in key enumeration order.
        /// KPIValuesInRange treats property 0 as the period and resolves the rest to variables by
        /// name.
        /// </summary>
        internal DynamicType CreateRowType()
        {
            DynamicType rowType = new DynamicType();
            rowType.AddProperty("TimeRange", typeof(TimeRange));

            foreach (string v in this.Keys)
            {
                rowType.AddProperty(v, typeof(double));
            }

            return rowType;
        }

        /// <summary>
        /// Copies the name-to-variable references, and the copy shares this one's TimeContext.
        /// </summary>
        private KPIData CreateCopy()
        {
            KPIData vars = new KPIData();
            vars.TimeContext = this.TimeContext;

            foreach (string var in this.Keys)
            {
                vars.Add(var, this[var]);
            }

            return vars;
        }
    }
}
