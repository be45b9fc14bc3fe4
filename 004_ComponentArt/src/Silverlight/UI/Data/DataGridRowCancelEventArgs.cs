namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains data for the DataGrid.RowExpandingCancel and DataGrid.RowCollapsingCancel events.
	/// </summary>
	public class DataGridRowCancelEventArgs : DataGridRowEventArgs
	{
		/// <summary>
		/// Use to cancel the expansion or collapse event.
		/// </summary>
		public bool Cancel;

		/// <summary>
		/// Initializes a new instance of the DataGridRowCancelEventArgs class.
		/// </summary>
		/// <param name="oRow">The row being expanded or collapsed.</param>
		public DataGridRowCancelEventArgs(DataGridRow oRow) : base(oRow) { }

		/// <summary>
		/// Initializes a new instance of the DataGridRowCancelEventArgs class.
		/// </summary>
		/// <param name="oRow">The row being expanded or collapsed.</param>
		/// <param name="oItem">The item inside the row being expanded or collapsed, if applicable.</param>
		public DataGridRowCancelEventArgs(DataGridRow oRow, object oItem) : base(oRow, oItem) { }
	}
}
