/*
 * XMLA level origins coded 0 to 3, with MD_ORIGIN_USER_DEFINED as the default.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum LevelOrigin
    {
        MD_ORIGIN_USER_DEFINED = 0,
        MD_ORIGIN_ATTRIBUTE = 1,
        MD_ORIGIN_KEY_ATTRIBUTE = 2,
        MD_ORIGIN_INTERNAL = 3
    }
}
