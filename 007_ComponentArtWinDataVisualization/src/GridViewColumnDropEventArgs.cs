/*
 * Reports a column drag released over a named element. The header raises it with the first element
 * whose name appears in the grid's ColumnDropTargets list.
 */
namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class GridViewColumnDropEventArgs : GridViewColumnEventArgs
    {
        public string TargetName;
        
        public GridViewColumnDropEventArgs(GridViewColumn column, string targetName) : base(column)
        {
            TargetName = targetName;
        }
    }
}
