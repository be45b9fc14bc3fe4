/*
 * Connection point kinds, plus the delegate signature reporting a point's old and new values.
 */
namespace ComponentArt.Win.DataVisualization.Parts
{
    public enum ConnectionPointKind
    {
        Input,
        Output
    }

    public delegate void ConnectionPointValueChangeHandler(object target, 
        ConnectionPoint connectionPoint, object oldValue, object newValue);
}
