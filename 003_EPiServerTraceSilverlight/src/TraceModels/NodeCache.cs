using System.Collections.Generic;

namespace EPiServer.Trace.Models
{
    /// <summary>
    /// Nodes are keyed by Id; Set replaces any entry with the same Id.
    /// </summary>
    public class NodeCache
    {
        private Dictionary<string, Node> nodes = new Dictionary<string, Node>();

        public void Set(Node node)
        {
            nodes[node.Id] = node;
        }

        public Node Get(string nodeId)
        {
            Node node;
            if (!nodes.TryGetValue(nodeId, out node))
                return null;

            return node;
        }
    }
}
