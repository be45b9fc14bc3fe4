/*
 * XMLA member scopes, global 1 or session 2; the default 0 names none.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum MemberScope
    {
        MDMEMBER_SCOPE_GLOBAL = 1,
        MDMEMBER_SCOPE_SESSION  = 2
    }
}
