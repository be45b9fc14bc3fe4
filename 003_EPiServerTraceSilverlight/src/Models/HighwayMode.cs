/*
 * Highway display modes; Off has value zero, so it is the default.
 */
namespace EPiServer.Trace.Silverlight.Models
{
    public enum HighwayMode
    {
        Off,
        Global,
        To,
        From
    }
}
