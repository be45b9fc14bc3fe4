using System.Runtime.Serialization;

namespace EPiServer.Trace.Models
{
    /// <summary>
    /// What the trace service tells of one visitor.
    /// </summary>
    [DataContract]
    public class VisitorInfo
    {
    }
}
