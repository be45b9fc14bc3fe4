using System;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains data for the GroupingChanged event.
	/// </summary>
	public class DataGridGroupingChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The array of groupings that was changed.
		/// </summary>
		public DataGridGroupingCollection Groupings;

		/// <summary>
		/// Initializes an instance of the DataGridGroupingChangedEventArgs class.
		/// </summary>
		/// <param name="arGroupings">The array of Groupings that was changed.</param>
		public DataGridGroupingChangedEventArgs(DataGridGroupingCollection arGroupings)
		{
			// The collection is stored by reference, so changes a handler makes to it are seen by
			// the code that raised the event.
			Groupings = arGroupings;
		}
	}
}
