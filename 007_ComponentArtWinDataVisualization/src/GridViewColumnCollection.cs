/*
 * Holds the grid's columns in order and keeps every column attached to the owning grid. Each
 * collection change walks all items and sets their OwningGrid before the change notification goes
 * out, so listeners already see attached columns. A string indexer finds a column by its effective
 * name.
 */
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    /// <summary>
    /// Represents a collection of column objects arranged in the GridView.
    /// </summary>
    public class GridViewColumnCollection : ObservableCollection<GridViewColumn> {
        /// <summary>
        /// Creates a new instance of this class representing a collection of columns in the given GridView object.
        /// </summary>
        public GridViewColumnCollection(GridView oOwningGrid) {
            _owningGrid = oOwningGrid;
        }

        private GridView _owningGrid;

        /// <summary>
        /// Handles a collection changed event.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
            if (_owningGrid != null) {
                foreach (GridViewColumn oGridViewColumn in Items) {
                    oGridViewColumn.OwningGrid = _owningGrid;
                }
            }
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Finds a GridViewColumn by the name.
        /// </summary>
        public GridViewColumn this[string sColumnName] {
            get {
                // A linear scan returns the first match, so duplicate names resolve to the
                // earliest column and an unknown name gives null. ColumnName includes generated
                // names, so an unnamed third column is found by "Column2".
                foreach (GridViewColumn oColumn in Items) {
                    if (oColumn.ColumnName == sColumnName)
                        return oColumn;
                }
                return null;
            }
        }
    }
}
