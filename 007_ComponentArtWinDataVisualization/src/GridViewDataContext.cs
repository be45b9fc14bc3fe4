/*
 * Small data contexts for parts of the grid's templates. GridViewGroupDataContext carries one
 * group's column and value. GridViewPositionDataContext copies a grid's page index and record
 * offset at creation and exposes one-based numbers, so RecordIndex 0 and PageIndex 2 show as
 * record 1 on page 3.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class GridViewGroupDataContext
    {
        public GridViewGroupDataContext(GridViewColumn column, object value)
        {
            Column = column;
            Value = value;
        }
        public GridViewColumn Column { get; set; }
        public object Value { get; set; }
    }
    public class GridViewPositionDataContext
    {
        public GridViewPositionDataContext(GridView grid)
        {
            Owner = grid;
            PageIndex = grid.CurrentPageIndex;
            RecordIndex = grid.RecordOffset;
        }

        public object DataItem { get; set; }

        public int RecordIndex { get; set; }
        public int RecordNumber { get { return RecordIndex + 1; } }

        public int PageIndex { get; set; }
        public int PageNumber { get { return PageIndex + 1; } }

        public GridView Owner { get; set; }
    }

    internal class GridViewCellContext
    {
        public int ItemIndex { get; set; }

        public GridViewColumn Column { get; set; }
    }

    internal class GridViewRowDetailsContext
    {
        public int ItemIndex { get; set; }

    }
}
