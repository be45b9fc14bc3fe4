/*
 * Presents a KPIData as a long, pivoted table. For every period of the chosen TimeUnit inside
 * start..end, it yields one row per variable holding the period, that variable's value and the
 * variable's name. The row type is built once in the constructor with fixed field names, so its
 * shape does not depend on how many variables exist. Rows are made lazily by the iterator, so
 * every enumeration walks the periods and the KPIData again.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    using System;
    using System.Collections;
    using ComponentArt.Win.DataVisualization.Common;

    /// <summary>
    /// KPIValues in range with pivot for KPI variables with data binding support
    /// </summary>
    public class KPIValuesInRangeWithPivot : IEnumerable, IProvidesTimeContext
    {
        /// <summary>
        /// CreateRowType and GetEnumerator both use these names, so the columns created and the
        /// columns filled always agree.
        /// </summary>
        private string valueFieldName = "Value";
        private string categoryFieldName = "Pivot";

        private TimeRange range;
        private TimeUnit timeUnit;
        private TimeContext timeContext;
        private DynamicType rowType;
        private KPIData kpiData;
        private DateTime start;
        private DateTime end;

        /// <summary>
        /// Initializes a new instance of the <see cref="KPIValuesInRangeWithPivot"/> class.
        /// </summary>
        /// <param name="kpiData">KPI data</param>
        /// <param name="start">start time</param>
        /// <param name="end">end time</param>
        /// <param name="timeUnit">timeUnit</param>
        public KPIValuesInRangeWithPivot(KPIData kpiData, DateTime start, DateTime end, TimeUnit timeUnit)
        {
            this.kpiData = kpiData;
            this.start = start;
            this.end = end;
            this.timeUnit = timeUnit;
            // Taken once here, so a TimeContext assigned to the KPIData afterwards does not affect
            // this object.
            this.timeContext = kpiData.TimeContext;
            this.rowType = this.CreateRowType();
            // Held as a TimeRange so GetTimeRanges can split it into periods of timeUnit.
            this.range = new TimeRange(start, end);
        }

        /// <summary>
        /// Gets time context for this kpi value in time range with pivot object
        /// </summary>
        public TimeContext TimeContext
        {
            get
            {
                return this.timeContext;
            }
        }

        /// <summary>
        /// Gets Time unit for KPI values in range with pivot object
        /// </summary>
        public TimeUnit TimeUnit
        {
            get
            {
                return this.timeUnit;
            }
        }

        /// <summary>
        /// Gets KPI data
        /// </summary>
        public KPIData KPIData
        {
            get
            {
                return this.kpiData;
            }
        }

        /// <summary>
        /// Gets Start time for KPIValues in time range with pivot
        /// KPIValues in range have specific intervals in time units which may not start with/ end by
        /// these start and end parameters in creation of <see cref="KPIValuesInRange"/>
        /// </summary>
        public DateTime Start
        {
            get
            {
                return this.start;
            }
        }

        /// <summary>
        /// Gets End time for KPIValues in time range with pivot
        /// KPIValues in range have specific intervals in time units which may not start with/ end by
        /// these start and end parameters in creation of <see cref="KPIValuesInRange"/>
        /// </summary>
        public DateTime End
        {
            get
            {
                return this.end;
            }
        }

        /// <summary>
        /// Gets the enumerator to enumerate KPIValues in time range with pivot
        /// Row has TimeRange, Value and Category Pivot field
        /// </summary>
        /// <returns>The enumerator to enumerate the KPIValuesIInRange object</returns>
        public IEnumerator GetEnumerator()
        {
            GenericPropertyInfo dateRangePI = new GenericPropertyInfo("TimeRange");
            GenericPropertyInfo valuePI = new GenericPropertyInfo(this.valueFieldName);
            GenericPropertyInfo categoryPI = new GenericPropertyInfo(this.categoryFieldName);

            // Rows come in period-major order. With three monthly periods and variables A and B
            // the rows are (1,A), (1,B), (2,A), (2,B), (3,A), (3,B), six in all.
            foreach (TimeRange itemRange in this.range.GetTimeRanges(this.timeUnit, this.timeContext))
            {
                // Reads the live dictionary, so variables added to or removed from kpiData after
                // construction show up in the next enumeration.
                foreach (System.Collections.Generic.KeyValuePair<string, KPIVariable> var in this.kpiData)
                {
                    // A new row object is made for each yield, so rows already handed out are not
                    // overwritten by later ones.
                    object item = this.rowType.CreateInstance();
                    dateRangePI.SetValue(item, itemRange);
                    valuePI.SetValue(item, var.Value.GetValueForRange(itemRange));
                    categoryPI.SetValue(item, var.Key);

                    yield return item;
                }
            }
        }

        private DynamicType CreateRowType()
        {
            DynamicType rowType = new DynamicType();
            rowType.AddProperty("TimeRange", typeof(TimeRange));
            rowType.AddProperty(this.valueFieldName, typeof(double));
            rowType.AddProperty(this.categoryFieldName, typeof(string));
            return rowType;
        }
    }
}
