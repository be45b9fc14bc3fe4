using ComponentArt.Silverlight.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Data
{
    /// <summary>
    /// Determines how the DataGrid displays RowDetails.
    /// </summary>
    public enum DataGridRowDetailsVisibilityMode
    {
        /// <summary>
        /// Row details are collapsed.  They are not visible to the user.
        /// </summary>
        Collapsed = 0,
        /// <summary>
        /// Row details are always visible and occupy space in the table.
        /// </summary>
        Visible = 1,
        /// <summary>
        /// Row details appear when the row is selected.
        /// </summary>
        VisibleWhenSelected = 2,
        /// <summary>
        /// Row details are shown when the user expands the row.  The row is collapsed and row details hidden when the user expands the row again.
        /// </summary>
        Expandable = 3
    }

}
