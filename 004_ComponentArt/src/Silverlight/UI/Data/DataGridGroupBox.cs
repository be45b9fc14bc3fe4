using System.Windows;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// The DataGridGroupBox is a visual element that is attached below the header area of the DataGrid and shows the grouping applied to the Grid.
	/// </summary>
	public class DataGridGroupBox : Control
	{
		/// <summary>
		/// Gets or sets the sort order for sorted elements in the DataGrid.
		/// </summary>
		public SortDirection Direction { get; set; }
		/// <summary>
		/// Gets or sets the DataGridColumn that owns this grouping or sorting box.
		/// </summary>
		public DataGridColumn OwningColumn { get; set; }
		/// <summary>
		/// This field and _draggingObject are state used by the shared column-header mouse handlers
		/// attached below.
		/// </summary>
		internal bool _mouseDown;
		internal CommonPopup _draggingObject;


		/// <summary>
		/// Creates a new instance of the DataGridGroupBox class.
		/// </summary>
		public DataGridGroupBox(DataGridColumn oColumn)
		{
			OwningColumn = oColumn;
			if (oColumn.OwningGrid.GroupBoxStyle != null)
			{
				this.Style = oColumn.OwningGrid.GroupBoxStyle;
			}
			// Reuses the column header drag handlers, so a group box can be dragged just like a
			// header.
			this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(DataGridColumnHeader.DataGridColumnHeader_MouseLeftButtonDown);
			this.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(DataGridColumnHeader.DataGridColumnHeader_MouseLeftButtonUp);
			this.MouseMove += new System.Windows.Input.MouseEventHandler(DataGridColumnHeader.DataGridColumnHeader_MouseMove);
			this.DefaultStyleKey = typeof(DataGridGroupBox);
		}

		/// <summary>
		/// Responds to control creation. Do not call directly.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Only the arrow for the current direction is made visible. Both template parts must
			// exist, because a missing one throws a null reference here.
			string sArrow = this.Direction == SortDirection.Ascending ? "AscendingArrow" : "DescendingArrow";
			Button oArrow = (Button)this.GetTemplateChild(sArrow);
			oArrow.Visibility = Visibility.Visible;
			oArrow.Click += new RoutedEventHandler(DirectionArrow_Click);
			Button oClose = (Button)this.GetTemplateChild("Close");
			// The close button is optional in the template; the direction arrow is not.
			if (oClose != null)
			{
				oClose.Click += new RoutedEventHandler(Close_Click);
			}
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Button oButton = (Button)sender;
			// Removing the grouping for this column goes through the grid so that it rebuilds its
			// groups.
			this.OwningColumn.OwningGrid.UnGroup(OwningColumn);
		}

		private void DirectionArrow_Click(object sender, RoutedEventArgs e)
		{
			Button oButton = (Button)sender;
			// Only the first grouping that matches this column is flipped.
			foreach (DataGridGrouping oGrouping in this.OwningColumn.OwningGrid.Groupings)
			{
				if (oGrouping.Column == this.OwningColumn)
				{
					oGrouping.Direction = (oGrouping.Direction == SortDirection.Ascending) ? SortDirection.Descending : SortDirection.Ascending;
					break;
				}
			}
			// The grid is told to rebuild even if no grouping matched.
			this.OwningColumn.OwningGrid.ReactToGroupingChange();
		}
	}
}
