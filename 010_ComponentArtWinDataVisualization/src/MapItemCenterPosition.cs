/*
 * Enumerates the ways an item's centre point can be chosen from its polygons.
 */
namespace ComponentArt.Win.DataVisualization.Mapping
{
    public enum MapItemCenterPosition
    {
        CentroidOfLargestPolygon,
        WeightedAverageOfCentroids,
		CenterOfBoundingBox,
		CenterOfBoundingBoxOfLargestPolygon,
		AverageOfVertices,
		AverageOfVerticesOfLargestPolygon,
    }
}
