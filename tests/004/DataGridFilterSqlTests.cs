/*
 * Runs the grid's filter collections through ToSqlString and DataTable.Select, so a condition
 * counts as right when ADO.NET's own expression parser picks the expected rows.
 */
extern alias datagrid;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;
using G = datagrid::ComponentArt.Silverlight.UI.Data;

namespace Tests.P004
{
    public class DataGridFilterSqlTests
    {
        [Fact]
        public void SearchChainBesideAColumnFilterSelectsTheClientModeRows()
        {
            // As Search builds it: one Contains per searchable column, chained with Or.
            var search = new G.DataGridCompoundDataCondition("Name", "o", G.DataGridDataConditionOperand.Contains)
            {
                CompoundOperator = G.DataGridDataConditionLogicalOperator.Or,
                CompoundCondition = new G.DataGridCompoundDataCondition("City", "o", G.DataGridDataConditionOperand.Contains)
            };
            // The search chain and the salary condition must both hold: Ann (London, 80) and Di
            // (Rome, 95) pass, Bob fails on 60, and Cy has no o in his name or in Paris.
            var filters = new G.DataGridDataConditionCollection { search, new G.DataGridDataCondition("Salary", 70, G.DataGridDataConditionOperand.GreaterThan) };

            var table = new DataTable();
            table.Columns.Add("Name"); table.Columns.Add("City"); table.Columns.Add("Salary", typeof(int));
            table.Rows.Add("Ann", "London", 80); table.Rows.Add("Bob", "London", 60);
            table.Rows.Add("Cy", "Paris", 90); table.Rows.Add("Di", "Rome", 95);

            Assert.Equal(new[] { "Ann", "Di" }, table.Select(filters.ToSqlString()).Select(r => (string)r["Name"]));
        }

        [Fact]
        public void ADecimalFilterValueSelectsTheRowsUnderACommaCulture()
        {
            var filters = new G.DataGridDataConditionCollection { new G.DataGridDataCondition("Rate", 1.5, G.DataGridDataConditionOperand.GreaterThan) };
            var table = new DataTable();
            table.Columns.Add("Name"); table.Columns.Add("Rate", typeof(double));
            table.Rows.Add("Ann", 1.25); table.Rows.Add("Bob", 2.5);

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under German formatting 1.5 prints as 1,5, which the expression parser does not read
            // as a decimal, so only culture-invariant output selects Bob (2.5) and leaves out Ann
            // (1.25).
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] { "Bob" }, table.Select(filters.ToSqlString()).Select(r => (string)r["Name"]));
            }
            finally
            {
                // The culture belongs to the thread, so it is put back even when the assertion
                // fails, leaving later tests on this thread unaffected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
