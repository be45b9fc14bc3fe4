/*
 * Cube context states from Initialized (0) through Cancelled (4). NotLoaded is the same value as
 * Initialized: a new context has not loaded yet.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
    public enum CubeContextState
    {
        Initialized,
        NotLoaded = Initialized,
        Loading,
        Ready,
        Error,
        Cancelled
    }
}
