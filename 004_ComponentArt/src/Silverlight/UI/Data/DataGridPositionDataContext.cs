/*
 * Snapshot of a grid's current page index and record offset, taken at construction, with one-based
 * RecordNumber and PageNumber derived from them, e.g. PageIndex 0 shows as page 1.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridPositionDataContext
    {
        public object DataItem { get; set; }
        public int RecordIndex { get; set; }
        public int RecordNumber
        {
            get
            {
                return RecordIndex + 1;
            }
        }
        public int PageIndex { get; set; }
        public int PageNumber
        {
            get
            {
                return PageIndex + 1;
            }
        }
        public DataGrid Owner { get; set; }
      
        /// <summary>
        /// The indexes are copied once; later paging of the grid does not update them.
        /// </summary>
        public DataGridPositionDataContext(DataGrid grid)
        {
            Owner = grid;
            PageIndex = grid.CurrentPageIndex;
            RecordIndex = grid.RecordOffset;
        }
    }
}
