namespace EPiServer.Trace.Silverlight.Controls
{
    /// <summary>
    /// A node of the site as a site tree shows it.
    /// </summary>
    public class NodeShape
    {
    }
}
