using System.Runtime.Serialization;

namespace EPiServer.Trace.Models
{
    /// <summary>
    /// A node (page) of the traced site, as the trace service sends it.
    /// </summary>
    [DataContract]
    public class Node
    {
        [DataMember]
        public string Id { get; set; }
    }
}
