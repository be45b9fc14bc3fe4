using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// A DataGridGroupBoxSeparator sits in between DataGridGroupBoxes.
	/// </summary>
	public class DataGridGroupBoxSeparator : Control
	{
		/// <summary>
		/// Initializes a new instance of the DataGridGroupBoxSeparator class.
		/// Creates a DataGridGroupBoxSeparator for the given DataGrid.
		/// </summary>
		/// <param name="oOwningGrid">The DataGrid that owns the groupbox separator.</param>
		public DataGridGroupBoxSeparator(DataGrid oOwningGrid)
		{
			// A grid-level style replaces the default style; the default key is still set so the
			// theme style applies when none is given.
			if (oOwningGrid.GroupBoxSeparatorStyle != null)
			{
				this.Style = oOwningGrid.GroupBoxSeparatorStyle;
			}
			// The default key is set whether or not an explicit style was assigned above.
			this.DefaultStyleKey = typeof(DataGridGroupBoxSeparator);
		}
	}
}
