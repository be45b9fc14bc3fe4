/*
 * Holds a table as a list of columns and a sequence of row objects, where each column reads its
 * cell from a row through a property accessor. Date handling goes through DateTimeColumn, which is
 * picked by name or else is the first DateTime column. That column drives time-unit detection,
 * date-range computation and the logical coordinate given to each wrapped row. The detected or
 * assigned time unit is cached in three fields and must be known before KPI variables can be
 * built, either per numeric column or per category value. Static methods turn tables into
 * JSON-ready dictionaries, or into a length-prefixed text format that Deserialize reads back into
 * rows of a runtime-built type.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ComponentArt.Win.DataVisualization.Common;
using System.Xml;

namespace ComponentArt.Win.DataVisualization.Data
{
    /// <summary>
    /// GenericTable represents a dynamic collection of arbitrary columns with heterogeneous data types.
    /// </summary>
    /// <seealso cref="GenericTableColumn" />
    public class GenericTable : IEnumerable
    {
        /// <summary>
        /// Only this class and its subclasses can replace the whole collection; Deserialize and
        /// GenericTableFromInternalForm.SetColumns do so. Every column lookup in this class checks
        /// it for null first.
        /// </summary>
        public Collection<GenericTableColumn> Columns { get; protected set; }

        /// <summary>
        /// Written as the table's name by both SerializeToJson and Serialize, and restored by
        /// Deserialize.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// ApplyDateTimeAttributes reads the "datetimecolumn" and "timeunit" keys from here, and
        /// SerializeToJson copies the dictionary into the output as it is.
        /// </summary>
        public Dictionary<string, object> Attributes { get; set; }

        /// <summary>
        /// Constructs a new empty object.
        ///
        /// Doing so will prepare all collections to be ready to receive and store data items.
        /// </summary>
        public GenericTable()
        {
            Attributes = new Dictionary<string, object>();
        }

        /// <summary>
        /// Add a new computed column to this table.
        /// 
        /// Example of creating a new computed column:
        /// <code>
        ///      table.AddComputedColumn("LargerValue", @"Math.Max("Left", "Right")", typeof(double));
        /// </code>
        /// </summary>
        /// <param name="name">Name of the new column.</param>
        /// <param name="calcCode">formula to calculate the values of the column.</param>
        /// <param name="resultType">type of the column's contents.</param>
        public GenericTableColumn AddComputedColumn(string name, string calcCode, Type resultType)
        {
            // The column's values come from a GenericPropertyInfo built from the formula text,
            // while ValueType is set from the caller's type rather than inferred. The constructor
            // does not create Columns, so it must already be assigned before this call.
            GenericTableColumn newCol = new GenericTableColumn() { Name = name, PropertyInfo = new GenericPropertyInfo(calcCode), ValueType = resultType };
            Columns.Add(newCol);
            return newCol;
        }

        public GenericTableColumn AddParameterColumn(string name, object defaultValue)
        {
            // The column's ValueType is the runtime type of defaultValue, so defaultValue must not
            // be null, because GetType would throw.
            var pinfo = new ParameterGenericPropertyInfo(name, defaultValue);
            GenericTableColumn newCol = new GenericTableColumn() { Name = name, PropertyInfo = pinfo, ValueType = defaultValue.GetType() };
            Columns.Add(newCol);
            return newCol;
        }

        /// <summary>
        /// Cached result of DateTimeColumn. It is set by the DateTimeColumnName setter, found
        /// lazily by the DateTimeColumn getter, and cleared by ApplyDateTimeAttributes.
        /// </summary>
        GenericTableColumn dateTimeColumn;
        /// <summary>
        /// Unit lengths in days, matched by index to the units array: 3650 days for Decade down to
        /// 1/86400 of a day for Second.
        /// </summary>
        static double[] q = new double[]{
            3650, 365, 90, 30, 7, 1, 1.0 / 24, 1.0 / ( 24 * 60 ), 1.0 / ( 24 * 60 * 60 )
        };
        static TimeUnit[] units = new TimeUnit[]{
            TimeUnit.Decade, TimeUnit.Year, TimeUnit.Quarter, TimeUnit.Month, TimeUnit.Week, TimeUnit.Day, TimeUnit.Hour, TimeUnit.Minute, TimeUnit.Second
        };

        /// <summary>
        /// Setting the name also caches the first column with that exact name. If no column
        /// matches, the previously cached column is kept, so the name and the column can disagree.
        /// </summary>
        public string DateTimeColumnName
        {
            set
            {
                dateTimeColumnName = value;
                foreach (GenericTableColumn column in Columns)
                {
                    if (column.Name == value)
                    {
                        dateTimeColumn = column;
                        break;
                    }
                }
            }
            get
            {
                return dateTimeColumnName;
            }
        }

        string dateTimeColumnName;

        /// <summary>
        /// This object is used for empty tables, so that no errors happen.
        /// </summary>
        static public GenericTable Empty = new GenericTable();

        /// <summary>
        /// These three fields work together. inputDataTimeUnitKnown says whether inputDataTimeUnit
        /// holds a usable unit other than Root. inputDataTimeUnitSetWithTimeContext lets
        /// GetInputDataTimeUnit return that unit without recomputing it.
        /// </summary>
        bool inputDataTimeUnitKnown;
        bool inputDataTimeUnitSetWithTimeContext;
        TimeUnit inputDataTimeUnit;

        public TimeUnit InputDataTimeUnit
        {
            get
            {
                // Detection runs only while no unit is known. A Root result, which means there is
                // no date column, leaves the flag false, so detection is tried again on the next
                // read.
                if (!inputDataTimeUnitKnown)
                {
                    inputDataTimeUnit = TryToGetInputDataTimeUnit();
                    inputDataTimeUnitSetWithTimeContext = false;
                    inputDataTimeUnitKnown = (inputDataTimeUnit != TimeUnit.Root);
                }
                return inputDataTimeUnit;
            }
            set
            {
                inputDataTimeUnit = value;
                // Assigning Root marks the unit as unknown, so the next read runs detection again.
                inputDataTimeUnitKnown = (value != TimeUnit.Root);
            }
        }

        /// <seealso cref="GetColumnsByValueType" />
        public Collection<GenericTableColumn> DateTimeColumns
        {
            get
            {
                // The match is on the exact property type, so columns of type DateTime? are not
                // included.
                return GetColumnsByValueType(typeof(DateTime));
            }
        }
        /// <seealso cref="GetNumericColumns" />
        public Collection<GenericTableColumn> NumericColumns
        {
            get
            {
                return GetNumericColumns();
            }
        }
        /// <seealso cref="GetColumnsByValueType" />
        public Collection<GenericTableColumn> StringColumns
        {
            get
            {
                return GetColumnsByValueType(typeof(string));
            }
        }

        /// <seealso cref="IEnumerator" />
        public IEnumerator GetEnumerator()
        {
            // A table with no rows yields nothing instead of throwing.
            if (Rows != null)
            {
                foreach (object item in Rows)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Enumerates the rows of this table as GenericTableRow objects, each carrying the logical coordinate of its date value.
        /// </summary>
        /// <seealso cref="GenericTableRow" />
        public IEnumerable<GenericTableRow> GenericRows()
        {
            if (Rows != null)
            {
                foreach (object item in Rows)
                {
                    GenericTableRow row = new GenericTableRow(this, item);
                    // Only rows whose date cell is non-null get a LogicalValue; the others keep
                    // the default of 0. A value that fails to parse becomes DateTime.MinValue, so
                    // its coordinate is that of MinValue.
                    if (DateTimeColumn != null)
                    {
                        object value = row.GetValue(DateTimeColumn);
                        if (value != null)
                        {
                            DateTime date = DateTime.MinValue;
                            DateTime.TryParse(value.ToString(), out date);
                            row.LogicalValue = DateTimeExt.LogicalCoordinate(date);
                        }
                    }
                    yield return row;
                }
            }
        }

        /// <summary>
        /// Retrieve a list of columns that match the type requested.
        /// </summary>
        /// <param name="type">this type is used as a filtering criteria. If columns do not have this type as their value type, then they will not be returned in the resulting enumeration.</param>
        public Collection<GenericTableColumn> GetColumnsByValueType(Type type)
        {
            Collection<GenericTableColumn> list = new Collection<GenericTableColumn>();
            if (Columns != null)
            {
                foreach (GenericTableColumn column in Columns)
                {
                    // This compares PropertyInfo.PropertyType, not the column's ValueType, so a
                    // computed column is classified by what its accessor reports.
                    if (column.PropertyInfo.PropertyType == type)
                    {
                        list.Add(column);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Retrieve a list of numeric columns.
        /// </summary>
        /// <seealso cref="GenericTableColumn" />
        public Collection<GenericTableColumn> GetNumericColumns()
        {
            // Types must match exactly. Nullable forms are listed separately so that columns such
            // as int? also count as numeric.
            Type[] numericTypes = new Type[]{
              typeof(double),typeof(decimal),typeof(short),typeof(int),typeof(long),typeof(ushort),typeof(uint),typeof(ulong),typeof(float),typeof(double?),typeof(decimal?),typeof(short?),typeof(int?),typeof(long?),typeof(ushort?),typeof(uint?),typeof(ulong?),typeof(float?), 
            };
            Collection<GenericTableColumn> list = new Collection<GenericTableColumn>();
            if (Columns != null)
            {
                foreach (GenericTableColumn column in Columns)
                {
                    foreach (Type t in numericTypes)
                    {
                        if (column.PropertyInfo.PropertyType == t)
                        {
                            list.Add(column);
                            // The break stops a column from being added once per matching type.
                            break;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Finds a GenericTableColumn having the name provided.
        /// </summary>
        /// <param name="columnName">Name of the column being requested.</param>
        /// <returns>Column resulting from the search.</returns>
        public GenericTableColumn GetColumnByName(string columnName)
        {
            if (Columns != null)
            {
                foreach (GenericTableColumn column in Columns)
                {
                    if (column.Name == columnName)
                        return column;
                }
            }
            return null;
        }

        /// <summary>
        /// Get the DateTimeColumn, which is one of the DateTimeColumns set as the DateTimeColumnName set on this instance. 
        /// </summary>
        /// <seealso cref="DateTimeColumns" />
        /// <seealso cref="DateTimeColumnName" />
        public GenericTableColumn DateTimeColumn
        {
            get
            {
                if (Columns == null)
                    return null;
                // When no column was chosen by name, the first DateTime column is picked and
                // cached. It stays cached until ApplyDateTimeAttributes clears it or a name is
                // set.
                if (dateTimeColumn == null)
                {
                    Collection<GenericTableColumn> list = DateTimeColumns;
                    if (list.Count > 0)
                        dateTimeColumn = list[0];
                }
                return dateTimeColumn;
            }
        }

        /// <summary>
        /// This method returns the finest level of the time hierarchy automatically computed by inspection of the data values stored in our data items.
        /// </summary>
        /// <param name="timeContext">A TimeContext object with which the results of this function should conform.</param>
        /// <seealso cref="DateTimeColumn" />
        /// <seealso cref="ComponentArt.Win.DataVisualization.Common.TimeContext" />
        /// <seealso cref="InputDataTimeUnit" />
        /// <seealso cref="TryToGetInputDataTimeUnit" />
        public TimeUnit GetInputDataTimeUnit(TimeContext timeContext)
        {
            // A cached unit is reused only if it came from a call made while the context's levels
            // were set by the user, or from the "timeunit" attribute. Any other call recomputes
            // it.
            if (inputDataTimeUnitKnown && inputDataTimeUnitSetWithTimeContext)
                return InputDataTimeUnit;
            inputDataTimeUnitSetWithTimeContext = timeContext.LevelsAreSetByUser;
            // Assigning through the property also updates inputDataTimeUnitKnown; a Root result
            // leaves the unit marked unknown.
            InputDataTimeUnit = TryToGetInputDataTimeUnit(timeContext);
            return InputDataTimeUnit;
        }

        /// <summary>
        /// This method returns the finest level of the time hierarchy automatically computed by inspection of the data values stored in our data items.
        /// </summary>
        /// <param name="timeContext">A TimeContext object with which the results of this function should conform.</param>
        /// <seealso cref="DateTimeColumn" />
        /// <seealso cref="ComponentArt.Win.DataVisualization.Common.TimeContext" />
        /// <seealso cref="InputDataTimeUnit" />
        /// <seealso cref="GetInputDataTimeUnit" />
        public TimeUnit TryToGetInputDataTimeUnit(TimeContext timeContext = null)
        {
            if (DateTimeColumn == null)
            {
                return TimeUnit.Root;
            }
            // Because the flag is always true, timeContext is cleared here, and every candidate
            // unit below is considered whatever the context's levels are.
            bool resultIsValidForAllTimeUnits = true;
            if (resultIsValidForAllTimeUnits)
                timeContext = null;

            IEnumerator enum2 = this.Rows.GetEnumerator();
            GenericPropertyInfo dateTimePropertyInfo = DateTimeColumn.PropertyInfo;
            DateTime dtime = DateTime.MinValue;
            object value = null;
            // The loop skips leading rows until it reaches the first non-null date. When no date
            // is found at all, Year is returned.
            while (enum2.MoveNext())
            {
                value = dateTimePropertyInfo.GetValue(enum2.Current);
                if (value != null)
                    break;
            }
            if (value == null)
            {
                return TimeUnit.Year;
            }
            // The enumerator still stands on that first date, so it is collected with the rest.
            List<DateTime> dlist = new List<DateTime>();
            do
            {
                value = dateTimePropertyInfo.GetValue(enum2.Current);
                if (value != null)
                {
                    dtime = DateTime.MinValue;
                    DateTime.TryParse(value.ToString(), out dtime);
                    dlist.Add(dtime);
                }
            } while (enum2.MoveNext());
            // With fewer than two collected dates there is no spacing to measure, so Year is used.
            // This writes the field directly and does not set inputDataTimeUnitKnown.
            if (dlist.Count <= 1)
            {
                inputDataTimeUnit = TimeUnit.Year;
                return inputDataTimeUnit;
            }
            // Sorting puts the earliest date first. Adjacent equal tick counts are then counted
            // once, so nuniqueDates is the number of distinct instants.
            dlist.Sort();
            int nuniqueDates = 1;
            for (int i = 1; i < dlist.Count; i++)
            {
                if (dlist[i].Ticks != dlist[i - 1].Ticks)
                {
                    nuniqueDates++;
                }
            }
            // Each candidate is paired by index with its approximate length in days: Month is 30.5
            // days, Quarter 122 and Year 365. Week comes last, so on an exact tie the earlier unit
            // wins, because the comparison below is strict.
            TimeUnit[] candidates = new TimeUnit[]{
                TimeUnit.Second, TimeUnit.Minute, TimeUnit.Hour, TimeUnit.Day, TimeUnit.Month, TimeUnit.Quarter, TimeUnit.Year, TimeUnit.Week
            };
            double[] times = new double[]{
                1.0 / (24.0 * 60 * 60), 1.0 / (24 * 60), 1.0 / 24, 1, 30.5, 122, 365, 7
            };
            TimeUnit bestTimeUnit = TimeUnit.Day;
            // firstDate holds the latest date and lastDate the earliest; the absolute value makes
            // the span positive either way. If every collected date is identical, the division is
            // 0/0, which gives NaN, no metric comparison succeeds, and Day is returned.
            DateTime firstDate = dlist[dlist.Count - 1];
            DateTime lastDate = dlist[0];
            double avgBetweenDates = Math.Abs((firstDate - lastDate).TotalDays / ( nuniqueDates - 1 ) );
            double bestMetric = Double.MaxValue;
            for (int i = 0; i < candidates.Length; i++)
            {
                if (timeContext == null || !timeContext.LevelsAreSetByUser || (candidates[i] & timeContext.Levels) != 0)
                {
                    // p is the ratio between the unit length and the average gap, folded so that
                    // it is at least 1. The unit whose length is closest in proportion to the gap
                    // wins. For weekly data the average gap is 7, so Day scores 7, Month scores
                    // 30.5/7 ≈ 4.36 and Week scores 1, and Week is chosen.
                    double p = times[i] / avgBetweenDates;
                    if (p < 1)
                        p = 1 / p;
                    if (p < bestMetric)
                    {
                        bestMetric = p;
                        bestTimeUnit = candidates[i];
                    }
                }
            }
            inputDataTimeUnit = bestTimeUnit;
            return inputDataTimeUnit;
        }

        public TimeRange GetDataTimeRangeAdustedToTimeUnit(TimeContext timeContext)
        {
            // A table without dates, or without any non-null date, returns null here, and that
            // null is passed on to the caller.
            TimeRange dataTimeRange = GetDataTimeRange();
            if (dataTimeRange == null)
                return dataTimeRange;

            TimeUnit dataTimeUnit = GetInputDataTimeUnit(timeContext);
            DateTime firstDate = dataTimeRange.Start;
            DateTime lastDate = dataTimeRange.End;
            try
            {
                // An end date exactly at midnight is moved forward by one tick before the root
                // node is built from the range.
                if (lastDate.Hour == 0 && lastDate.Minute == 0 && lastDate.Second == 0)
                    lastDate = lastDate.AddTicks(1);
                TimeNode root = TimeNode.CreateRootNode(timeContext, firstDate, lastDate);
                // Start and end are widened to the bounds of the time-unit nodes that contain
                // them. With Month as the unit, a range that starts in mid-month begins at the
                // start of that month's node.
                TimeNode t_start = root.GetNodes(dataTimeUnit, firstDate, firstDate)[0];
                TimeNode t_end = root.GetNodes(dataTimeUnit, lastDate, lastDate)[0];
                return new TimeRange(t_start.Start, t_end.End);
            }
            catch (Exception)
            {
            }
            // Any failure while building nodes is swallowed and reported as an inverted range,
            // from MaxValue to MinValue, rather than as null.
            return new TimeRange(DateTime.MaxValue, DateTime.MinValue);
        }

        /// <summary>
        /// Compute the range of dates that exist in the data. This method actually goes through each coordinate and finds the minimum and maximum.
        /// </summary>
        /// <returns>TimeRange object  aggregating the first and second dates. This value is null if DateTimeColumn is not set or if no data exists.</returns>
        /// <seealso cref="DateTimeColumn" />
        /// <see cref="TimeRange" />
        public TimeRange GetDataTimeRange()
        {
            DateTime minDate = DateTime.MaxValue;
            DateTime maxDate = DateTime.MinValue;
            if (DateTimeColumn != null)
            {
                GenericPropertyInfo dateProperty = DateTimeColumn.PropertyInfo;

                IEnumerator enum2 = this.GetEnumerator();
                while (enum2.MoveNext())
                {
                    object itemValueObject = dateProperty.GetValue(enum2.Current);
                    if (itemValueObject != null)
                    {
                        DateTime itemDate = DateTime.MinValue;
                        // A value that fails to parse becomes DateTime.MinValue and pulls the
                        // minimum down to it.
                        DateTime.TryParse(itemValueObject.ToString(), out itemDate);
                        if (itemDate < minDate)
                            minDate = itemDate;
                        if (itemDate > maxDate)
                            maxDate = itemDate;
                    }
                }
            }
            // If no non-null date was found, the initial max stays below the initial min and null
            // is returned. A single date gives a range whose start equals its end.
            if (!(maxDate < minDate))
                return new TimeRange(minDate, maxDate);
            return null;
        }

        /// <summary>
        /// Builds a KPIVariable object with default values, with the finest level of time hierarchy resolvable from the date column of the data, and having a single category for the name of the column which is indicated by the string parameter to this method.
        /// </summary>
        /// <param name="numericColumnName">Default value column from which the default KPIVariable should be built.</param>
        public KPIVariable GetKPIVariable(string numericColumnName)
        {
            // Reading InputDataTimeUnit triggers detection. Root means there is no date column, so
            // DateTimeColumn.Name below is only reached when a date column exists.
            if (InputDataTimeUnit == TimeUnit.Root)
                throw new Exception("This data table cannot compute KPI '" + numericColumnName + "' because 'InputDataTimeUnit' has not been defined");
            KPIVariableWithDataSourcePerTimeUnit variable = new KPIVariableWithDataSourcePerTimeUnit()
            {
                Id = numericColumnName,
                TimeUnit = InputDataTimeUnit,
                DateFieldName = DateTimeColumn.Name,
                ValueFieldName = numericColumnName
            };
            // The whole table is the data source. The variable reads the date and value columns by
            // field name.
            variable.DataSource = this;
            return variable;
        }

        /// <summary>
        /// Builds a KPIData object with default values, with the finest level of time hierarchy resolvable from the date column of the data, and having a category for every numeric column in the underlying data.
        /// </summary>
        public KPIData GetKPIData()
        {
            KPIData data = new KPIData();
            var columnNames = NumericColumns;
            foreach (GenericTableColumn col in columnNames)
            {
                // Each numeric column becomes one variable keyed by the column's name. Every
                // variable needs a known time unit, so the first GetKPIVariable call throws if
                // none can be found.
                data.Add(col.Name, GetKPIVariable(col.Name));
            }
            return data;
        }

        /// <summary>
        /// Transforms a generic table into a KPIData set, splitting all rows by the values of pivotColumnName. Values are extracted from valueColumnName.
        /// </summary>
        /// <seealso cref="GetKPIData" />
        /// <seealso cref="GetKPIVariable" />
        public KPIData KPIDataByCategory(string valueColumnName, string pivotColumnName)
        {
            if (GetColumnByName(pivotColumnName) == null)
            {
                throw new ExceptionWithContext("Cannot create KPIData by category: category column name '" + pivotColumnName + "' does not exist.", null, this, "Available columns", Columns);
            }
            if (GetColumnByName(valueColumnName) == null)
            {
                throw new ExceptionWithContext("Cannot create KPIData by category: value column name '" + valueColumnName + "' does not exist.", null, this, "Available columns", Columns);
            }
            if (InputDataTimeUnit == TimeUnit.Root)
            {
                throw new ExceptionWithContext("Cannot create KPIData by category: InputDataTimeUnit property is not set.", null, this);
            }
            var kpidict = new Dictionary<string, Collection<object>>();
            GenericPropertyInfo p1 = new GenericPropertyInfo(pivotColumnName);
            GenericPropertyInfo p2 = new GenericPropertyInfo(valueColumnName);
            // Rows are grouped by the string form of their pivot value, so every row needs a
            // non-null pivot cell. For example, rows with pivot values East, West, East give an
            // East group of two rows and a West group of one row.
            foreach (var row in Rows)
            {
                var category = p1.GetValue(row).ToString();
                Collection<object> categoryRows;
                if (!kpidict.TryGetValue(category, out categoryRows))
                {
                    categoryRows = new Collection<object>();
                    kpidict.Add(category, categoryRows);
                }
                categoryRows.Add(row);
            }
            KPIData data = new KPIData();
            foreach (var kvp in kpidict)
            {
                var varDataSource = new KPIVariableWithDataSourcePerTimeUnit();
                varDataSource.DateFieldName = DateTimeColumn.Name;
                varDataSource.ValueFieldName = valueColumnName;
                varDataSource.TimeUnit = InputDataTimeUnit;
                varDataSource.DataSource = kvp.Value;
                // Each category becomes a variable named after the category value, with only that
                // group's rows as its data source. AddVariable returns the KPIData to keep using,
                // so the result is assigned back.
                data = data.AddVariable(varDataSource, kvp.Key);
            }
            return data;
        }


        /// <summary>
        /// The base class only stores rows assigned through the protected setter.
        /// GenericTableFromInternalForm overrides it to use its own field.
        /// </summary>
        public virtual IEnumerable Rows { get; protected set; }

        /// <summary>
        /// A specialization of the general GenericTable class which adds the ability to store internal form objects
        /// directly with no transformation in the base class of GenericTable. 
        /// </summary>
        /// <seealso cref="GenericTable" />
        public class GenericTableFromInternalForm : GenericTable
        {
            /// <seealso cref="IEnumerable" />
            IEnumerable rows;

            /// <summary>
            /// Sets a list of columns on the underlying GenericTable. Internal form is more loosely typed and therefore cannot infer column specifications on its own.
            /// </summary>
            /// <seealso cref="GenericTableColumn" />
            public void SetColumns(Collection<GenericTableColumn> columns)
            {
                // Columns has a protected setter on the base class, which this subclass can call.
                Columns = columns;
            }

            /// <summary>
            /// Sets the list of rows that this table should have.
            /// </summary>
            public void SetRows(IEnumerable rows)
            {
                this.rows = rows;
            }

            /// <seealso cref="IEnumerable" />
            public override IEnumerable Rows
            {
                get
                {
                    return rows;
                }
                protected set
                {
                    rows = value;
                }
            }
        }

        /// <summary>
        /// Does nothing in this class. Subclasses can override it to write their own XML.
        /// </summary>
        public virtual void Serialize(XmlElement parentNode)
        {
        }

        /// <summary>
        /// Serializes the tables into a list of JSON structures
        /// </summary>
        public static List<Dictionary<string, object>> SerializeToJson(IEnumerable<GenericTable> tables)
        {
            var result = new List<Dictionary<string, object>>();
            foreach (var table in tables)
            {
                // Each table becomes a dictionary with Columns, Rows and Name entries. Attributes
                // is added only when it is non-null.
                Dictionary<string, object> jsontable = new Dictionary<string, object>();
                var columns = new List<Dictionary<string, object>>();
                var rows = new List<object[]>();
                result.Add(jsontable);
                jsontable["Columns"] = columns;
                jsontable["Rows"] = rows;
                jsontable["Name"] = table.Id;
                if (table.Attributes != null)
                    jsontable["Attributes"] = table.Attributes;
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    var jsoncol = new Dictionary<string, object>();
                    columns.Add(jsoncol);
                    jsoncol["Name"] = table.Columns[i].Name;
                    // The type is written as the short CLR type name, such as "Double" or
                    // "String", without the namespace.
                    jsoncol["Type"] = table.Columns[i].ValueType.Name;
                }
                foreach (var row in table.Rows)
                {
                    var jsonrow = new object[table.Columns.Count];
                    rows.Add(jsonrow);
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        // Cells are stored in column order, so each row array lines up index for
                        // index with the Columns list.
                        jsonrow[i] = table.Columns[i].GetValue(row);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Serializes the tables into a string
        /// </summary>
        /// <remarks>
        /// Each table is written as its id, the count of columns it writes, a type letter ("N" number, "S" string,
        /// "B" boolean, "T" date) followed by the name for each column, then the cell values of all rows,
        /// and a closing ";".
        /// 
        /// Strings are written as "N" for null, "E" for an empty string, or as length ":" content.
        /// Numbers 0 and 1 are written as "Z" and "U"; other numbers are written as strings.
        /// Booleans are written as "T" or "F".
        /// </remarks>
        /// <seealso cref="Deserialize" />
        public static string Serialize(IEnumerable<GenericTable> tables)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var table in tables)
            {
                SerializeString(table.Id, sb);
                int countAt = sb.Length;
                // types[i] keeps the type code 0 for columns that are not double, string, bool or
                // DateTime. Such a column gets no header entry and is left out of the column count
                // inserted at countAt, and since the switch below has no case for 0, none of its
                // cells are written.
                int[] types = new int[table.Columns.Count];
                string[] typenames = {"", "N", "S", "B", "T" };
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    int type = 0;
                    if (table.Columns[i].ValueType == typeof(Double))
                        type = 1;
                    else if (table.Columns[i].ValueType == typeof(string))
                        type = 2;
                    else if (table.Columns[i].ValueType == typeof(bool))
                        type = 3;
                    else if (table.Columns[i].ValueType == typeof(DateTime))
                        type = 4;
                    else
                        continue;

                    types[i] = type;
                    sb.Append(typenames[type]);
                    SerializeString(table.Columns[i].Name, sb);

                }
                StringBuilder count = new StringBuilder();
                SerializeNumber(types.Count(t => t != 0), count);
                sb.Insert(countAt, count.ToString());
                // Numeric, boolean and date cells are unboxed directly, so they must hold non-null
                // values of exactly double, bool or DateTime. For example, a table "t" with one
                // number column "v" and rows 0 and 2.5 is written as 1:tUN1:vZ3:2.5;.
                foreach (var row in table.Rows)
                {
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        object cell = table.Columns[i].GetValue(row);
                        switch (types[i])
                        {
                            case 1:
                                SerializeNumber((double)cell, sb);
                                break;
                            case 2:
                                SerializeString((string)cell, sb);
                                break;
                            case 3:
                                SerializeBool((bool)cell, sb);
                                break;
                            case 4:
                                SerializeDate((DateTime)cell, sb);
                                break;
                        }
                    }
                }
                sb.Append(";");
            }
            return sb.ToString();
        }

        private static void SerializeString(string s, StringBuilder sb)
        {
            // "N" and "E" cannot be mistaken for a length, because a length always starts with a
            // digit. A string that is literally "N" is written as 1:N.
            if (s == null)
            {
                sb.Append("N");
                return;
            }
            if (s == "")
            {
                sb.Append("E");
                return;
            }
            // The length prefix lets the content hold any characters, including ';' and digits,
            // because the reader takes exactly that many characters after the ':'.
            sb.Append(s.Length);
            sb.Append(":");
            sb.Append(s);
        }
        private static void SerializeNumber(double v, StringBuilder sb)
        {
            if (v == 0.0)
            {
                sb.Append("Z");
                return;
            }
            if (v == 1.0)
            {
                sb.Append("U");
                return;
            }
            // Numbers are written with the current culture's ToString, and Double.Parse reads them
            // back with the current culture, so both sides must use the same culture.
            SerializeString(v.ToString(), sb);
        }
        private static void SerializeBool(bool v, StringBuilder sb)
        {
            sb.Append(v ? "T": "F");
        }
        private static void SerializeDate(DateTime d, StringBuilder sb)
        {
            // DateTime is serialized in the following format:
            // YYYYMMDD[HHMMSS]
            // We omit the time part if it is midnight
            // So, for a date-only value we have 8 bytes (string length = 8)
            // For a date/time value we have 14 bytes (string length = 14)
            if (d.TimeOfDay.TotalDays == 0)
                SerializeString(String.Format("{0:yyyyMMdd}", d), sb);
            else
                SerializeString(String.Format("{0:yyyyMMddHHmmss}", d), sb);
        }

        /// <summary>
        /// See serialize for the reference for the format. 
        /// </summary>
        /// <returns>List of data tables</returns>
        /// <seealso cref="Serialize" />
        public static List<GenericTable> Deserialize(string data)
        {
            var result = new List<GenericTable>();
            // x is a shared cursor that every Deserialize helper moves forward through ref. Each
            // table is read as id, column count, column headers, rows, and then ';'.
            int x = 0;
            while (x < data.Length)
            {
                GenericTable tbl = new GenericTable();
                tbl.Id = DeserializeString(data, ref x);
                int columns = (int)DeserializeNumber(data, ref x);
                // Each column needs at least its one-character type letter, so a count larger than
                // the remaining text, or a negative one, is rejected before arrays are allocated.
                if (columns < 0 || columns > data.Length - x)
                    throw new FormatException("Column count exceeds the serialized data.");
                // A runtime type gets one property per column, and every row becomes an instance
                // of it. Columns read and write cells by property name.
                DynamicType dyn = new DynamicType();
                char[] types = new char[columns];
                Collection<GenericTableColumn> cols = new Collection<GenericTableColumn>();
                for (int i = 0; i < columns; i++)
                {
                    char type = data[x++];
                    Type rt = null;
                    if (type == 'N')
                        rt = typeof(Double);
                    else if (type == 'S')
                        rt = typeof(string);
                    else if (type == 'B')
                        rt = typeof(bool);
                    else if (type == 'T')
                        rt = typeof(DateTime);
                    else
                        continue;

                    string nm = DeserializeString(data, ref x);
                    types[i] = type;
                    GenericTableColumn col = new GenericTableColumn();
                    col.Name = nm;
                    col.ValueType = rt;
                    col.PropertyInfo = new GenericPropertyInfo(nm);
                    cols.Add(col);
                    dyn.AddProperty(nm, rt);
                }
                tbl.Columns = cols;
                Collection<object> rows = new Collection<object>();
                // Rows are read until a ';' appears where a row would begin. If the text ends
                // without ';', indexing past the end throws IndexOutOfRangeException.
                while (data[x] != ';')
                {
                    int rowStart = x;
                    object row = dyn.CreateInstance();
                    for (int i = 0; i < columns; i++)
                    {
                        switch (types[i])
                        {
                            case 'N':
                                cols[i].SetValue(row, DeserializeNumber(data, ref x));
                                break;
                            case 'S':
                                cols[i].SetValue(row, DeserializeString(data, ref x));
                                break;
                            case 'B':
                                cols[i].SetValue(row, DeserializeBool(data, ref x));
                                break;
                            case 'T':
                                cols[i].SetValue(row, DeserializeDate(data, ref x));
                                break;
                        }
                    }
                    // If a row consumes no characters, the loop would never reach ';'. The check
                    // stops that case, for example when no column produced a known type.
                    if (x == rowStart)
                        throw new FormatException("Row contains no serialized values.");
                    rows.Add(row);
                }
                // This steps past the ';' so the next table, if any, starts at x.
                x++;
                tbl.Rows = rows;
                result.Add(tbl);
            }
            return result;
        }
        private static string DeserializeString(string s, ref int x)
        {
            if (s[x] == 'N')
            {
                x++;
                return null;
            }
            if (s[x] == 'E')
            {
                x++;
                return "";
            }
            long m = 0;
            // The length is built one digit at a time. It is checked against the text length after
            // each digit, so a long run of digits cannot overflow before it is rejected.
            while (Char.IsDigit(s[x]))
            {
                m = m * 10 + (s[x++] - '0');
                if (m > s.Length)
                    throw new FormatException("String length exceeds the serialized data.");
            }
            // This skips the single character after the digits, which the writer always sets to
            // ':'. For the input 3:abc, m is 3, x lands on 'a', and "abc" is returned with x just
            // past it.
            x++;
            if (m < 0 || m > s.Length - x)
                throw new FormatException("String length exceeds the serialized data.");
            string res = s.Substring(x, (int)m);
            x += (int)m;
            return res;
        }
        private static double DeserializeNumber(string s, ref int x)
        {
            if (s[x] == 'Z')
            {
                x++;
                return 0;
            }
            if (s[x] == 'U')
            {
                x++;
                return 1;
            }
            // Any other number is stored as a length-prefixed string and parsed with the current
            // culture.
            return Double.Parse(DeserializeString(s, ref x));
        }
        private static bool DeserializeBool(string s, ref int x)
        {
            // Exactly one character is consumed, and any character other than 'T' reads as false.
            return s[x++] == 'T';
        }
        private static DateTime DeserializeDate(string s, ref int x)
        {
            string str = DeserializeString(s, ref x);
            // The fields are read by position. An 8-character value gives midnight, and 14
            // characters add hours, minutes and seconds. Lengths 10 or 12 fill in only some of the
            // time parts.
            var year = int.Parse(str.Substring(0, 4));
            var month = int.Parse(str.Substring(4, 2));
            var day = int.Parse(str.Substring(6, 2));
            var hour = str.Length >= 10 ? int.Parse(str.Substring(8, 2)) : 0;
            var minute = str.Length >= 12 ? int.Parse(str.Substring(10, 2)) : 0;
            var second = str.Length >= 14 ? int.Parse(str.Substring(12, 2)) : 0;

            return new DateTime(year, month, day, hour, minute, second);
        }

        public void ApplyDateTimeAttributes()
        {
            bool dateTimeColumnSet = false;
            bool timeUnitSet = false;
            if (Attributes != null)
            {
                if (Attributes.ContainsKey("datetimecolumn"))
                {
                    // The attribute value is cast directly, so a non-string value throws. A name
                    // that matches no column is ignored.
                    string datetimecolumn = (string)Attributes["datetimecolumn"];
                    if (!string.IsNullOrEmpty(datetimecolumn))
                    {
                        if (Columns.Any(c => c.Name == datetimecolumn))
                        {
                            DateTimeColumnName = datetimecolumn;
                            dateTimeColumnSet = true;
                        }
                    }
                }
                if (Attributes.ContainsKey("timeunit"))
                {
                    TimeUnit timeunit;
                    string tuname = (string)Attributes["timeunit"];
                    if (!string.IsNullOrEmpty(tuname))
                    {
                        // A unit set from the attribute is also marked as set with a time context,
                        // so GetInputDataTimeUnit returns it instead of recomputing it.
                        if (Enum.TryParse(tuname, out timeunit))
                        {
                            InputDataTimeUnit = timeunit;
                            timeUnitSet = true;
                            inputDataTimeUnitSetWithTimeContext = true;
                        }
                    }
                }
            }
            // Without a valid attribute, the name and cached column are cleared, so DateTimeColumn
            // falls back to the first DateTime column.
            if (!dateTimeColumnSet)
            {
                dateTimeColumnName = null;
                dateTimeColumn = null;
            }
            if (!timeUnitSet)
            {
                // Clearing the flag makes the next InputDataTimeUnit read detect the unit from the
                // data again.
                inputDataTimeUnitKnown = false;
            }
        }
    }

    /// <summary>
    /// Pairs a raw row object with its owning table. It also carries a numeric date coordinate that
    /// is used only for sorting.
    /// </summary>
    public class GenericTableRow : IComparable<GenericTableRow>
    {
        /// <summary>
        /// This constructs a row wrapper for an item of the GenericTable. 
        /// </summary>
        internal GenericTableRow(GenericTable table, object item)
        {
            this.table = table;
            this.item = item;
        }

        GenericTable table;
        object item;
        /// <summary>
        /// Set by GenericTable.GenericRows from the row's date cell. It stays 0 when the date is
        /// null or when the row was created elsewhere.
        /// </summary>
        internal double LogicalValue;

        /// <summary>
        /// Returns a value at the specific cell of the underlying row + column location.
        /// </summary>
        /// <seealso cref="GenericTableColumn" />
        public object GetValue(GenericTableColumn column)
        {
            // Cells are read through the column's accessor, so computed and parameter columns are
            // read the same way as stored ones.
            return column.PropertyInfo.GetValue(item);
        }

        /// <summary>
        /// Access back link to the table that owns this row.
        /// </summary>
        /// <value>GenericTable.</value>
        public GenericTable GenericTable
        {
            get { return table; }
        }
        #region IComparable<GenericTableRow> Members

        /// <summary>
        /// Compares two rows by their logical value.
        /// </summary>
        /// <param name="other">object to be compared to.</param>
        /// <returns>number indicating less than, equal, greater than for sorting.</returns>
        public int CompareTo(GenericTableRow other)
        {
            // Rows are ordered only by LogicalValue, so two rows with the same date compare as
            // equal whatever their other cells hold.
            if (LogicalValue < other.LogicalValue)
                return -1;
            if (LogicalValue == other.LogicalValue)
                return 0;
            return 1;
        }

        #endregion
    }
}
