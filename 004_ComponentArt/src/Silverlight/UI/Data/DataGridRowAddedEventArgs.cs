/*
 * Event data for a row added to a grid. Handlers can set the public Cancel flag and Values list,
 * and CreateSoaRequest packs the row into a SOA insert request.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using ComponentArt.SOA.UI;

    public class DataGridRowAddedEventArgs : DataGridRowEventArgs
    {
        public bool Cancel;

        public List<object> Values;

        /// <summary>
        /// Goes through the base parameterless constructor, so only Row is set and Item stays null.
        /// </summary>
        public DataGridRowAddedEventArgs(DataGridRow oRow)
        {
            this.Row = oRow;
        }

        /// <summary>
        /// Lists column names in the owning grid's Columns order, then each cell's Value in
        /// Row.Cells order. A null Row gives an empty request, and a row without a grid gets Values
        /// but no Columns.
        /// </summary>
        public SoaDataGridInsertRequest CreateSoaRequest()
         {
             SoaDataGridInsertRequest request = new SoaDataGridInsertRequest();
             if (this.Row != null)
             {
                if (this.Row.OwningGrid != null)
                {
                    request.Columns = new ObservableCollection<SoaDataGridColumn>(); 
                    foreach (DataGridColumn column in this.Row.OwningGrid.Columns)
                    {
                        request.Columns.Add(new SoaDataGridColumn()
                        {
                            Name = column.ColumnName,
                        });
                    }
                }

                request.Values = new ObservableCollection<object>();
                foreach (DataGridCell cell in this.Row.Cells)
                {
                    request.Values.Add(cell.Value);
                }

                // The grid's SoaRequestTag is copied only when it is set; otherwise the request
                // keeps its own Tag.
                if ((this.Row.OwningGrid != null) && (this.Row.OwningGrid.SoaRequestTag != null))
                {
                    request.Tag = this.Row.OwningGrid.SoaRequestTag;
                }
            }
            return request;
        }
    }
}
