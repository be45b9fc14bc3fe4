/*
 * Adapts generic tables and enumerable sources into time-dependent data. The OHLC and statistics
 * adapters find one numeric column by name and answer range queries from the per-column statistics
 * of a TimeDependentDataSet built over the table. The composite variable gathers several variables
 * under unique names into one dynamically typed record per range, and can yield a total variable
 * that sums their cumulative values. EnumerableItemsByTimeUnit wraps an enumerable and, when no
 * variable is supplied, builds a composite from the numeric columns of a table made from the
 * items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Data
{
    public abstract class TimeDependentOHLC : TimeDependentData
    {
        protected TimeDependentOHLC() { }
    }

    internal class TimeDependentOHLCFromGenericTable : TimeDependentOHLC
    {
        private TimeDependentDataSet tdDataSet;

        private int numColumnIndex;

        /// <summary>
        /// The column index is resolved once here. GetValueForRange uses it to pick that column's
        /// entry from the statistics array, which holds one entry per numeric column. A name that
        /// matches no numeric column throws, so a constructed instance always has a valid index.
        /// </summary>
        internal TimeDependentOHLCFromGenericTable(GenericTable genericTable, string valueFieldName)
        {
            this.tdDataSet = new TimeDependentDataSet() { DataSource = genericTable };

            this.numColumnIndex = -1;
            for (int i = 0; i < genericTable.NumericColumns.Count; i++)
            {
                if (genericTable.NumericColumns[i].Name == valueFieldName)
                {
                    this.numColumnIndex = i;
                    break;
                }
            }

            if (this.numColumnIndex < 0)
            {
                throw new Exception("Unable to create a 'TimeDependentOHLC' because the generic table doesn't have numeric column '" + valueFieldName + "'.");
            }
        }

        public override ITimeRangeItem GetValueForRange(TimeRange range)
        {
            // The statistics item's first, maximum, minimum and last values over the range become
            // open, high, low and close.
            StatisticsTimeRangeItem[] vals = tdDataSet.GetStatisticsInRange(range.Start, range.End);
            StatisticsTimeRangeItem val = vals[this.numColumnIndex];

            OHLCTimeRangeItem item = new OHLCTimeRangeItem()
            {
                TimeRange = range,
                Open = val.First,
                High = val.Max,
                Low = val.Min,
                Close = val.Last
            };

            return item;
        }
    }

    public abstract class TimeDependentStatistics : TimeDependentData
    {
        protected TimeDependentStatistics() { }
    }

    public class TimeDependentStatisticsFromGenericTable : TimeDependentStatistics
    {
        private TimeDependentDataSet tdDataSet;

        private int numColumnIndex;

        public TimeDependentStatisticsFromGenericTable(GenericTable genericTable, string valueFieldName)
        {
            // Id is set to the field name, so adding this object to a composite variable uses the
            // column name as its property name.
            Id = valueFieldName;

            this.tdDataSet = new TimeDependentDataSet() { DataSource = genericTable };

            this.numColumnIndex = -1;
            for (int i = 0; i < genericTable.NumericColumns.Count; i++)
            {
                if (genericTable.NumericColumns[i].Name == valueFieldName)
                {
                    this.numColumnIndex = i;
                    break;
                }
            }

            if (this.numColumnIndex < 0)
            {
                throw new Exception("Unable to create a 'TimeDependentStatistics' because the generic table doesn't have numeric column '" + valueFieldName + "'.");
            }
        }
        /// <summary>
        /// Returns that column's entry from the data set's statistics array directly, with no
        /// wrapping.
        /// </summary>
        public override ITimeRangeItem GetValueForRange(TimeRange range)
        {
            StatisticsTimeRangeItem[] vals = tdDataSet.GetStatisticsInRange(range.Start, range.End);
            StatisticsTimeRangeItem val = vals[this.numColumnIndex];

            return val;
        }
    }

    /// <summary>
    /// For each range, fills one dynamic-type record with a TimeRange property plus one property
    /// per added variable, named by that variable's Id.
    /// </summary>
    public class TimeDependentCompositeVariable : TimeDependentData
    {
        private DynamicType dynamicType;
        private GenericPropertyInfo timeRangePI;
        /// <summary>
        /// names, variables and pis are parallel: entry i of each belongs to the same variable.
        /// </summary>
        private Collection<String> names;
        private Collection<TimeDependentData> variables;
        private Collection<DynamicPropertyInfo> pis;

        public TimeDependentCompositeVariable()
        {
            this.dynamicType = new DynamicType();
            this.dynamicType.AddProperty("TimeRange", typeof(TimeRange));

            this.names = new Collection<String>();
            this.variables = new Collection<TimeDependentData>();
            this.pis = new Collection<DynamicPropertyInfo>();
        }

        public Collection<TimeDependentData> Variables
        {
            get
            {
                return variables;
            }
        }

        /// <summary>
        /// A missing or already-used Id is replaced by the first unused name of the form ValueN,
        /// counting from one past the current property count. With four properties taken, it tries
        /// Value5, then Value6, and so on, and writes the result back to variable.Id. The
        /// composite's input time range grows to the union of the ranges of all added variables.
        /// </summary>
        public void Add(TimeDependentData variable)
        {
            string empName = variable.Id;
            if (string.IsNullOrEmpty(empName) || dynamicType.GetPropertyInfo(empName) != null)
            {
                int num = dynamicType.NumberOfProperties + 1;
                do
                {
                    empName = "Value" + num.ToString();
                    num++;
                }
                while (dynamicType.GetPropertyInfo(empName) != null);
                variable.Id = empName;
            }

            if (variables.Count == 0)
            {
                InputDataTimeRange = variable.InputDataTimeRange;
            }
            else
            {
                InputDataTimeRange = TimeRange.Union(InputDataTimeRange, variable.InputDataTimeRange);
            }
            dynamicType.AddProperty(empName, typeof(double));
            names.Add(empName);
            variables.Add(variable);
        }

        public override ITimeRangeItem GetValueForRange(TimeRange range)
        {
            // Property infos are looked up once per name, in the order of names, so
            // pis[i] matches variables[i].
            if (timeRangePI == null)
            {
                timeRangePI = new GenericPropertyInfo("TimeRange");
            }
            for (int i = pis.Count; i < names.Count; i++)
            {
                pis.Add(dynamicType.GetPropertyInfo(names[i]));
            }

            DynamicTypeTimeRangeItem ret = new DynamicTypeTimeRangeItem(dynamicType);
            ret.TimeRange = range;
            timeRangePI.SetValue(ret, range);

            double sampleCount = 0;
            // Single-value items are stored as their double; any other item is stored as the item
            // object itself. SampleCount is overwritten on each pass, so the record keeps the
            // sample count of the last variable.
            for (int i = 0; i < names.Count; i++)
            {
                object val = null;
                ITimeRangeItem value = variables[i].GetValueForRange(range);
                sampleCount = value.SampleCount;
                if (value is SingleValueTimeRangeItem)
                {
                    val = (value as SingleValueTimeRangeItem).Value;
                }
                else
                {
                    val = value;
                }
                pis[i].SetValue(ret, val);
            }

            ret.SampleCount = sampleCount;
            return ret;
        }

        public TimeDependentVariable GetTotalVariable()
        {
            return new CompositeTotalVariable(this);
        }

        /// <summary>
        /// Sums the members' cumulative value and cumulative count at a date. Members are taken
        /// once, at construction: plain variables are used directly, nested composites contribute
        /// their own total variable, and members of any other kind are left out. Variables added to
        /// the composite afterwards are not included.
        /// </summary>
        private class CompositeTotalVariable : TimeDependentVariable
        {
            private Collection<TimeDependentVariable> variables = new Collection<TimeDependentVariable>();

            public CompositeTotalVariable(TimeDependentCompositeVariable compositeVariable)
            {
                foreach (TimeDependentData d in compositeVariable.Variables)
                {
                    if (d is TimeDependentVariable)
                    {
                        variables.Add(d as TimeDependentVariable);
                    }
                    else if (d is TimeDependentCompositeVariable)
                    {
                        variables.Add((d as TimeDependentCompositeVariable).GetTotalVariable());
                    }
                }
                // A composite with Id Sales gives SalesTotal.
                Id = compositeVariable.Id + "Total";
            }

            internal override decimal CumulativeAt(DateTime date)
            {
                decimal sum = 0;
                foreach (TimeDependentVariable v in variables)
                {
                    sum += v.CumulativeAt(date);
                }

                return sum;
            }

            internal override double CumulativeCountAt(DateTime date)
            {
                double sum = 0;
                foreach (TimeDependentVariable v in variables)
                {
                    sum += v.CumulativeCountAt(date);
                }

                return sum;
            }
        }
    }

    /// <summary>
    /// Re-enumerates the wrapped source on every pass and carries the time context and unit it was
    /// created with.
    /// </summary>
    public class EnumerableItemsByTimeUnit : System.Collections.IEnumerable, IProvidesTimeContext
    {
        private System.Collections.IEnumerable source = null;
        private TimeDependentData origVariable = null;

        private GenericTable gt = null;

        public EnumerableItemsByTimeUnit(System.Collections.IEnumerable source, TimeDependentData origVariable, TimeContext timeContext, TimeUnit timeUnit)
        {
            TimeContext = timeContext;
            TimeUnit = timeUnit;
            this.source = source;
            this.origVariable = origVariable;
        }

        /// <summary>
        /// The variable is built lazily and cached. When no usable date column can be found, the
        /// getter returns null; because the table is kept, later calls also return null without
        /// retrying.
        /// </summary>
        public TimeDependentData Variable
        {
            get
            {
                if (origVariable != null)
                {
                    return origVariable;
                }

                if (gt == null)
                {
                    gt = new GenericTableFromIEnumerable(this);
                    if (gt.DateTimeColumn == null)
                    {
                        // Without a DateTime column, the midpoint of the first TimeRange column is
                        // added as a computed column named like Period.MidTime and used as the
                        // date column.
                        Collection<GenericTableColumn> rcols = gt.GetColumnsByValueType(typeof(TimeRange));
                        if (rcols == null || rcols.Count == 0)
                        {
                            return null;

                        }
                        string dtcolName = rcols[0].Name + ".MidTime";
                        gt.AddComputedColumn(dtcolName, dtcolName, typeof(DateTime));
                        gt.DateTimeColumnName = dtcolName;
                    }

                    if (gt.DateTimeColumn != null)
                    {
                        // Each numeric column becomes one variable of the composite, keyed by the
                        // column name.
                        gt.InputDataTimeUnit = TimeUnit;

                        TimeDependentCompositeVariable vars = new TimeDependentCompositeVariable();
                        foreach (GenericTableColumn col in gt.NumericColumns)
                        {

                            vars.Add(new TimeDependentVariableFromGenericTable(gt, col.Name, TimeContext));
                        }

                        origVariable = vars;
                    }
                }

                return origVariable;
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            foreach (object o in source)
            {
                yield return o;
            }
        }

        public ComponentArt.Win.DataVisualization.Common.TimeContext TimeContext { get; private set; }

        public ComponentArt.Win.DataVisualization.Common.TimeUnit TimeUnit { get; private set; }
    }
}
