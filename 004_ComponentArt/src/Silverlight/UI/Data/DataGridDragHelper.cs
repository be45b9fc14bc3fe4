/*
 * Two controls built for a column that take their type's default style, replaced by the owning
 * grid's drag or resize style when one is set; the column's OwningGrid must be set before either
 * is constructed.
 */
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridColumnDragElement : Control
    {
        public DataGridColumnDragElement(DataGridColumn oColumn)
        {
            this.DefaultStyleKey = typeof(DataGridColumnDragElement);
            if (oColumn.OwningGrid.ColumnDragElementStyle != null)
            {
                this.Style = oColumn.OwningGrid.ColumnDragElementStyle;
            }
        }
    }
    public class DataGridColumnResizeElement : Control
    {
        public DataGridColumnResizeElement(DataGridColumn oColumn)
        {
            this.DefaultStyleKey = typeof(DataGridColumnResizeElement);
            if (oColumn.OwningGrid.ColumnResizeElementStyle != null)
            {
                this.Style = oColumn.OwningGrid.ColumnResizeElementStyle;
            }
        }
    }
}
