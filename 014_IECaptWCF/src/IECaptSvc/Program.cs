using System;
using System.ServiceModel.Web;
using System.Threading;

namespace IECaptSvc
{
    // Part 014's start: hosts the service at the base address in App.config until the process is stopped.
    internal static class Program
    {
        private static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            var host = new WebServiceHost(typeof(IECaptWCF));
            host.Open();
            Console.WriteLine("Serving at " + host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
