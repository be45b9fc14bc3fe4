/*
 * Presents a KPIData as a wide table. For every period of the chosen TimeUnit inside start..end,
 * it yields one row holding the period and one double column per variable, named after that
 * variable. The constructor fixes the row layout and resolves each column to its KPIVariable.
 * GetEnumerator then lazily fills a new row per period from those cached variables.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    using System;
    using System.Collections;
    using ComponentArt.Win.DataVisualization.Common;

    /// <summary>
    /// KPI values in range object with data binding support
    /// </summary>
    public class KPIValuesInRange : IEnumerable, IProvidesTimeContext
    {
        /// <summary>
        /// Parallel to props: vars[i] supplies the value for column props[i]. Index 0 stays null
        /// because column 0 is the TimeRange.
        /// </summary>
        private KPIVariable[] vars;
        private TimeRange range;
        private DynamicType rowType;
        private GenericPropertyInfo[] props;
        private KPIData kpiData;
        private DateTime start;
        private DateTime end;

        /// <summary>
        /// Initializes a new instance of the <see cref="KPIValuesInRange"/> class.
        /// </summary>
        /// <param name="kpiData">KPI data</param>
        /// <param name="start">start time</param>
        /// <param name="end">end time</param>
        /// <param name="timeUnit">timeUnit</param>
        public KPIValuesInRange(KPIData kpiData, DateTime start, DateTime end, TimeUnit timeUnit)
        {
            this.kpiData = kpiData;
            this.start = start;
            this.end = end;
            this.TimeUnit = timeUnit;
            this.TimeContext = kpiData.TimeContext;

            this.rowType = kpiData.CreateRowType();
            this.props = this.rowType.GetProperties();
            // One slot per variable plus the unused slot 0, so indices need no offset.
            this.vars = new KPIVariable[kpiData.Count + 1];

            for (int i = 1; i < this.props.Length; i++)
            {
                // Each variable is resolved by column name once, so the set is a snapshot:
                // variables added to kpiData later are absent, and removed ones keep supplying
                // values.
                this.vars[i] = kpiData[this.props[i].PropertyName];
            }

            this.range = new TimeRange(start, end);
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
        /// Gets Start time for KPIValues in range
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
        /// Gets End time for KPIValues in range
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
        /// Gets Time unit for KPI values in range object
        /// </summary>
        public TimeUnit TimeUnit
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets time context for this kpi value in range object
        /// </summary>
        public TimeContext TimeContext
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the enumerator to enumerate KPIValues in range
        /// </summary>
        /// <returns>The enumerator to enumerate the KPIValuesIInRange object</returns>
        public IEnumerator GetEnumerator()
        {
            // Each enumeration calls GetTimeRanges again, so enumerating twice repeats every value
            // lookup.
            foreach (TimeRange itemRange in this.range.GetTimeRanges(this.TimeUnit, this.TimeContext))
            {
                object item = this.rowType.CreateInstance();
                // Column 0 is the period, matching KPIData.CreateRowType, which adds TimeRange
                // before the variable columns.
                this.props[0].SetValue(item, itemRange);

                for (int i = 1; i < this.props.Length; i++)
                {
                    this.props[i].SetValue(item, this.vars[i].GetValueForRange(itemRange));
                }

                yield return item;
            }
        }
    }
}
