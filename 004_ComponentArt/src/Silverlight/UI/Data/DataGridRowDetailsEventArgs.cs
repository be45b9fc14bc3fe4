using System.Windows;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains data for the DataGrid.RowDetailsRequested event.
	/// </summary>
	public class DataGridRowDetailsEventArgs : DataGridRowEventArgs
	{
		/// <summary>
		/// The element that is put in place as a detail element for a row.
		/// </summary>
		public FrameworkElement DetailsElement;

		/// <summary>
		/// Creates a new instance of the DataGridRowDetailsEventArgs class.
		/// </summary>
		/// <param name="oRow">The row being expanded or collapsed.</param>
		/// <param name="oDetailsElement">An element that can be expanded below this row.</param>
		public DataGridRowDetailsEventArgs(DataGridRow oRow, FrameworkElement oDetailsElement)
		{
			// Sets Row directly instead of going through a base constructor, like
			// DataGridRowEditedEventArgs.
			Row = oRow;
			// A handler may replace DetailsElement to supply its own content for the details area.
			DetailsElement = oDetailsElement;
		}
	}
}
