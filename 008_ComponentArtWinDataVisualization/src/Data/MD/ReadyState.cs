/*
 * State values Ready 0, Changing 1 and Error 2.
 */
namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public enum ReadyState
    {
        Ready = 0,
        Changing = 1,
        Error = 2
    }
}
