using System;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains data for the RecordOffsetChanged event.
	/// </summary>
	public class DataGridRecordOffsetChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The new offset.
		/// </summary>
		public int NewOffset;

		/// <summary>
		/// Initializes a new instance of the DataGridRecordOffsetChangedEventArgs class.
		/// </summary>
		/// <param name="iNewOffset">The new offset.</param>
		public DataGridRecordOffsetChangedEventArgs(int iNewOffset)
		{
			// NewOffset is a row index, not a page index.
			NewOffset = iNewOffset;
		}
	}
}
