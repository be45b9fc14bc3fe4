/*
 * Event data for a row deleted from a grid. It can turn that row into a SOA delete request listing
 * every column name and cell value.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    using System.Collections.ObjectModel;
    using ComponentArt.SOA.UI;

    public class DataGridRowDeletedEventArgs : DataGridRowEventArgs
    {
        /// <summary>
        /// Uses the base parameterless constructor, so only Row is set here and Item stays null
        /// unless assigned later.
        /// </summary>
        public DataGridRowDeletedEventArgs(DataGridRow oRow)
        {
            this.Row = oRow;
        }

        /// <summary>
        /// Builds the request the same way as the insert builder. A null Row gives a bare request,
        /// and a row without an owning grid gets Values but no Columns. Tag is set only when the
        /// grid has a SoaRequestTag.
        /// </summary>
        public SoaDataGridDeleteRequest CreateSoaRequest()
         {
             SoaDataGridDeleteRequest request = new SoaDataGridDeleteRequest();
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

                if ((this.Row.OwningGrid != null) && (this.Row.OwningGrid.SoaRequestTag != null))
                {
                    request.Tag = this.Row.OwningGrid.SoaRequestTag;
                }
            }
            return request;
        }
    }
}
