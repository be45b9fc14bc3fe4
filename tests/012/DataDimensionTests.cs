/*
 * Feeds each dimension the way an axis mapping would: set the axis and culture, start
 * registration, then convert and register every value. The tests check ranges, logical spans,
 * padding, date levels, culture-aware labels and how the micro X axis places a single value.
 */
using System;
using System.Globalization;
using System.Threading;
using ComponentArt.Win.DataVisualization.Charting;
using Xunit;

namespace Tests.P012
{
    // The value dimensions of the chart axes, fed the way an axis mapping feeds them. (They are
    // made directly: CreateDimension also tests for the time hierarchy node, a type that loads
    // PresentationFramework, which Mono lacks.)
    public class DataDimensionTests
    {
        /// <summary>
        /// InitializeValuesRegistration must come before any RegisterValue. Each value goes through
        /// ConvertValue first, so the ints in a call such as (5.0, -2, 9) arrive as the dimension's
        /// own type. The invariant culture keeps the results independent of the machine.
        /// </summary>
        private static T Register<T>(bool isXAxis, params object[] values) where T : DataDimension, new()
        {
            T d = new T() { IsXAxis = isXAxis, CultureInfo = CultureInfo.InvariantCulture };
            d.InitializeValuesRegistration();
            foreach (object v in values)
            {
                d.RegisterValue(d.ConvertValue(v));
            }
            return d;
        }

        [Fact]
        public void Numeric_RangeAndLogicalSpanOnEachAxis()
        {
            DataDimension y = Register<DataDimensionNumeric>(false, 5.0, -2, 9);
            // -2 was passed as an int but comes back as -2.0, showing ConvertValue made it a
            // double.
            Assert.Equal(-2.0, y.MinValue);
            Assert.Equal(9.0, y.MaxValue);
            // On the Y axis a value has no width: its logical minimum and maximum are the value
            // itself.
            Assert.Equal(4.0, y.LogicalMin(4.0));
            Assert.Equal(4.0, y.LogicalMax(4.0));

            // On X each value covers the smallest distance between neighbours, centred on it.
            DataDimension x = Register<DataDimensionNumeric>(true, 1.0, 2.0, 4.0);
            // With neighbours 1 apart, value 2 spans half a step on each side, from 1.5 to 2.5.
            x.SetMinimumLogicalDataPointDistance(1.0);
            Assert.Equal(1.5, x.LogicalMin(2.0));
            Assert.Equal(2.5, x.LogicalMax(2.0));
        }

        [Fact]
        public void Numeric_FlatRangeGetsHeightAndPaddingWidensIt()
        {
            DataDimension y = Register<DataDimensionNumeric>(false, 7.0, 7.0);
            // Both values are 7, so the range has no height; SafeMaxValue with these arguments
            // returns 107.0 instead of a zero span.
            Assert.Equal(107.0, y.SafeMaxValue(0.0, false));
            // Read as minimum 0, maximum 50 and 10 percent, the 50-wide range gets 5 of padding on
            // each side, giving -5 and 55.
            Assert.Equal(-5.0, y.AdjustMinimumWithPaddingPercent(0.0, 50.0, 10));
            Assert.Equal(55.0, y.AdjustMaximumWithPaddingPercent(0.0, 50.0, 10));
        }

        [Fact]
        public void String_CategoriesKeepTheirFirstPlace()
        {
            DataDimensionString d = Register<DataDimensionString>(true, "b", "a", "b", "c");
            // The duplicate b is kept once, at its first place. Order is by first appearance, not
            // sorted, so MinValue is the first category and MaxValue the last.
            Assert.Equal(new[] { "b", "a", "c" }, d.Values);
            Assert.Equal("b", d.MinValue);
            Assert.Equal("c", d.MaxValue);
            // The category at index i spans logical i to i + 1, so a, at index 1, spans 1 to 2.
            Assert.Equal(1.0, d.LogicalMin("a"));
            Assert.Equal(2.0, d.LogicalMax("a"));
            // 2.5 falls inside c's span, 2 to 3; 3.0 is past the last category and maps to null.
            Assert.Equal("c", d.Logical2Data(2.5));
            Assert.Null(d.Logical2Data(3.0));
        }

        [Fact]
        public void DateTime_DataLevelIsTheFinestThatSeparatesNeighbours()
        {
            DataDimensionDateTime d = Register<DataDimensionDateTime>(true,
                new DateTime(2020, 1, 1, 10, 0, 0), new DateTime(2020, 1, 2, 8, 0, 0), new DateTime(2020, 2, 1, 9, 0, 0));
            // Neighbours fall on different days, so Day is the level. Values are cut to that
            // level, which makes the minimum midnight on 1 January.
            Assert.Equal(DateTimeLevel.Day, d.Level);
            Assert.Equal(new DateTime(2020, 1, 1), d.MinValue);
            Assert.Equal(new DateTime(2020, 2, 1), d.MaxValue);
            // Logical values count days from the minimum.
            Assert.Equal(31.0, d.LogicalMin(new DateTime(2020, 2, 1, 9, 0, 0)));
        }

        [Fact]
        public void DateTime_DefaultAnnotationLevelNeedsNoMoreThanTenLabels()
        {
            DataDimensionDateTime d = Register<DataDimensionDateTime>(true, new DateTime(2020, 1, 1), new DateTime(2020, 1, 2));
            // 1 to 8 January needs eight day labels, within ten; 1 January to 1 June fits in six
            // month labels.
            Assert.Equal(DateTimeLevel.Day, d.GetDefaultAnnotationLevel(new DateTime(2020, 1, 1), new DateTime(2020, 1, 8)));
            Assert.Equal(DateTimeLevel.Month, d.GetDefaultAnnotationLevel(new DateTime(2020, 1, 1), new DateTime(2020, 6, 1)));
        }

        [Fact]
        public void DateLabels_TakeMonthNamesFromTheDimensionCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                // With the thread culture invariant, a French month abbreviation can only come
                // from the dimension's CultureInfo; index 1 is February.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                CultureInfo fr = new CultureInfo("fr-FR");
                string february = fr.DateTimeFormat.AbbreviatedMonthNames[1];
                Assert.Contains(february, new DataDimensionDateTime() { CultureInfo = fr }.Format(new DateTime(2020, 2, 1), "y"));
            }
            finally
            {
                // Restores the thread culture even when the assertion fails.
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void MicroXAxis_SingleValueLandsMidAxis()
        {
            // A microchart whose data has one X value: its minimum and maximum are equal.
            XAxisMapping x = new XAxisMapping() { AxisLength = 100, DataMinimum = 3.0, DataMaximum = 3.0 };
            // The data range has zero width; instead of dividing by it, the single value is placed
            // at half the axis length, 50 of 100.
            Assert.Equal(50.0, x.Pixel(3.0));
        }
    }
}
