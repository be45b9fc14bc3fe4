using System;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains data for the SortingChanged event.
	/// </summary>
	public class DataGridSortingChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the array of sortings that was changed.
		/// </summary>
		public DataGridSortingCollection Sortings;

		/// <summary>
		/// Initializes an instance of the DataGridSortingChangedEventArgs class.
		/// </summary>
		/// <param name="arSortings">The array of Sortings that was changed.</param>
		public DataGridSortingChangedEventArgs(DataGridSortingCollection arSortings)
		{
			// Stored by reference, so a handler sees and can change the same collection the sender
			// holds.
			Sortings = arSortings;
		}
	}
}
