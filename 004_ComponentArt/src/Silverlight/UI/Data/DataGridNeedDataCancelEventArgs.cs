using System;
using System.Windows;
using ComponentArt.SOA.UI;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains the data used by the DataGrid.NeedDataCancel event.
	/// </summary>
	public class DataGridNeedDataCancelEventArgs : EventArgs
	{
		private DataGrid _dataGrid;
		/// <summary>
		/// Gets or sets a value indicating whether the default behavior should be cancelled.
		/// </summary>
		public bool Cancel;
		/// <summary>
		/// Gets the index of the first row that should be loaded.
		/// </summary>
		public int Offset;
		/// <summary>
		/// Gets the number of rows that should be loaded.
		/// </summary>
		public int Count;
		/// <summary>
		/// Gets an array that contains sorting requests in effect.
		/// </summary>
		public DataGridSortingCollection Sortings;
		/// <summary>
		/// Gets an array that contains filters in effect.
		/// </summary>
		public DataGridDataConditionCollection Filters;

		/// <summary>
		/// Initializes a new instance of the DataGridNeedDataCancelEventArgs class.
		/// </summary>
		public DataGridNeedDataCancelEventArgs(DataGrid oDataGrid)
		{
			_dataGrid = oDataGrid;
			// Only callback mode asks for one page; every other mode asks for all rows from offset
			// 0. For example, RecordOffset 40 and PageSize 20 give Offset 40, Count 20.
			if (oDataGrid.RunningMode == DataGridRunningMode.Callback)
			{
				Offset = _dataGrid.RecordOffset;
				Count = _dataGrid.PageSize;
			}
			else
			{
				Offset = 0;
				Count = int.MaxValue;
			}
			// Sortings and filters are copied into new collections, so a handler can add or remove
			// entries without changing the grid's own lists. The items themselves are shared.
			Sortings = new DataGridSortingCollection();
			foreach (DataGridSorting iSorting in _dataGrid.Sortings)
			{
				Sortings.Add(iSorting);
			}
			Filters = new DataGridDataConditionCollection();
			foreach (DataGridDataCondition iFilter in _dataGrid.Filters)
			{
				Filters.Add(iFilter);
			}
		}

		/// <summary>
		/// Creates a request instance that can be used to request data through the SOA.UI DataBound interface.
		/// </summary>
		/// <returns>An SOA request instance suitable for transmission using the SOA.</returns>
		public SoaDataGridSelectRequest CreateSoaRequest()
		{
			// Filters and sortings are read from this object's copies, which a handler may have
			// edited, while columns come straight from the grid.
			SoaDataGridSelectRequest re = new SoaDataGridSelectRequest();
			re.Columns = new System.Collections.ObjectModel.ObservableCollection<SoaDataGridColumn>();
			re.Filters = new System.Collections.ObjectModel.ObservableCollection<SoaDataGridDataCondition>();
			re.Sortings = new System.Collections.ObjectModel.ObservableCollection<SoaDataGridSorting>();
			re.Count = Count;
			re.Offset = Offset;
			foreach (DataGridDataCondition iFilter in Filters)
			{
				re.Filters.Add(iFilter.ToSoaObject());
			}
			foreach (DataGridSorting iSorting in Sortings)
			{
				SoaDataGridColumn iColumn = new SoaDataGridColumn() { Name = iSorting.Column.ColumnName };
				// Any direction other than Ascending is sent as Descending.
				SoaSortDirection iDirection = (iSorting.Direction == SortDirection.Ascending) ? SoaSortDirection.Ascending : SoaSortDirection.Descending;
				re.Sortings.Add(new SoaDataGridSorting() { Column = iColumn, Direction = iDirection });
			}
			foreach (DataGridColumn iColumn in _dataGrid.Columns)
			{
				SoaDataGridColumn ixColumn = new SoaDataGridColumn() { Name = iColumn.ColumnName };
				re.Columns.Add(ixColumn);
			}
			if (_dataGrid.SoaRequestTag != null)
			{
				re.Tag = _dataGrid.SoaRequestTag;
			}
			return re;
		}
	}
}
