using System.Runtime.Serialization;

namespace EPiServer.Trace.Models
{
    /// <summary>
    /// A route that visitors take between two nodes of the site.
    /// </summary>
    [DataContract]
    public class Transfer
    {
    }
}
