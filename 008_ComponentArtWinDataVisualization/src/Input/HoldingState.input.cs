/*
 * Hold gesture phases Started, Completed and Canceled, coded 0 to 2.
 */
namespace ComponentArt.Win.DataVisualization.Input
{
    public enum HoldingState
    {
        Started,
        Completed,
        Canceled        
    }
}
