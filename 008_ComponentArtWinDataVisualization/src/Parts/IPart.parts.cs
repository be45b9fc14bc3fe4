/*
 * Contract for a composable part with an id, input and output connection points, subparts and
 * connections, plus lookups by point name or subpart id. Points, subparts and connections are
 * exposed as mutable Collection objects.
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Parts
{
    public interface IPart
    {
        string Id { get; set; }
        Collection<ConnectionPoint> InputPoints { get; }
        Collection<ConnectionPoint> OutputPoints { get; }
        Collection<IPart> Subparts { get; }
        Collection<Connection> Connections { get; }
        Collection<Connection> InputConnections();
        ConnectionPoint GetInputPoint(string pointName);
        ConnectionPoint GetOutputPoint(string pointName);
        IPart GetSubpart(string subpartId);
        void NotifyValuePassingThroughConnection(Connection connection);
        void EnsureConsistency();
    }
}
