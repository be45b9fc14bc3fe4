/*
 * Turns the grid's sort rules into an ORDER BY list. Each GridViewSorting renders as its column
 * name followed by ASC or DESC. The collection joins the rules with commas in list order, so Name
 * ascending then Date descending gives "Name ASC, Date DESC". GridViewObjectComparer walks the
 * same list in the same order, so earlier rules take priority there too.
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// A collection of sorting rules, used by the grid to determine how to sort its data.
    /// </summary>
    public class GridViewSortingCollection : Collection<GridViewSorting>
    {
        /// <summary>
        /// Inicates whether the collection is empty.  An empty collection means the grid data will not be sorted.
        /// </summary>
        public bool IsEmpty
        {
            get { return Items.Count == 0; }
        }

        /// <summary>
        /// Converts the sorting rules to an order by clause for a SQL statement.  
        /// </summary>
        /// <returns>A pseudo-sql sorting statment, suitable for direct inclusion after an ORDER BY SQL clause.</returns>
        public string ToSqlString()
        {
            // Empty yields an empty string; the ORDER BY keyword itself is never part of the
            // result.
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
    /// A sorting rule used to sort data in the grid.
    /// </summary>
    public class GridViewSorting
    {
        /// <summary>
        /// Creates a new sorting rule
        /// </summary>
        /// <param name="oColumn">The column on which to sort</param>
        /// <param name="oDirection">The direction of the sort</param>
        public GridViewSorting(GridViewColumn oColumn, SortDirection oDirection)
        {
            Column = oColumn;
            Direction = oDirection;
        }
        /// <summary>
        /// The column on which to sort
        /// </summary>
        public GridViewColumn Column { get; set; }
        /// <summary>
        /// The direction of the sort
        /// </summary>
        public SortDirection Direction { get; set; }

        /// <summary>
        /// Converts the sorting rule to an expression suitable for inclusion in an SQL sorting clause
        /// </summary>
        /// <returns>A psuedo-sql sorting statment, suitable for inclusion after an ORDER BY SQL clause or a ranking function's OVER clause.</returns>
        public string ToSqlString()
        {
            // A rule with no column, or whose column has an empty name, renders as an empty
            // string; any Direction other than Ascending renders as DESC.
            if (Column != null && Column.ColumnName != "")
            {
                return Column.ColumnName + " " + (Direction == SortDirection.Ascending ? "ASC" : "DESC");
            }
            return "";
        }
    }
}
