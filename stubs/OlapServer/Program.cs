// Stand-in for an OLAP server (outside code, not had here): the program start. It serves the
// sample cube over XMLA at http://127.0.0.1:PORT/, PORT being the first argument or the "port"
// setting of OlapServer.exe.config, until Enter is pressed (with no input, until it is stopped).
using System;
using System.Configuration;
using System.Threading;

namespace OlapServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["port"]);
            XmlaServer server = new XmlaServer(port);
            server.Start();
            Console.WriteLine("XMLA endpoint at {0}, catalog {1}, cube {2}. Press Enter to stop.", server.Uri, SampleCube.CatalogName, SampleCube.CubeName);
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
        }
    }
}
