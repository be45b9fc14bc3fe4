/*
 * Checks how the grid's filter, sort and group rules render as filter text in the syntax that
 * DataTable.Select accepts, and the change notifications of its bulk observable collection. Sql is
 * a shorthand that builds one condition on the column Name. The expected strings show the rules:
 * column names in brackets with ']' doubled, text in single quotes with quotes doubled, ints and
 * doubles unquoted with a '.' decimal point, the conditions of a collection joined by AND, and
 * compound conditions wrapped in parentheses.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using ComponentArt.Win.DataVisualization.DataGrids;
using Xunit;

namespace Tests.P007
{
    public class GridViewDataTests
    {
        static string Sql(object value, GridViewDataConditionOperand operand)
        {
            return new GridViewDataCondition("Name", value, operand).ToSqlString();
        }

        [Fact]
        public void FiltersOfTheGridBecomeOneWhereExpression()
        {
            var filters = new GridViewDataConditionCollection();
            filters.Add(new GridViewDataCondition("Name", "Jo", GridViewDataConditionOperand.StartsWith));
            filters.Add(new GridViewDataCondition("Age", 30, GridViewDataConditionOperand.GreaterThan));

            // StartsWith becomes LIKE with a trailing %, and the integer 30 stays unquoted.
            Assert.Equal("[Name] LIKE 'Jo%' AND [Age] > 30", filters.ToSqlString());
        }

        [Fact]
        public void EachOperandGivesItsComparison()
        {
            // The two-argument constructor gives an Equals condition.
            Assert.Equal("[Name] = 'a'", new GridViewDataCondition("Name", "a").ToSqlString());
            Assert.Equal("[Name] <> 5", Sql(5, GridViewDataConditionOperand.NotEqualTo));
            Assert.Equal("[Name] < 2.5", Sql(2.5, GridViewDataConditionOperand.LessThan));
            Assert.Equal("[Name] <= 5", Sql(5, GridViewDataConditionOperand.LessThanOrEqual));
            Assert.Equal("[Name] >= 5", Sql(5, GridViewDataConditionOperand.GreaterThanOrEqual));
            Assert.Equal("[Name] LIKE '%b%'", Sql("b", GridViewDataConditionOperand.Contains));
            // Integers and doubles go unquoted; other numbers are quoted as text.
            Assert.Equal("[Name] = '5'", Sql(5L, GridViewDataConditionOperand.Equals));
            // NotIn throws instead of producing text, while In is rendered.
            Assert.Throws<NotImplementedException>(() => Sql(new object[] { 1 }, GridViewDataConditionOperand.NotIn));
        }

        [Fact]
        public void NumbersKeepTheirDecimalPointUnderAnyCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // German formatting uses a comma as the decimal separator, so the expected "2.5" shows
            // that numbers are not written with the current culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("[Name] < 2.5", Sql(2.5, GridViewDataConditionOperand.LessThan));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NullValuesUseIsNullOnlyForEquality()
        {
            // Only Equals and NotEqualTo turn null into IS NULL and IS NOT NULL; other operands
            // write NULL as a literal, and Contains wraps an empty text in '%%'.
            Assert.Equal("[Name] IS NULL", Sql(null, GridViewDataConditionOperand.Equals));
            Assert.Equal("[Name] IS NOT NULL", Sql(null, GridViewDataConditionOperand.NotEqualTo));
            Assert.Equal("[Name] > NULL", Sql(null, GridViewDataConditionOperand.GreaterThan));
            Assert.Equal("[Name] LIKE '%%'", Sql(null, GridViewDataConditionOperand.Contains));
        }

        [Fact]
        public void QuotesInNamesAndValuesAreDoubled()
        {
            // Inside the brackets ']' is doubled to ']]', and inside the quotes an apostrophe is
            // doubled, as the filter syntax requires.
            Assert.Equal("[a]]b] = 'O''Brien'", new GridViewDataCondition("a]b", "O'Brien").ToSqlString());
            Assert.Equal("[Name] LIKE 'O''B%'", Sql("O'B", GridViewDataConditionOperand.StartsWith));
            // A null column name gives empty brackets.
            Assert.Equal("[] = 1", new GridViewDataCondition(null, 1).ToSqlString());
        }

        [Fact]
        public void InTakesAQuotedListFromAnArray()
        {
            // Every element of the array is quoted, even the number 3, unlike a single numeric
            // value; an empty array gives empty parentheses.
            Assert.Equal("[Name] IN ('a','O''Neil','3')", Sql(new object[] { "a", "O'Neil", 3 }, GridViewDataConditionOperand.In));
            Assert.Equal("[Name] IN ()", Sql(new object[0], GridViewDataConditionOperand.In));
        }

        [Fact]
        public void CompoundConditionsJoinWithTheirOperator()
        {
            var and = new GridViewCompoundDataCondition("A", 1)
            {
                CompoundOperator = GridViewDataConditionLogicalOperator.And,
                CompoundCondition = new GridViewDataCondition("B", 2),
            };
            var or = new GridViewCompoundDataCondition("C", 3)
            {
                CompoundOperator = GridViewDataConditionLogicalOperator.Or,
                CompoundCondition = and,
            };

            // A compound renders its own comparison, then its operator, then the nested condition,
            // all in parentheses; a nested compound adds its own pair, and without a nested
            // condition no parentheses are added.
            Assert.Equal("([A] = 1 AND [B] = 2)", and.ToSqlString());
            Assert.Equal("([C] = 3 OR ([A] = 1 AND [B] = 2))", or.ToSqlString());
            Assert.Equal("[D] = 4", new GridViewCompoundDataCondition("D", 4).ToSqlString());
        }

        [Fact]
        public void CompoundBesideAnotherFilterSelectsTheClientModeRows()
        {
            var filters = new GridViewDataConditionCollection();
            filters.Add(new GridViewCompoundDataCondition("City", "London")
            {
                CompoundOperator = GridViewDataConditionLogicalOperator.Or,
                CompoundCondition = new GridViewDataCondition("City", "Paris"),
            });
            filters.Add(new GridViewDataCondition("Salary", 70, GridViewDataConditionOperand.GreaterThan));

            var table = new DataTable();
            table.Columns.Add("Name"); table.Columns.Add("City"); table.Columns.Add("Salary", typeof(int));
            table.Rows.Add("Ann", "London", 80); table.Rows.Add("Bob", "London", 60);
            table.Rows.Add("Cy", "Paris", 90); table.Rows.Add("Di", "Rome", 95);

            // The filter reads "(City London OR City Paris) AND Salary > 70": Ann (London, 80) and
            // Cy (Paris, 90) pass, Bob fails on salary and Di on city, so 2 rows. The parentheses
            // keep the OR inside the AND.
            Assert.Equal(2, table.Select(filters.ToSqlString()).Length);
        }

        [Fact]
        public void EmptyRuleCollectionsRenderAsNeutralSql()
        {
            Assert.True(new GridViewDataConditionCollection().IsEmpty);
            // An empty filter collection renders as "1", while empty sort and group collections
            // render as empty text.
            Assert.Equal("1", new GridViewDataConditionCollection().ToSqlString());
            Assert.Equal("", new GridViewSortingCollection().ToSqlString());
            Assert.Equal("", new GridViewGroupingCollection().ToSqlString());
        }

        [Fact]
        public void BulkChangesRaiseASingleReset()
        {
            // AddRange raises one Reset for the whole range instead of one Add per item.
            var items = new GridViewBulkObservableCollection<int>();
            var events = new List<NotifyCollectionChangedAction>();
            items.CollectionChanged += (s, e) => events.Add(e.Action);

            items.AddRange(new[] { 1, 2, 3 });
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(events));

            events.Clear();
            // Adding nothing and a BeginUpdate/EndUpdate pair with no change in between raise no
            // event.
            items.AddRange(new int[0]);
            items.BeginUpdate();
            items.EndUpdate();
            Assert.Empty(events);

            // RemoveRange also raises a single Reset, while a plain Add still raises Add; the list
            // is left with 2 and 4.
            items.RemoveRange(new[] { 1, 3 });
            items.Add(4);
            Assert.Equal("Reset,Add", string.Join(",", events));
            Assert.Equal(new[] { 2, 4 }, items);
        }
    }
}
