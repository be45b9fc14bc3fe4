/*
 * Compares two data objects for multi-column sorting, reading through reflection the property
 * named by each bound sort column's binding path. Sortings are tried in order and the first
 * non-zero result wins, so later sortings only break ties. Descending order is produced by
 * swapping the two values before comparing. In ascending order a null sorts before a non-null
 * value, and strings use a case-insensitive comparer for the current thread culture.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Globalization;
using System.Threading;
using System.Collections;

namespace ComponentArt.Silverlight.UI.Data
{
    class DataGridObjectComparer : IComparer<object>
    {
        /// <summary>
        /// Created on the first string comparison and then kept, so a culture change after that has
        /// no effect on this instance.
        /// </summary>
        private IComparer comparer;
        DataGridSortingCollection sortings;

        public DataGridObjectComparer(DataGridSortingCollection arSortings)
        {
            this.sortings = arSortings;
        }


        int IComparer<object>.Compare(object x, object y)
        {

            foreach (DataGridSorting sorting in sortings)
            {
                // Sortings on columns that are not bound columns are skipped.
                if (sorting.Column is DataGridBoundColumn)
                {
                    string propertyName = (sorting.Column as DataGridBoundColumn).Binding.Path.Path;
                    // The property is found on x's type and read from both objects, so y must
                    // expose the same property.
                    PropertyInfo propInfo = x.GetType().GetProperty(propertyName);
                    object value1 = propInfo.GetValue(x, null);
                    object value2 = propInfo.GetValue(y, null);
                    if (sorting.Direction == SortDirection.Descending)
                    {
                        object tValue = value1;
                        value1 = value2;
                        value2 = tValue;
                    }
                    int result = 0;
                    // E.g. ascending, null against 5 gives -1; with Descending the swap comes
                    // first, so the null then sorts after 5.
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
                        if (this.comparer == null)
                        {
                            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                            this.comparer = StringComparer.Create(culture, true);
                        }
                        result = this.comparer.Compare(value1, value2);
                    }
                    else if (value1 is IComparable)
                    {
                        // Values that are neither strings nor IComparable leave the result at 0,
                        // deferring to the next sorting.
                        result = ((IComparable)value1).CompareTo(value2);
                    }
                    if (result != 0)
                    {
                        return result;
                    }
                }
            }
            return 0;
        }
    }
}
