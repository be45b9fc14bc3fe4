using System.Windows;
using ComponentArt.SOA.UI;
using System.Collections.Generic;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains RowEdited event data.
	/// </summary>
	public class DataGridRowEditedEventArgs : DataGridRowEventArgs
	{
		/// <summary>
		/// Gets or sets a value indicating whether the default behavior should be cancelled.
		/// </summary>
		public bool Cancel;
		/// <summary>
		/// OldValues and NewValues are public and are not filled by this class, so they stay null
		/// unless whoever raises the event sets them.
		/// </summary>
		public List<object> OldValues;
		public List<object> NewValues;

		/// <summary>
		/// Initializes a new instance of the DataGridRowEditedEventArgs class.
		/// </summary>
		public DataGridRowEditedEventArgs(DataGridRow oRow)
		{
			// Sets Row directly rather than through a base constructor, so any setup done by the
			// DataGridRowEventArgs row constructors is not performed here.
			Row = oRow;
		}

		/// <summary>
		/// Creates a request instance that can be used to transmit an edited row through the SOA.UI Updating interface to the server.
		/// </summary>
		public SoaDataGridUpdateRequest CreateSoaRequest()
		{
			SoaDataGridUpdateRequest sdgur = new SoaDataGridUpdateRequest();
			if (Row != null)
			{
				if (Row.OwningGrid != null)
				{
					// Columns are sent only when the row has an owning grid; otherwise the request
					// leaves Columns unset while Values is still filled.
					sdgur.Columns = new System.Collections.ObjectModel.ObservableCollection<SoaDataGridColumn>();
					foreach (DataGridColumn iColumn in Row.OwningGrid.Columns)
					{
						sdgur.Columns.Add(new SoaDataGridColumn() { Name = iColumn.ColumnName });
					}
				}
				// Values follow Row.Cells order, which is assumed to line up with the column order
				// sent above, so the server can pair each value with a column name by position.
				sdgur.Values = new System.Collections.ObjectModel.ObservableCollection<object>();
				foreach (DataGridCell iCell in Row.Cells)
				{
					sdgur.Values.Add(iCell.Value);
				}
				// Tag is copied only when the grid has one, leaving whatever default the request
				// type gives it.
				if (Row.OwningGrid != null && Row.OwningGrid.SoaRequestTag != null)
				{
					sdgur.Tag = Row.OwningGrid.SoaRequestTag;
				}
			}
			// With a null Row this returns an empty request with no columns or values rather than
			// throwing.
			return sdgur;
		}
	}
}
