namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains data for the GroupingChangedCancel event.
	/// </summary>
	public class DataGridGroupingChangedCancelEventArgs : DataGridGroupingChangedEventArgs
	{
		/// <summary>
		/// Use to cancel the event.
		/// </summary>
		public bool Cancel;

		/// <summary>
		/// Initializes an instance of the DataGridGroupingChangedCancelEventArgs class.
		/// </summary>
		/// <param name="arGroupings">The array of groupings that was changed.</param>
		public DataGridGroupingChangedCancelEventArgs(DataGridGroupingCollection arGroupings) : base (arGroupings)
		{
		}
	}
}
