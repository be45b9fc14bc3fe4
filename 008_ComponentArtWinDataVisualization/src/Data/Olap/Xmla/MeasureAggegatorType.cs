/*
 * XMLA measure aggregator codes. MDMEASURE_AGGR_UNKNOWN is 0, so it is the default although
 * declared last, and DMEASURE_AGGR_CALCULATED is 127.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    public enum MeasureAggegatorType
    {
        MDMEASURE_AGGR_SUM = 1,
        MDMEASURE_AGGR_COUNT = 2,
        MDMEASURE_AGGR_MIN = 3,
        MDMEASURE_AGGR_MAX = 4,
        MDMEASURE_AGGR_AVG = 5,
        MDMEASURE_AGGR_VAR = 6,
        MDMEASURE_AGGR_STD = 7,
        DMEASURE_AGGR_CALCULATED = 127,
        MDMEASURE_AGGR_UNKNOWN = 0
    }
}
