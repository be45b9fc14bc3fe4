namespace EPiServer.Trace.Silverlight.Models
{
    /// <summary>
    /// The visitors that a site tree shows.
    /// </summary>
    public class VisitorsViewModel
    {
    }
}
