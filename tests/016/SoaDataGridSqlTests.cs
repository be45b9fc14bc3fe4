/*
 * Checks the SQL text that ToSqlString gives for data grid and combo box filter conditions,
 * sortings and groupings. A single condition becomes a bracketed column, an operator and a
 * literal. Lists join filters with AND and order terms with commas, and compound conditions nest
 * their chains in parentheses. The cases cover each operand, null and empty-array values, quote
 * and bracket doubling, decimals under a comma culture, and sort or group entries without a
 * column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using ComponentArt.SOA.UI;
using Xunit;

namespace Tests.P016
{
    public class SoaDataGridSqlTests
    {
        /// <summary>
        /// Builds a condition on the column "Name" with the given value and operand and returns its
        /// SQL.
        /// </summary>
        static string Sql(object value, SoaDataGridDataConditionOperand operand)
        {
            return new SoaDataGridDataCondition("Name", value, operand).ToSqlString();
        }

        [Fact]
        public void EachOperandGivesItsSqlComparison()
        {
            // Strings are quoted and numbers are not; Contains wraps the value in % and StartsWith
            // appends one.
            Assert.Equal("[Name] = 'a'", Sql("a", SoaDataGridDataConditionOperand.Equals));
            Assert.Equal("[Name] <> 5", Sql(5, SoaDataGridDataConditionOperand.NotEqualTo));
            Assert.Equal("[Name] > 5", Sql(5, SoaDataGridDataConditionOperand.GreaterThan));
            Assert.Equal("[Name] < 5", Sql(5, SoaDataGridDataConditionOperand.LessThan));
            Assert.Equal("[Name] >= 5", Sql(5, SoaDataGridDataConditionOperand.GreaterThanOrEqual));
            Assert.Equal("[Name] <= 5", Sql(5, SoaDataGridDataConditionOperand.LessThanOrEqual));
            Assert.Equal("[Name] LIKE '%b%'", Sql("b", SoaDataGridDataConditionOperand.Contains));
            Assert.Equal("[Name] LIKE 'b%'", Sql("b", SoaDataGridDataConditionOperand.StartsWith));
            // In and NotIn quote every element, numbers included: { 1, "x" } gives ('1','x').
            Assert.Equal("[Name] IN ('1','x')", Sql(new object[] { 1, "x" }, SoaDataGridDataConditionOperand.In));
            Assert.Equal("[Name] NOT IN ('1')", Sql(new object[] { 1 }, SoaDataGridDataConditionOperand.NotIn));
        }

        [Fact]
        public void ADecimalValueIsWrittenWithAPointUnderACommaCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 2.5 would print as "2,5" by default; the expected "2.5" shows the value
            // is formatted without the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("[Name] > 2.5", Sql(2.5, SoaDataGridDataConditionOperand.GreaterThan));
            }
            finally
            {
                // Restored in finally so later tests on this thread keep the original culture even
                // if the assert fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NullBecomesIsNullAndQuotesAndBracketsAreDoubled()
        {
            // Null gives IS NULL or IS NOT NULL, since a comparison with NULL never matches in
            // SQL.
            Assert.Equal("[Name] IS NULL", Sql(null, SoaDataGridDataConditionOperand.Equals));
            Assert.Equal("[Name] IS NOT NULL", Sql(null, SoaDataGridDataConditionOperand.NotEqualTo));
            // The two-argument constructor compares with "="; "]" in a name and "'" in a value are
            // doubled: "a]b" becomes [a]]b] and O'Brien becomes 'O''Brien'.
            Assert.Equal("[a]]b] = 'O''Brien'", new SoaDataGridDataCondition("a]b", "O'Brien").ToSqlString());
        }

        [Fact]
        public void CompoundConditionsChainWithAndOr()
        {
            // Each nested condition is joined to its parent by the parent's CompoundOperator and
            // wrapped in parentheses, giving A OR (B AND C).
            SoaDataGridCompoundDataCondition compound = new SoaDataGridCompoundDataCondition
            {
                DataFieldName = "A", DataFieldValue = 1, Operand = SoaDataGridDataConditionOperand.Equals,
                CompoundOperator = SoaDataGridDataConditionLogicalOperator.Or,
                CompoundCondition = new SoaDataGridCompoundDataCondition
                {
                    DataFieldName = "B", DataFieldValue = 2, Operand = SoaDataGridDataConditionOperand.Equals,
                    CompoundOperator = SoaDataGridDataConditionLogicalOperator.And,
                    CompoundCondition = new SoaDataGridDataCondition("C", 3)
                }
            };
            List<SoaDataGridDataCondition> filters = new List<SoaDataGridDataCondition> { compound, new SoaDataGridDataCondition("D", "x") };
            // A compound condition in a list is parenthesized as a whole before being joined to
            // the next filter with AND.
            Assert.Equal("([A] = 1 OR ([B] = 2 AND [C] = 3)) AND [D] = 'x'", filters.ToSqlString());
            // An empty filter list gives an empty string.
            Assert.Equal("", new List<SoaDataGridDataCondition>().ToSqlString());
        }

        [Fact]
        public void SortingsAndGroupingsBecomeOrderByLists()
        {
            List<SoaDataGridSorting> sortings = new List<SoaDataGridSorting>
            {
                new SoaDataGridSorting(new SoaDataGridColumn("A"), SoaSortDirection.Ascending),
                new SoaDataGridSorting(new SoaDataGridColumn("B"), SoaSortDirection.Descending)
            };
            Assert.Equal("[A] ASC, [B] DESC", sortings.ToSqlString());
            List<SoaDataGridGrouping> groupings = new List<SoaDataGridGrouping> { new SoaDataGridGrouping(new SoaDataGridColumn("G]"), SoaSortDirection.Descending) };
            // The column "G]" is written as [G]]] with its bracket doubled.
            Assert.Equal("[G]]] DESC", groupings.ToSqlString());
            // A sorting whose column name is empty gives no text at all.
            Assert.Equal("", new SoaDataGridSorting(new SoaDataGridColumn(""), SoaSortDirection.Ascending).ToSqlString());
        }

        [Fact]
        public void ArraysWithANullOrNoElementGiveValidSql()
        {
            // A null element is written as a bare NULL inside the list.
            Assert.Equal("[Name] IN ('a',NULL)", Sql(new object[] { "a", null }, SoaDataGridDataConditionOperand.In));
            // An empty In list becomes the always-false 1 = 0, and an empty NotIn list the
            // always-true 1 = 1.
            Assert.Equal("1 = 0", Sql(new object[0], SoaDataGridDataConditionOperand.In));
            Assert.Equal("1 = 1", Sql(new object[0], SoaDataGridDataConditionOperand.NotIn));
            // Combo box conditions follow the same rules for null elements and empty lists.
            Assert.Equal("[Name] IN ('a',NULL)", new SoaComboBoxDataCondition("Name", new object[] { "a", null }, SoaComboBoxDataConditionOperand.In).ToSqlString());
            Assert.Equal("1 = 0", new SoaComboBoxDataCondition("Name", new object[0], SoaComboBoxDataConditionOperand.In).ToSqlString());
        }

        [Fact]
        public void SortingsAndGroupingsWithoutAColumnAreLeftOut()
        {
            List<SoaDataGridSorting> sortings = new List<SoaDataGridSorting>
            {
                new SoaDataGridSorting(),
                new SoaDataGridSorting(new SoaDataGridColumn("A"), SoaSortDirection.Ascending),
                new SoaDataGridSorting(new SoaDataGridColumn(""), SoaSortDirection.Ascending),
                new SoaDataGridSorting(new SoaDataGridColumn("B"), SoaSortDirection.Descending)
            };
            // The sorting without a column and the one with an empty name are skipped, leaving no
            // stray commas.
            Assert.Equal("[A] ASC, [B] DESC", sortings.ToSqlString());
            List<SoaDataGridGrouping> groupings = new List<SoaDataGridGrouping> { new SoaDataGridGrouping(new SoaDataGridColumn("G"), SoaSortDirection.Ascending), new SoaDataGridGrouping() };
            Assert.Equal("[G] ASC", groupings.ToSqlString());
        }
    }
}
