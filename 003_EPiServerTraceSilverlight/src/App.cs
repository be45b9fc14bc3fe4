using System.Windows;

namespace EPiServer.Trace.Silverlight
{
    /// <summary>
    /// The trace app's start.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Minutes without activity after which a visitor is removed from the history.
        /// </summary>
        public static double RemoveFromHistoryAfter = 20;
    }
}
