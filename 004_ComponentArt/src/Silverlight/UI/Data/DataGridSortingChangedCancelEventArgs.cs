namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains data for the SortingChangedCancel event.
	/// </summary>
	public class DataGridSortingChangedCancelEventArgs : DataGridSortingChangedEventArgs
	{
		/// <summary>
		/// Sorting changes can be cancelled by setting this value to true.
		/// </summary>
		public bool Cancel;

		/// <summary>
		/// Initializes an instance of the DataGridSortingChangedCancelEventArgs class.
		/// </summary>
		/// <param name="arSortings">The array of sortings that was changed.</param>
		public DataGridSortingChangedCancelEventArgs(DataGridSortingCollection arSortings) : base(arSortings)
		{
		}
	}
}
