using System;

namespace EPiServer.Trace.Models
{
    /// <summary>
    /// A visitor of the traced site, with its display name and number and the node it is on.
    /// </summary>
    public class Visitor
    {
        public Visitor(string id, string name, Node node, DateTime created, int number, string referrer)
        {
            Id = id;
            Name = name;
            CurrentNode = node;
            Created = created;
            LastActivity = created;
            Number = number;
            Referrer = referrer;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public DateTime Created { get; private set; }
        public int Number { get; private set; }
        public string Referrer { get; private set; }
        public string IP { get; set; }
        public DateTime LastActivity { get; set; }
        public Node CurrentNode { get; set; }
    }
}
