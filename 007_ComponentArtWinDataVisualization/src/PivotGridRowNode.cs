/*
 * Row-axis pivot node; it only sets its own default style, and layout and selection come from
 * PivotGridNode.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class PivotGridRowNode : PivotGridNode
    {
        #region Constructors (1)

        public PivotGridRowNode()
        {
            this.DefaultStyleKey = typeof(PivotGridRowNode);
        }

        #endregion Constructors
    }
}
