/*
 * Checks the time model. Each level in a TimeContext's LevelMap cuts a date range into nodes
 * aligned to its unit, and nodes climb through the enabled levels up to the root. Equal nodes
 * compare and hash alike, and unit masks, ranges, labels and time-dependent variables over CSV
 * tables behave as asserted. Each test builds its own context, whose culture decides where weeks
 * begin and how labels read.
 */
using System;
using System.Globalization;
using System.Linq;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Data;
using Xunit;

namespace Tests.P008
{
    // Part 008's time model: levels, nodes, parents and the unit converter.
    public class TimeModelTests
    {
        /// <summary>
        /// Each call returns a fresh context, so a test that changes Levels leaves the others
        /// unaffected.
        /// </summary>
        private static TimeContext Context(string culture)
        {
            return new TimeContext() { Culture = new CultureInfo(culture) };
        }

        [Fact]
        public void MonthNodesRunFromTheNodeHoldingStartAndEndIsExclusive()
        {
            var ctx = Context("en-US");
            // A start on 15 January still yields the whole January node. The end, 1 April, is
            // exclusive, so April is left out and there are three nodes.
            TimeNode[] nodes = ctx.LevelMap[TimeUnit.Month].GetNodes(ctx, new DateTime(2020, 1, 15), new DateTime(2020, 4, 1));

            Assert.Equal(new[] { 1, 2, 3 }, nodes.Select(n => n.Start.Month).ToArray());
            Assert.Equal(new DateTime(2020, 1, 1), nodes[0].Start);
            Assert.Equal(new DateTime(2020, 4, 1), nodes[2].End);
            Assert.All(nodes, n => Assert.Equal(TimeUnit.Month, n.TimeUnit));
        }

        [Fact]
        public void EqualBoundsGiveTheSingleNodeHoldingThatInstant()
        {
            var ctx = Context("en-US");
            var instant = new DateTime(2021, 8, 20, 13, 45, 10);

            // When start equals end, each level returns exactly one node, the one containing the
            // instant; Single fails otherwise.
            TimeNode quarter = ctx.LevelMap[TimeUnit.Quarter].GetNodes(ctx, instant, instant).Single();
            TimeNode hour = ctx.LevelMap[TimeUnit.Hour].GetNodes(ctx, instant, instant).Single();
            TimeNode root = ctx.LevelMap[TimeUnit.Root].GetNodes(ctx, instant, instant).Single();

            // 13:45 on 20 August 2021 lies in Q3, from 1 July to 1 October, and in the hour from
            // 13:00 to 14:00.
            Assert.Equal(new DateTime(2021, 7, 1), quarter.Start);
            Assert.Equal(new DateTime(2021, 10, 1), quarter.End);
            Assert.Equal(new DateTime(2021, 8, 20, 13, 0, 0), hour.Start);
            Assert.Equal(new DateTime(2021, 8, 20, 14, 0, 0), hour.End);
            Assert.True(root.Start <= instant && instant < root.End);
        }

        [Theory]
        [InlineData("en-US", DayOfWeek.Sunday)]
        [InlineData("de-DE", DayOfWeek.Monday)]
        public void WeeksStartOnTheCulturesFirstDay(string culture, DayOfWeek firstDay)
        {
            var ctx = Context(culture);
            // 1 January 2020 is a Wednesday, so the first week starts before it. That is Sunday 29
            // December for en-US and Monday 30 December for de-DE.
            TimeNode[] weeks = ctx.LevelMap[TimeUnit.Week].GetNodes(ctx, new DateTime(2020, 1, 1), new DateTime(2020, 1, 20));

            Assert.All(weeks, w => Assert.Equal(firstDay, w.Start.DayOfWeek));
            // Every week spans exactly seven days.
            Assert.All(weeks, w => Assert.Equal(7, (w.End - w.Start).Days));
            Assert.True(weeks[0].Start <= new DateTime(2020, 1, 1));
        }

