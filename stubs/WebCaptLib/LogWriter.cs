// Stand-in for the logger of the browser page renderer that part 014 calls (outside code, not
// had here): writes through log4net.
using System;
using log4net;

namespace WebCaptLib.Log
{
    public static class LogWriter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LogWriter));

        public static void Debug(string message)
        {
            log.Debug(message);
        }

        public static void Error(Exception e)
        {
            log.Error(e.Message, e);
        }
    }
}
