using System.Runtime.Serialization;

namespace EPiServer.Trace.Models
{
    /// <summary>
    /// Base of the messages sent between the trace app and the duplex service. The callback that
    /// brings visitor messages to the app names no known types of its own, so they are named here.
    /// </summary>
    [DataContract]
    [KnownType(typeof(VisitorMessageData))]
    public class DuplexMessage
    {
    }
}
