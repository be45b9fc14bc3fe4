/*
 * The header box for a grouped column, letting the user flip that grouping's direction or remove
 * it. OnApplyTemplate requires an AscendingArrow or DescendingArrow button, whichever matches
 * Direction; it shows that button and wires it to toggle the grid's grouping rule for this column,
 * then notifies the grid. An optional Close button ungroups the column. A left press captures the
 * mouse until release.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// The header of a group in a grid generated with GridView.GroupBy().  
    /// </summary>
    public class GridViewGroupBox : Control
    {
        /// <summary>
        /// Defines whether the group is in ascending order.
        /// </summary>
        public SortDirection Direction { get; set; }
        /// <summary>
        /// The column on which the group is based.
        /// </summary>
        public GridViewColumn OwningColumn { get; set; }

        /// <summary>
        /// Leaves OwningColumn null, so it must be set before the template's buttons are clicked.
        /// </summary>
        public GridViewGroupBox()
        {
            DefaultStyleKey = typeof(GridViewGroupBox);
        }
        /// <summary>
        /// Instantiates a new group box that serves as a header for detail tables generated with GridView.GroupBy().
        /// </summary>
        /// <param name="oColumn">The column on which to base the group.</param>
        public GridViewGroupBox(GridViewColumn oColumn)
        {
            DefaultStyleKey = typeof(GridViewGroupBox);
            OwningColumn = oColumn;
            // The grid's GroupBoxStyle, when set, replaces the default style; the column must
            // already belong to a grid, because OwningGrid is read here.
            if (oColumn.OwningGrid.GroupBoxStyle != null) this.Style = oColumn.OwningGrid.GroupBoxStyle;
            MouseLeftButtonDown += new MouseButtonEventHandler(MouseDown);
        }

        /// <summary>
        /// Makes the drag and drop to a new location possible.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handlers are added on press and removed on release, so move events are handled only
            // between the two.
            MouseLeftButtonUp += new MouseButtonEventHandler(MouseDrop);
            MouseMove += new MouseEventHandler(MouseDrag);
            CaptureMouse();
        }

        /// <summary>
        /// Terminates the drag and drop of the sort method thumbnail.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        private void MouseDrop(object sender, MouseButtonEventArgs e)
        {
            // Removing a new delegate instance works because delegates compare equal when they
            // wrap the same method on the same object.
            MouseLeftButtonUp -= new MouseButtonEventHandler(MouseDrop);
            MouseMove -= new MouseEventHandler(MouseDrag);
            ReleaseMouseCapture();
        }

        private void MouseDrag(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Applies the control template and hooks up the direction arrow and close buttons.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The arrow is picked once, when the template is applied, from Direction as it stands
            // at that moment; later changes to Direction do not switch it here.
            string strDirection = (Direction == ComponentArt.Win.DataVisualization.DataGrids.SortDirection.Ascending ? "AscendingArrow" : "DescendingArrow");
            Button btnArrow = (Button)GetTemplateChild(strDirection);
            btnArrow.Visibility = Visibility.Visible;
            btnArrow.Click += new RoutedEventHandler(DirectionArrow_Click);

            Button close = (Button)GetTemplateChild("Close");
            if (close != null) close.Click += new RoutedEventHandler(Close_Click);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            OwningColumn.OwningGrid.UnGroup(OwningColumn);
        }

        private void DirectionArrow_Click(object sender, RoutedEventArgs e)
        {
            // Only the first grouping rule on this column is flipped, and then the grid is told
            // that its groupings changed.
            foreach (GridViewGrouping grouping in OwningColumn.OwningGrid.Groupings)
            {
                if (grouping.Column == OwningColumn)
                {
                    grouping.Direction = (grouping.Direction == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending);
                    break;
                }
            }
            OwningColumn.OwningGrid.ReactToGroupingChange();
        }
    }
}
