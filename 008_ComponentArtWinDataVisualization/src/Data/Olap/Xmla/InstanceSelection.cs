/*
 * XMLA instance-selection hints with codes 0 to 4; MD_INSTANCE_SELECTION_NONE is the default
 * value.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum InstanceSelection
    {
        MD_INSTANCE_SELECTION_NONE = 0,
        MD_INSTANCE_SELECTION_DROPDOWN = 1,
        MD_INSTANCE_SELECTION_LIST = 2,
        MD_INSTANCE_SELECTION_FILTEREDLIST = 3,
        MD_INSTANCE_SELECTION_MANDATORYFILTER = 4
    }
}
