/*
 * Orders data items for the grid's in-memory sort using its list of sort rules. For each rule in
 * turn, it extracts one value from each item: by position for list rows, through the column's
 * CalcExpression, or through the column's sort or display binding. The first rule whose values
 * differ decides the order, and if every rule ties the items are equal. Descending rules swap the
 * two values before comparing instead of negating the result.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Windows.Data;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// Compares a series of data items to determine how they should be sorted relative to one another.
    /// </summary>
    internal class GridViewObjectComparer : IComparer<object>
    {
        /// <summary>
        /// A case-insensitive string comparer for the current thread culture, created on first use
        /// and then kept.
        /// </summary>
        IComparer comparer;
        GridViewSortingCollection sortings;

        /// <summary>
        /// Creates a new comparer that compares a series of data items to determine how they should be sorted relative to one another.
        /// </summary>
        /// <param name="arSortings">The sorting rules that should be applied to the comparison.</param>
        public GridViewObjectComparer(GridViewSortingCollection arSortings)
        {

            sortings = arSortings;
        }

        int IComparer<object>.Compare(object x, object y)
        {
            if (sortings == null) return 0;
            foreach (GridViewSorting sorting in sortings)
            {
                GridViewColumn column = sorting.Column;
                object a = null, b = null;

                // List rows are read by position. The default is the column's Index, but a
                // bracketed path on the sort binding (or on the display binding when no sort
                // binding is set) overrides it, so "[2]" reads index 2.
                if (x is IList)
                {
                    int index = column.Index;
                    var c = column as GridViewBoundColumn;
                    if (c != null && c.Binding != null && c.Binding.Path != null)
                    {
                        Binding binding = (c.SortBinding == null) ? c.Binding : c.SortBinding;
                        if (binding.Path.Path.StartsWith("["))
                        {
                            index = int.Parse(binding.Path.Path.Trim(new char[] { '[', ']' }));
                        }
                    }
                    a = (x as IList)[index];
                    b = (y as IList)[index];
                }
                else if (column.CalcExpression != null)
                {
                    a = GridView.EvaluateCalcExpression(column.CalcExpression, x);
                    b = GridView.EvaluateCalcExpression(column.CalcExpression, y);
                }
                else if (column is GridViewBoundColumn && x != null)
                {
                    GridViewBoundColumn boundColumn = column as GridViewBoundColumn;
                    // SortBinding, when set, lets a column sort by a different value than the one
                    // it shows.
                    Binding binding = (boundColumn.SortBinding == null) ? boundColumn.Binding : boundColumn.SortBinding;
                    if (binding != null && binding.Path != null)
                    {
                        a = GridView.GetBindingResult(x, binding);
                        b = GridView.GetBindingResult(y, binding);
                    }
                }
                // Because the values are swapped rather than the result negated, the null handling
                // below applies with the items' roles reversed.
                if (sorting.Direction == SortDirection.Descending)
                {
                    object swap = a;
                    a = b;
                    b = swap;
                }

                int intCompare = 0;
                // A null value sorts before any non-null value, and two nulls tie. Values that are
                // neither strings nor IComparable leave the result at 0, so they tie.
                if (a == null)
                {
                    intCompare = ((b == null) ? 0 : -1);
                }
                else if (a is String)
                {
                    if (comparer == null)
                    {
                        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                        comparer = StringComparer.Create(culture, true);
                    }
                    intCompare = comparer.Compare(a, b);
                }
                else if (a is IComparable)
                {
                    intCompare = (a as IComparable).CompareTo(b);
                }
                if (intCompare != 0) return intCompare;
            }
            return 0;
        }
    }
}
