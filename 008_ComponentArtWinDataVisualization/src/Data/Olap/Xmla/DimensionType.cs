/*
 * XMLA dimension types with fixed integer codes, and MD_DIMTYPE_UNKNOWN, value 0, is the default.
 * No member uses 4, so casting 4 gives an unnamed value that ToString prints as the digit.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum DimensionType
    {
        MD_DIMTYPE_UNKNOWN = 0,
        MD_DIMTYPE_TIME = 1,
        MD_DIMTYPE_MEASURE = 2,
        MD_DIMTYPE_OTHER = 3,
        MD_DIMTYPE_QUANTITATIVE = 5,
        MD_DIMTYPE_ACCOUNTS = 6,
        MD_DIMTYPE_CUSTOMERS = 7,
        MD_DIMTYPE_PRODUCTS = 8,
        MD_DIMTYPE_SCENARIO = 9,
        MD_DIMTYPE_UTILIY = 10,
        MD_DIMTYPE_CURRENCY = 11,
        MD_DIMTYPE_RATES = 12,
        MD_DIMTYPE_CHANNEL = 13,
        MD_DIMTYPE_PROMOTION = 14,
        MD_DIMTYPE_ORGANIZATION = 15,
        MD_DIMTYPE_BILL_OF_MATERIALS = 16,
        MD_DIMTYPE_GEOGRAPHY = 17
    }
}