        [Fact]
        public void ParentsFollowTheEnabledLevelsUpToTheRoot()
        {
            var ctx = Context("en-US");
            // Week is not in Levels, so the chain skips it and a day's parent is its month.
            ctx.Levels = TimeUnit.Year | TimeUnit.Quarter | TimeUnit.Month;
            // The Day level still yields nodes, even though Day is not in Levels.
            TimeNode day = ctx.LevelMap[TimeUnit.Day].GetNodes(ctx, new DateTime(2020, 5, 17), new DateTime(2020, 5, 17))[0];

            TimeNode month = day.GetParentNode();
            TimeNode quarter = month.GetParentNode();
            TimeNode year = quarter.GetParentNode();
            TimeNode root = year.GetParentNode();

            Assert.Equal(TimeUnit.Month, month.TimeUnit);
            Assert.Equal(new DateTime(2020, 5, 1), month.Start);
            Assert.Equal(TimeUnit.Quarter, quarter.TimeUnit);
            // 17 May 2020 lies in May, whose quarter begins on 1 April.
            Assert.Equal(new DateTime(2020, 4, 1), quarter.Start);
            Assert.Equal(TimeUnit.Year, year.TimeUnit);
            Assert.Equal(TimeUnit.Root, root.TimeUnit);
            // The root has no parent, which ends the walk.
            Assert.Null(root.GetParentNode());
            // Assigning Levels also sets LevelsAreSetByUser.
            Assert.True(ctx.LevelsAreSetByUser);
        }

