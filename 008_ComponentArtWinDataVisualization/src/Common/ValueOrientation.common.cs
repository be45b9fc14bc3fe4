/*
 * Whether higher or lower values count as better, with explicit values 0 and 1; Horizontal (2) is
 * the orientation the map and tree-map colour rules test for.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public enum ValueOrientation
    {
        HigherValuesAreBetter=0,
        /// <summary>
        /// It is better when the values are lower, for example sales cost
        /// </summary>
        LowerValuesAreBetter=1,
        Horizontal=2
    }
}
