/*
 * Level rollup settings, each a distinct bit from 1 to 16, so a combined integer can be tested
 * member by member with bitwise AND.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum CustomRollupSettings
    {
        MDLEVELS_CUSTOM_ROLLUP_EXPRESSION = 1,
        MDLEVELS_CUSTOM_ROLLUP_COLUMN = 2,
        MDLEVELS_SKIPPED_LEVELS = 4,
        MDLEVELS_CUSTOM_MEMBER_PROPERTIES = 8,
        MDLEVELS_UNARY_OPERATOR = 16
    }
}
