/*
 * State values Ready 0, Changing 1 and Error 2. Loading and Complete, the names the grid and tree
 * controls test for, are the same values as Changing and Ready.
 */
namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public enum ReadyState
    {
        Ready = 0,
        Changing = 1,
        Error = 2,
        Loading = Changing,
        Complete = Ready
    }
}
