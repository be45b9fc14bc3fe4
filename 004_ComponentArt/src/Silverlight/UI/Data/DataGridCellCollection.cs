/*
 * Holds the cells of one row, stamping that row as each cell's OwningRow when a cell is added or
 * inserted, and finds a cell by column name through the owning grid's columns.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridCellCollection : Collection<DataGridCell>
    {
        DataGridRow _parentRow;
      
        public DataGridCellCollection(DataGridRow parentRow)
        {
            _parentRow = parentRow;
        }

        public void Add(DataGridCell cell)
        {
            cell.OwningRow = _parentRow;
            base.Add(cell);
        }

        public void Insert(int cellIndex, DataGridCell cell)
        {
            cell.OwningRow = _parentRow;
            base.Insert(cellIndex, cell);
        }

        /// <summary>
        /// Returns null when the grid has no column of that name; a found column's Index is used
        /// directly as a position in this collection, so cells must sit in column order.
        /// </summary>
        public DataGridCell this[string sColumnName]
        {
            get
            {
                DataGridColumn oColumn = _parentRow.OwningGrid.Columns[sColumnName];

                if (oColumn != null)
                    return this[oColumn.Index];
                else
                    return null;
            }
        }
    }
}
