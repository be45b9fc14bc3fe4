/*
 * Checks how KPI variables turn time ranges into values: a data-source variable sums a field's
 * records per day, a constant-per-unit variable spreads its value over the whole and partial units
 * a range covers, and KPIData keeps its TimeContext when a variable is added. DailySales builds
 * the shared data: four records on three days, with two on the second day so that grouping by day
 * shows in the sums.
 */
using System;
using System.Linq;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Data;
using Xunit;

namespace Tests.P008
{
    // KPI values over time ranges.
    public class KpiTests
    {
        private class Sale
        {
            public DateTime Date { get; set; }
            public double Amount { get; set; }
        }

        /// <summary>
        /// Each call builds a fresh variable, so no test sees another's state. The two 2 January
        /// records, at 12:00 and 15:00, fall into the same day.
        /// </summary>
        private static KPIVariableWithDataSourcePerTimeUnit DailySales()
        {
            return new KPIVariableWithDataSourcePerTimeUnit()
            {
                DateFieldName = "Date",
                ValueFieldName = "Amount",
                TimeUnit = TimeUnit.Day,
                DataSource = new[]
                {
                    new Sale { Date = new DateTime(2020, 1, 1, 9, 0, 0), Amount = 10 },
                    new Sale { Date = new DateTime(2020, 1, 2, 12, 0, 0), Amount = 20 },
                    new Sale { Date = new DateTime(2020, 1, 2, 15, 0, 0), Amount = 5 },
                    new Sale { Date = new DateTime(2020, 1, 3), Amount = 30 },
                }
            };
        }

        [Fact]
        public void ValueOverARangeSumsItsDays()
        {
            var kpi = DailySales();

            // The range from 2 to 4 January covers 2 January (20 + 5) and 3 January (30), giving
            // 55, because the end is exclusive. The overload that takes two dates also counts 1
            // January's 10, giving 65.
            Assert.Equal(55, kpi.GetValueForRange(new TimeRange(new DateTime(2020, 1, 2), new DateTime(2020, 1, 4))));
            Assert.Equal(65, kpi.GetValueForRange(new DateTime(2020, 1, 1), new DateTime(2020, 1, 4)));
        }

        [Fact]
        public void ValuesInRangeComeOnePerDay()
        {
            var items = DailySales().GetValuesInRange(new DateTime(2020, 1, 1), new DateTime(2020, 1, 4), TimeUnit.Day).ToList();

            // There are three items, one each for 1, 2 and 3 January; 4 January is the exclusive
            // end.
            Assert.Equal(3, items.Count);
        }

        [Fact]
        public void ConstantPerUnitSpreadsOverPartialUnitsAndErrorDisablesIt()
        {
            var perMonth = new KPIVariableConstantPerTimeUnit() { Value = 10, TimeUnit = TimeUnit.Month };
            var disabled = new KPIVariableConstantPerTimeUnit() { Value = 10, TimeUnit = TimeUnit.Error };

            // January to April is three whole months, so 3 × 10. From 1 to 16 April is 15 of
            // April's 30 days, so half of 10. The six-digit precision allows for rounding in these
            // fractions.
            Assert.Equal(30, perMonth.GetValueForRange(new DateTime(2020, 1, 1), new DateTime(2020, 4, 1)), 6);
            Assert.Equal(5, perMonth.GetValueForRange(new DateTime(2020, 4, 1), new DateTime(2020, 4, 16)), 6);
            // TimeUnit.Error gives 0, whatever the range.
            Assert.Equal(0, disabled.GetValueForRange(new DateTime(2020, 1, 1), new DateTime(2020, 4, 1)));
        }

        [Fact]
        public void ConstantPerMonthGivesEveryMonthOfASeries()
        {
            var perMonth = new KPIVariableConstantPerTimeUnit() { Value = 10, TimeUnit = TimeUnit.Month };

            var items = perMonth.GetValuesInRange(new DateTime(2020, 1, 1), new DateTime(2020, 4, 1), TimeUnit.Month).ToList();

            // Each month's value is rounded to six places, so tiny floating-point differences do
            // not fail the test.
            Assert.Equal(new double[] { 10, 10, 10 }, items.Select(i => Math.Round(i.Value, 6)).ToArray());
        }

        [Fact]
        public void AddedVariableKeepsTheDataTimeContext()
        {
            var ctx = new TimeContext();

            KPIData data = new KPIData() { TimeContext = ctx }.AddVariable(DailySales(), "Sales");

            // Assert.Same requires the very same TimeContext instance, not an equal copy.
            Assert.Same(ctx, data.TimeContext);
        }
    }
}
