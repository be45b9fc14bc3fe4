/*
 * Hierarchy origins numbered from 1; the default value 0 names no member.
 */
namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public enum HierarchyOrigin 
    {
        UserHierarchy = 1,
        AttributeHierarchy = 2,
        ParentChildHierarchy = 3
    }
}
