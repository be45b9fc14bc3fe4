using System;
using System.Windows;
using ComponentArt.SOA.UI;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains data for the DataGrid.NeedGroupsCancel event.
	/// </summary>
	public class DataGridNeedGroupsCancelEventArgs : EventArgs
	{
		private DataGrid _dataGrid;
		/// <summary>
		/// Gets or sets a value indicating whether the default behavior should be cancelled.
		/// </summary>
		public bool Cancel;
		/// <summary>
		/// Gets an array that contains the groupings in effect.
		/// </summary>
		public DataGridGroupingCollection Groupings;
		/// <summary>
		/// Gets an array that contains the filters in effect.
		/// </summary>
		public DataGridDataConditionCollection Filters;
		/// <summary>
		/// Gets or sets the first item that should be loaded.
		/// </summary>
		public int Offset;
		/// <summary>
		/// Gets or sets the number of items that should be loaded.
		/// </summary>
		public int Count =  2147483647;

		/// <summary>
		/// Initializes an instance of the DataGridNeedGroupsCancelEventArgs class.
		/// </summary>
		/// <param name="oDataGrid">The DataGrid that raised the event.</param>
		/// <param name="arGroupings">The array of groupings in effect.</param>
		public DataGridNeedGroupsCancelEventArgs(DataGrid oDataGrid, DataGridGroupingCollection arGroupings)
		{
			// The constructor dereferences oDataGrid at once, so a null grid throws here.
			_dataGrid = oDataGrid;
			Filters = new DataGridDataConditionCollection();
			foreach (DataGridDataCondition iFilter in _dataGrid.Filters)
			{
				Filters.Add(iFilter);
			}
			// Groupings is stored by reference, unlike Filters, which is copied.
			Groupings = arGroupings;
		}

		/// <summary>
		/// Creates a request instance suitable for use with the SOA.UI Group operation.
		/// </summary>
		public SoaDataGridGroupRequest CreateSoaRequest()
		{
			SoaDataGridGroupRequest sdggr = new SoaDataGridGroupRequest();
			sdggr.Filters = new System.Collections.ObjectModel.ObservableCollection<SoaDataGridDataCondition>();
			sdggr.Groupings = new System.Collections.ObjectModel.ObservableCollection<SoaDataGridGrouping>();
			// Only the first grouping is sent, so an empty Groupings collection makes this indexer
			// throw. Deeper grouping levels are not part of this request.
			sdggr.Groupings.Add(new SoaDataGridGrouping() { Column = new SoaDataGridColumn() { Name = Groupings[0].Column.ColumnName }, Direction = (Groupings[0].Direction == SortDirection.Ascending) ? SoaSortDirection.Ascending : SoaSortDirection.Descending });
			foreach (DataGridDataCondition iFilter in Filters)
			{
				sdggr.Filters.Add(iFilter.ToSoaObject());
			}
			sdggr.Offset = Offset;
			sdggr.Count = Count;
			if (_dataGrid.SoaRequestTag != null)
			{
				sdggr.Tag = _dataGrid.SoaRequestTag;
			}
			return sdggr;
		}
	}
}
