using System;
using System.Collections.Generic;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains the data for the DataGrid.SelectionChanged event.
	/// </summary>
	public class DataGridSelectionChangedEventArgs : EventArgs
	{
		/// <summary>
		/// A list of rows that were added to the selection.
		/// </summary>
		public List<DataGridRow> AddedItems;
		/// <summary>
		/// A list of rows that were removed from the selection.
		/// </summary>
		public List<DataGridRow> RemovedItems;

		/// <summary>
		/// Initializes a new instance of the DataGridSelectionChangedEventArgs class.
		/// </summary>
		public DataGridSelectionChangedEventArgs()
		{
			// The parameterless form starts with empty lists, so handlers can enumerate without
			// null checks.
			AddedItems = new List<DataGridRow>();
			RemovedItems = new List<DataGridRow>();
		}

		/// <summary>
		/// Initializes a new instance of the DataGridSelectionChangedEventArgs class.
		/// </summary>
		/// <param name="arAddedItems">A list of rows that were added to the selection.</param>
		/// <param name="arRemovedItems">A list of rows that were removed from the selection.</param>
		public DataGridSelectionChangedEventArgs(List<DataGridRow> arAddedItems, List<DataGridRow> arRemovedItems)
		{
			// These lists are stored as given, so null arguments stay null and the caller's lists
			// are shared.
			AddedItems = arAddedItems;
			RemovedItems = arRemovedItems;
		}
	}
}
