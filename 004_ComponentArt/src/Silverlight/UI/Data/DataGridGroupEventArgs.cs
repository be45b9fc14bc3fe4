using System;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Contains data for Grouping events.
	/// </summary>
	public class DataGridGroupEventArgs : EventArgs
	{
		/// <summary>
		/// The group associated with the event.
		/// </summary>
		public DataGridGroup Group;

		/// <summary>
		/// Initializes an instance of the DataGridGroupEventArgs class.
		/// </summary>
		/// <param name="oGroup">The group associated with the event.</param>
		public DataGridGroupEventArgs(DataGridGroup oGroup)
		{
			// Holds a reference to the group, so handlers see the live group and not a copy.
			Group = oGroup;
		}
	}
}
