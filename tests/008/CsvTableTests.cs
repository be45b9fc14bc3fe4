/*
 * Reads CSV text into a GenericTable and checks the columns, types and rows that result, how
 * CSVServices picks column types, how the table works out the time unit and range of its date
 * column, and a serialize round trip. Value reads a cell through its column's PropertyInfo,
 * because each row is an object whose properties are the columns.
 */
using System;
using System.Linq;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Data;
using Xunit;

namespace Tests.P008
{
    // CSV text into a GenericTable through CSVServices, and the table's time detection.
    public class CsvTableTests
    {
        /// <summary>
        /// The header has spaces and quotes that are stripped, becoming Date, Region and Sales.
        /// Sales mixes 10.5 and 20 and must still be read as double. The blank line and the
        /// two-field line test how rows are dropped.
        /// </summary>
        private const string Csv =
            "Date, Region ,\"Sales\"\n" +
            "2020-01-01,East,10.5\n" +
            "2020-01-02,West,20\n" +
            "\n" +
            "2020-01-03,East\n" +
            "2020-01-03,East,5\n";

        private static object Value(GenericTable table, object row, string column)
        {
            return table.Columns.Single(c => c.Name == column).PropertyInfo.GetValue(row);
        }

        [Fact]
        public void CsvBecomesTypedRows()
        {
            var table = new GenericTableFromCSV();
            table.Read(Csv);

            var rows = table.Rows.Cast<object>().ToList();
            Assert.Equal(new[] { "Date", "Region", "Sales" }, table.Columns.Select(c => c.Name).ToArray());
            Assert.Equal(typeof(DateTime), table.Columns[0].ValueType);
            Assert.Equal(typeof(string), table.Columns[1].ValueType);
            Assert.Equal(typeof(double), table.Columns[2].ValueType);
            // The blank line and the short line are dropped.
            Assert.Equal(3, rows.Count);
            Assert.Equal(new DateTime(2020, 1, 2), Value(table, rows[1], "Date"));
            Assert.Equal("West", Value(table, rows[1], "Region"));
            Assert.Equal(10.5, Value(table, rows[0], "Sales"));
        }

        [Fact]
        public void ColumnFallsBackToTextBelowTheConfidenceLevel()
        {
            var raw = CSVServices.ReadRawCSVData(new System.IO.StringReader("A,B\n1,x\n2,y\n3,z\nfour,w\n5,v\n"));

            // Type detection works on the data lines that ReadRawCSVData returns as Item2, not on
            // the header.
            Type[] types = CSVServices.DetectTypesInCSV(raw.Item2, 2);

            // Four numbers in five values is exactly 80 %, which is not above the required level.
            Assert.Equal(typeof(string), types[0]);
            // Column B holds only letters, so it is text whatever the level.
            Assert.Equal(typeof(string), types[1]);
        }

        [Fact]
        public void DailyDatesGiveDayUnitAndARangeOfWholeDays()
        {
            var table = new GenericTableFromCSV();
            // Each date carries a different time of day, yet the unit comes out as Day.
            table.Read("Date,Sales\n2020-03-01 10:00,1\n2020-03-02 09:00,2\n2020-03-03 18:30,3\n");
            var ctx = new TimeContext();

            Assert.Equal(TimeUnit.Day, table.GetInputDataTimeUnit(ctx));
            TimeRange range = table.GetDataTimeRangeAdustedToTimeUnit(ctx);
            Assert.Equal(new DateTime(2020, 3, 1), range.Start);
            // The range is rounded out to whole days: it starts at midnight on the first date and
            // ends at midnight on the day after the last one.
            Assert.Equal(new DateTime(2020, 3, 4), range.End);
        }

        [Fact]
        public void FirstDateCountsTowardTheTimeUnit()
        {
            var table = new GenericTableFromCSV();
            table.Read("Date,Sales\n2020-03-01,1\n2020-03-02,2\n");

            // Two dates a day apart: dropping the first would leave one date and give Year.
            Assert.Equal(TimeUnit.Day, table.TryToGetInputDataTimeUnit());
        }

        [Fact]
        public void EmptyCellInANumberColumnHoldsADouble()
        {
            var table = new GenericTableFromCSV();
            table.Read("A,B\n1,x\n,y\n3,z\n");

            // The empty cell in the numeric column A is read as 0.0, not as null.
            Assert.Equal(0.0, Value(table, table.Rows.Cast<object>().ElementAt(1), "A"));
        }

        /// <summary>
        /// Its public properties become the table's columns when it is read through
        /// GenericTableFromIEnumerable.
        /// </summary>
        public class CountedItem
        {
            public int Count { get; set; }
            public string Name { get; set; }
            public double Amount { get; set; }
        }

        [Fact]
        public void SerializedTableWithAnIntegerColumnReadsBack()
        {
            var table = new GenericTableFromIEnumerable(new[] { new CountedItem { Count = 7, Name = "a", Amount = 2.5 } });
            table.Id = "t";

            // Serialize takes an array of tables and Deserialize returns a sequence, so Single
            // expects exactly one table back.
            GenericTable back = GenericTable.Deserialize(GenericTable.Serialize(new[] { table })).Single();

            // The integer column is not written, so the other two come back with their values.
            Assert.Equal(new[] { "Name", "Amount" }, back.Columns.Select(c => c.Name).ToArray());
            object row = back.Rows.Cast<object>().Single();
            Assert.Equal("a", Value(back, row, "Name"));
            Assert.Equal(2.5, Value(back, row, "Amount"));
        }
    }
}
