/*
 * Like the connect message, a DuplexMessage subtype with no data members of its own.
 */
using System.Runtime.Serialization;

namespace EPiServer.Trace.Models
{
    [DataContract]
    public class DisconnectMessage : DuplexMessage
    {
    }
}
