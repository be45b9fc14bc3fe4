using System.Runtime.Serialization;

namespace EPiServer.Trace.Models
{
    /// <summary>
    /// Base of the messages sent between the trace app and the duplex service.
    /// </summary>
    [DataContract]
    public class DuplexMessage
    {
    }
}
