/*
 * XMLA hierarchy structure kinds coded 0 to 3; fully balanced is the default.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum StructureType
    {
        MD_STRUCTURE_FULLYBALANCED = 0,
        MD_STRUCTURE_RAGGEDBALANCED = 1,
        MD_STRUCTURE_UNBALANCED = 2,
        MD_STRUCTURE_NETWORK = 3
    }
}
