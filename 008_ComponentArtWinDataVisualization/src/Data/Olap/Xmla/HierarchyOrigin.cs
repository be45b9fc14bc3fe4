/*
 * XMLA hierarchy origins as bits 1, 2 and 4; the default 0 names none.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum HierarchyOrigin
    {
        MD_USER_DEFINED = 1,
        MD_SYSTEM_ENABLED = 2,
        MD_SYSTEM_INTERNAL = 4
    }
}
