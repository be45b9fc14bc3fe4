/*
 * XMLA level types with fixed hexadecimal codes: geographic levels run 0x2001 to 0x2008, and the
 * rest sit in the 0x10xx range. The codes are not bit flags, and 0 names no member. Declaration
 * order differs from numeric order; for example, SCENARIO 0x1015 comes after PRODUCT_GROUP 0x1032.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum LevelType
    {
        MDLEVEL_TYPE_GEO_CONTINENT = 0x2001,
        MDLEVEL_TYPE_GEO_REGION = 0x2002,
        MDLEVEL_TYPE_GEO_COUNTRY = 0x2003,
        MDLEVEL_TYPE_GEO_STATE_OR_PROVINCE = 0x2004,
        MDLEVEL_TYPE_GEO_COUNTY = 0x2005,
        MDLEVEL_TYPE_GEO_CITY = 0x2006,
        MDLEVEL_TYPE_GEO_POSTALCODE = 0x2007,
        MDLEVEL_TYPE_GEO_POINT = 0x2008,
        /// <summary>
        /// Codes 0x1011 to 0x1016 are split between this block and the scenario and utility entries
        /// further down.
        /// </summary>
        MDLEVEL_TYPE_ORG_UNIT = 0x1011,
        MDLEVEL_TYPE_BOM_RESOURCE = 0x1012,
        MDLEVEL_TYPE_QUANTITATIVE = 0x1013,
        MDLEVEL_TYPE_ACCOUNT = 0x1014,
        MDLEVEL_TYPE_CUSTOMER = 0x1021,
        MDLEVEL_TYPE_CUSTOMER_GROUP = 0x1022,
        MDLEVEL_TYPE_CUSTOMER_HOUSEHOLD = 0x1023,
        MDLEVEL_TYPE_PRODUCT = 0x1031,
        MDLEVEL_TYPE_PRODUCT_GROUP = 0x1032,
        MDLEVEL_TYPE_SCENARIO = 0x1015,
        MDLEVEL_TYPE_UTILITY = 0x1016,
        MDLEVEL_TYPE_PERSON = 0x1041,
        MDLEVEL_TYPE_COMPANY = 0x1042,
        MDLEVEL_TYPE_CURRENCY_SOURCE = 0x1051,
        MDLEVEL_TYPE_CURRENCY_DESTINATION = 0x1052,
        MDLEVEL_TYPE_CHANNEL = 0x1061,
        MDLEVEL_TYPE_REPRESENTATIVE = 0x1062,
        MDLEVEL_TYPE_PROMOTION = 0x1071
    }
}