        [Fact]
        public void NodesReachedTwiceAreEqual()
        {
            var ctx = Context("en-US");
            // Thursday 30 January and Saturday 1 February 2020 both lie in the en-US week from
            // Sunday 26 January to 2 February, though separate calls reach them.
            TimeNode a = ctx.LevelMap[TimeUnit.Week].GetNodes(ctx, new DateTime(2020, 1, 30), new DateTime(2020, 1, 30))[0];
            TimeNode b = ctx.LevelMap[TimeUnit.Week].GetNodes(ctx, new DateTime(2020, 2, 1), new DateTime(2020, 2, 1))[0];
            TimeNode day = ctx.LevelMap[TimeUnit.Day].GetNodes(ctx, a.Start, a.Start)[0];

            Assert.Equal(a, b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            // The day node starts at the same instant as the week yet is not equal to it, so
            // equality takes the unit into account.
            Assert.NotEqual(a, day);
        }

        [Fact]
        public void LevelMapListsRootThenUnitsFromCoarsestToFinest()
        {
            var keys = new TimeContext().LevelMap.Keys.ToArray();

            Assert.Equal(TimeUnit.Root, keys[0]);
            // The order is fixed: Root comes first, then the units from coarsest to finest, ending
            // with Microsecond.
            Assert.Equal(new[] { TimeUnit.Decade, TimeUnit.Year, TimeUnit.Quarter, TimeUnit.Month }, keys.Skip(1).Take(4).ToArray());
            Assert.Equal(TimeUnit.Microsecond, keys.Last());
        }

        [Fact]
        public void UnitMaskConvertsToCommaSeparatedNamesAndBack()
        {
            var converter = new TimeUnitTypeConverter();
            TimeUnit levels = TimeUnit.Day | TimeUnit.Year | TimeUnit.Month;

            // Names come out coarsest first, whatever order the flags were combined in.
            string text = (string)converter.ConvertTo(null, CultureInfo.InvariantCulture, levels, typeof(string));

            Assert.Equal("Year,Month,Day", text);
            // Reading the text back accepts spaces after commas and a lower-case name.
            Assert.Equal(levels, converter.ConvertFrom(null, CultureInfo.InvariantCulture, "Year, month,Day"));
            // A single name gives just that one flag.
            Assert.Equal(TimeUnit.Month, converter.ConvertFrom(null, CultureInfo.InvariantCulture, text.Split(',')[1]));
        }

        [Fact]
        public void TimeRangeSplitsIntoUnitRangesAndUndefinedGivesNone()
        {
            var range = new TimeRange(new DateTime(2020, 1, 1), new DateTime(2020, 1, 4));

            // The range splits into three one-day ranges, for 1, 2 and 3 January; the last ends at
            // the exclusive 4 January.
            var days = range.GetTimeRanges(TimeUnit.Day, null).ToList();

            Assert.Equal(3, days.Count);
            Assert.Equal(new DateTime(2020, 1, 3), days[2].Start);
            Assert.Equal(new DateTime(2020, 1, 4), days[2].End);
            // Undefined gives no ranges rather than throwing.
            Assert.Empty(range.GetTimeRanges(TimeUnit.Undefined, null));
        }

        [Fact]
        public void FormattingSchemasGiveQuarterAndMonthLabels()
        {
            var ctx = Context("en-US");
            TimeNode quarter = ctx.LevelMap[TimeUnit.Quarter].GetNodes(ctx, new DateTime(2020, 8, 1), new DateTime(2020, 8, 1))[0];
            TimeNode month = ctx.LevelMap[TimeUnit.Month].GetNodes(ctx, new DateTime(2020, 8, 1), new DateTime(2020, 8, 1))[0];

            // With true, Quarter gives two schemas: a label with the year and a shorter one. With
            // false, Month gives one schema, the full month name and year. 1 August 2020 lies in
            // Q3.
            var lastLevel = TimeNodeFormatter.GetSchemas(TimeUnit.Quarter, true);
            var innerLevel = TimeNodeFormatter.GetSchemas(TimeUnit.Month, false);

            Assert.Equal(new[] { "Q3 2020", "Q3" }, lastLevel.Select(s => s.Format(quarter)).ToArray());
            Assert.Equal(new[] { "August 2020" }, innerLevel.Select(s => s.Format(month)).ToArray());
        }

        [Fact]
        public void RangeAsComparerHashesTheRangeItIsGiven()
        {
            var range = new TimeRange(new DateTime(2020, 1, 1), new DateTime(2020, 2, 1));

            // Called as a comparer, an empty range hashes its argument, so the result matches the
            // argument's own GetHashCode.
            Assert.Equal(range.GetHashCode(), new TimeRange().GetHashCode(range));
        }

        [Fact]
        public void RangeEndingAtTheLastDateFormats()
        {
            var range = new TimeRange(new DateTime(2020, 1, 1), DateTime.MaxValue);

            // An end at DateTime.MaxValue formats as its own date, Dec 31, 9999.
            Assert.Equal("Jan 1, 2020 - Dec 31, 9999", range.ToString(false, CultureInfo.InvariantCulture, Context("en-US")));
        }

        [Fact]
        public void CompositeTakesAVariableAddedAfterItWasRead()
        {
            var table = new GenericTableFromCSV();
            // The header row names the columns, and both data rows fall inside the range from 1 to
            // 3 March.
            table.Read("Date,Sales,Units\n2020-03-01,1,4\n2020-03-02,2,5\n");
            var ctx = Context("en-US");
            var range = new TimeRange(new DateTime(2020, 3, 1), new DateTime(2020, 3, 3));
            var composite = new TimeDependentCompositeVariable();
            composite.Add(new TimeDependentVariableFromGenericTable(table, "Sales", ctx));
            // Reading the composite before the second Add is the point of this test: the variable
            // added later must still be counted.
            composite.GetValueForRange(range);

            composite.Add(new TimeDependentVariableFromGenericTable(table, "Units", ctx));

            // Units from the two rows add up to 4 + 5 = 9.
            Assert.Equal(9.0, new GenericPropertyInfo("Units").GetValue(composite.GetValueForRange(range)));
        }

        [Fact]
        public void ClosestLeftItemIsTheLatestRowAtOrBeforeTheTime()
        {
            var table = new GenericTableFromCSV();
            // The rows are unevenly spaced, and the first gap spans two months.
            table.Read("Date,Sales\n2019-12-01 00:00,1\n2020-02-03 00:00,2\n2020-03-02 12:00,3\n2020-03-05 12:00,4\n");
            var root = new TimeDependentDataSetRoot(table);
            Func<DateTime, DateTime> closest = t => root.GetClosestLeftItem(t).Date;

            Assert.Equal(new DateTime(2019, 12, 1), closest(new DateTime(2020, 1, 20)));
            // The 2 March row is at 12:00, later than 09:00, so the answer falls back to the 3
            // February row.
            Assert.Equal(new DateTime(2020, 2, 3), closest(new DateTime(2020, 3, 2, 9, 0, 0)));
            Assert.Equal(new DateTime(2020, 3, 2, 12, 0, 0), closest(new DateTime(2020, 3, 5, 9, 0, 0)));
            // A time that falls between rows gives the earlier row.
            Assert.Equal(new DateTime(2020, 3, 2, 12, 0, 0), closest(new DateTime(2020, 3, 4)));
        }
    }
}
