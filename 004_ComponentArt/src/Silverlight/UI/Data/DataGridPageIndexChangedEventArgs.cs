using System;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains data for the PageIndexChanged event.
	/// </summary>
	public class DataGridPageIndexChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Gets an integer that holds the new pager page index.
		/// </summary>
		public int NewIndex;

		/// <summary>
		/// Initializes a new instance of the DataGridPageIndexChangedEventArgs class.
		/// </summary>
		/// <param name="iNewIndex">The new pager page index.</param>
		public DataGridPageIndexChangedEventArgs(int iNewIndex)
		{
			// Carries the page index only. The row offset is reported separately through
			// RecordOffsetChangedEventArgs.
			NewIndex = iNewIndex;
		}
	}
}
