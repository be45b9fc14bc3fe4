/*
 * XMLA schema rowset requests; each member is named as the rowset itself, so ToString yields that
 * name, for example MDSCHEMA_CUBES.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
    public enum RequestType
    {
        DBSCHEMA_CATALOGS,
        MDSCHEMA_CUBES,
        MDSCHEMA_MEASURES,
        MDSCHEMA_MEASUREGROUPS,
        MDSCHEMA_MEASUREGROUP_DIMENSIONS,
        MDSCHEMA_DIMENSIONS,
        MDSCHEMA_HIERARCHIES,
        MDSCHEMA_LEVELS,
        MDSCHEMA_MEMBERS
    }
}
