/*
 * Holds the grid's grouping rules and renders them as a comma-separated list, with each rule
 * written exactly as a sort rule would be, for example "Region ASC, Year DESC". Each rule also
 * keeps a set of (value, context) pairs registered for it. RegisterValue tells the caller whether
 * a pair is new, and ClearValues empties the set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// A collection of grouping rules, used by the grid to determine how it nests its DetailsClient views and their data.
    /// </summary>
    public class GridViewGroupingCollection : Collection<GridViewGrouping>
    {
        /// <summary>
        /// Inicates whether the collection is empty.  An empty collection means the grid will not use grouping to prepare DetailsClient views.
        /// </summary>
        public bool IsEmpty
        {
            get { return Items.Count == 0; }
        }

        /// <summary>
        /// Converts the grouping rules to a grouping statement for a data query against a SQL database.  
        /// </summary>
        /// <returns>A pseudo-sql group by statment, suitable for direct inclusion after an GROUP BY SQL clause.</returns>
        public string ToSqlString()
        {
            // Empty yields an empty string, meaning no grouping.
            if (IsEmpty) return "";
            else
            {
                string str = "";
                for (int i = 0; i < Items.Count; i++)
                {
                    if (i > 0) str += ", ";
                    str += Items[i].ToSqlString();
                }
                return str;
            }
        }
    }

    /// <summary>
    /// A grouping rule used to organize the grid's details views.
    /// </summary>
    public class GridViewGrouping
    {
        /// <summary>
        /// Pairs of group value and context already seen for this rule. Tuple compares its items
        /// with Equals, so two pairs with equal value and equal context count as one entry.
        /// </summary>
        Collection<Tuple<object, object>> values = new Collection<Tuple<object, object>>();
        /// <summary>
        /// Creates a new grouping rule
        /// </summary>
        /// <param name="oColumn">The column on which to sort</param>
        /// <param name="oDirection">The direction of the sort</param>
        public GridViewGrouping(GridViewColumn oColumn, SortDirection oDirection)
        {
            Column = oColumn;
            Direction = oDirection;
        }
        /// <summary>
        /// The column on which to group.
        /// </summary>
        public GridViewColumn Column { get; set; }
        /// <summary>
        /// The direction of the sort used to prepare groups.
        /// </summary>
        public SortDirection Direction { get; set; }

        /// <summary>
        /// The values fed to the details views.  Each value can act as the parent scope of a details view.
        /// </summary>
        internal void ClearValues()
        {
            values.Clear();
        }

        /// <summary>
        /// Stores the pair and returns true the first time it is seen, and returns false for a
        /// duplicate; registering ("East", ctx) twice returns true, then false. Contains scans the
        /// whole collection, so each call takes time linear in the number of pairs.
        /// </summary>
        internal bool RegisterValue(object value, object context)
        {
            Tuple<object, object> tuple = new Tuple<object, object>(value, context);
            if (values.Contains(tuple)) return false;
            values.Add(tuple);
            return true;
        }

        /// <summary>
        /// Converts the grouping rule to an expression suitable for inclusion in an SQL grouping clause
        /// </summary>
        /// <returns>A psuedo-sql sorting statment, suitable for inclusion after an ORDER BY SQL clause or a ranking function's OVER clause.</returns>
        public string ToSqlString()
        {
            // Direction renders as ASC for Ascending and DESC for anything else; a missing column
            // or an empty name gives an empty string.
            if (Column != null && Column.ColumnName != "")
            {
                return Column.ColumnName + " " +  (Direction == SortDirection.Ascending ? "ASC" : "DESC");
            }
            return "";
        }
    }
}
