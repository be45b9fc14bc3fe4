/*
 * XMLA uniqueness settings as bits 1 and 2, combinable bitwise.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum LevelUniqueSettings
    {
        MDDIMENSIONS_MEMBER_KEY_UNIQUE = 1,
        MDDIMENSIONS_MEMBER_NAME_UNIQUE = 2
    }
}
