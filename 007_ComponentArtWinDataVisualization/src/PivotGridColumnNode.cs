/*
 * Column-axis pivot node; it only sets its own default style, and layout and selection come from
 * PivotGridNode.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class PivotGridColumnNode : PivotGridNode
    {
        #region Constructors (1)

        public PivotGridColumnNode()
        {
            this.DefaultStyleKey = typeof(PivotGridColumnNode);
        }

        #endregion Constructors
    }
}
