/*
 * Contract for objects exposing a read-only TimeContext together with a TimeUnit.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    public interface IProvidesTimeContext
    {
        ComponentArt.Win.DataVisualization.Common.TimeContext TimeContext { get; }
        ComponentArt.Win.DataVisualization.Common.TimeUnit TimeUnit { get; }
    }
}
