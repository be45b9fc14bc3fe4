/*
 * Binds a column to a data path. Setting Binding also renames the column after the binding's path,
 * and SortBinding holds a separate binding for sorting.
 */
using System.Windows.Data;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewBoundColumn : GridViewColumn {

        private Binding _binding = new Binding();

        /// <summary>
        /// Gets or sets the binding object that defines the bindings for the column.
        /// </summary>
        public Binding Binding {
            get { return _binding; }
            set {
                _binding = value;
                // For example, Path "Customer.Name" gives ColumnName "Customer.Name". A null
                // binding or path clears the name, so ColumnName falls back to the generated
                // "ColumnN" form. The initial Binding skips this setter, so the name starts unset.
                if (_binding != null && _binding.Path != null) {
                    ColumnName = _binding.Path.Path;
                }
                else {
                    ColumnName = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the binding used to determine the sorting for this column. 
        /// If not set, the binding used for displaying 
        /// the values in this column is used. 
        /// </summary>
        public Binding SortBinding { get; set; }
    }
}
