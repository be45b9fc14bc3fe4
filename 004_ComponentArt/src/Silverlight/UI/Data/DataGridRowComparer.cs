/*
 * Compares two grid rows by their cell values at each sort column's Index. Sortings are tried in
 * order and the first non-zero result decides. Descending order is produced by swapping the
 * values, so a null, which sorts first in ascending order, sorts last in descending order. Strings
 * are compared case-insensitively under the current thread culture.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Threading;
using System.Collections;

namespace ComponentArt.Silverlight.UI.Data
{
    class DataGridRowComparer : IComparer<DataGridRow>
    {
        private IComparer comparer;
        DataGridSortingCollection sortings;

        public DataGridRowComparer(DataGridSortingCollection arSortings)
        {
            this.sortings = arSortings;
        }

        int IComparer<DataGridRow>.Compare(DataGridRow x, DataGridRow y)
        {
            foreach (DataGridSorting sorting in sortings)
            {
                // Every sort column is used, bound or not, and its Index must be a valid cell
                // position in both rows.
                object value1 = x.Cells[sorting.Column.Index].Value;
                object value2 = y.Cells[sorting.Column.Index].Value;

                if (sorting.Direction == SortDirection.Descending)
                {
                    object tValue = value1;
                    value1 = value2;
                    value2 = tValue;
                }
               
                int result = 0;

                if (value1 == null)
                {
                    if (value2 == null)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = -1;
                    }
                }
                else if (value1 is string)
                {
                    // The comparer is built on first use and reused for the lifetime of this
                    // instance.
                    if (this.comparer == null)
                    {
                        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                        this.comparer = StringComparer.Create(culture, true);
                    }
                    result = this.comparer.Compare(value1, value2);
                }
                else if (value1 is IComparable)
                {
                    // An IComparable may throw when value2 is of a different type, e.g. an int
                    // compared with a string; non-comparable values give 0.
                    result = ((IComparable)value1).CompareTo(value2);
                }
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }
    }
}
