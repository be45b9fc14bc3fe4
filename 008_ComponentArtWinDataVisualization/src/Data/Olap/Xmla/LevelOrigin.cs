/*
 * XMLA level origins as bit-mask codes 1, 2, 4 and 8.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum LevelOrigin
    {
        MD_ORIGIN_USER_DEFINED = 1,
        MD_ORIGIN_ATTRIBUTE = 2,
        MD_ORIGIN_KEY_ATTRIBUTE = 4,
        MD_ORIGIN_INTERNAL = 8
    }
}
