using System.Runtime.Serialization;

namespace EPiServer.Trace.Models
{
    /// <summary>
    /// Estimated clients and hits per hour of the traced site.
    /// </summary>
    [DataContract]
    public class SiteStatistics
    {
        public SiteStatistics(int clientsPerHour, int hitsPerHour)
        {
            ClientsPerHour = clientsPerHour;
            HitsPerHour = hitsPerHour;
        }

        [DataMember]
        public int ClientsPerHour { get; set; }

        [DataMember]
        public int HitsPerHour { get; set; }
    }
}
