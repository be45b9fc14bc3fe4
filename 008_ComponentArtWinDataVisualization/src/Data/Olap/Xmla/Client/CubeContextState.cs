/*
 * Cube context states from Initialized (0) through Cancelled (4).
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
    public enum CubeContextState
    {
        Initialized,
        Loading,
        Ready,
        Error,
        Cancelled
    }
}
