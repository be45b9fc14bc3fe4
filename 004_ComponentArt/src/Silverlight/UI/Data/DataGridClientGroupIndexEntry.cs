/*
 * Mutable struct bundling a start group, skip count, group index and header flag.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    internal struct DataGridClientGroupIndexEntry
    {
        public DataGridGroup StartGroup;
        public int Skip;
        public int GroupIndex;
        public bool IsHeader;
    }

}
