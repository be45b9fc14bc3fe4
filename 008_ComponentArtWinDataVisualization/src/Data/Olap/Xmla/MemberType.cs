/*
 * XMLA member types coded 0 to 4, with MDMEMBER_TYPE_REGULAR as the default value.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum MemberType
    {
        MDMEMBER_TYPE_REGULAR = 0,
        MDMEMBER_TYPE_ALL = 1,
        MDMEMBER_TYPE_FORMULA = 2,
        MDMEMBER_TYPE_MEASURE = 3,
        MDMEMBER_TYPE_UNKNOWN = 4
    }
}
