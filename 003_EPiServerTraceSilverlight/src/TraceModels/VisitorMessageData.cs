using System.Runtime.Serialization;

namespace EPiServer.Trace.Models
{
    /// <summary>
    /// A visitor's hit: who, from where, and the node it is on.
    /// </summary>
    [DataContract]
    public class VisitorMessageData : DuplexMessage
    {
        [DataMember]
        public string VisitorId { get; set; }

        [DataMember]
        public string CurrentNodeId { get; set; }

        [DataMember]
        public string Referrer { get; set; }

        [DataMember]
        public string VisitorHostAddress { get; set; }
    }
}
