// Example for part 013: serves this folder (Default.aspx, a page with a Scheduler and a
// SchedulerGridView) through Mono's System.Web on 127.0.0.1 at the port in App.config, until stopped.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace SchedulerExample
{
    public static class Program
    {
        public static void Main()
        {
            // This program is built into the site's bin folder.
            string site = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            host.Serve("http://127.0.0.1:" + ConfigurationManager.AppSettings["port"] + "/");
        }
    }

    /// <summary>Runs in the site's application domain and hands each request to System.Web.</summary>
    public class Host : MarshalByRefObject
    {
        public void Serve(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Serving " + HttpRuntime.AppDomainAppPath + " at " + prefix);
            while (true)
            {
                HttpRuntime.ProcessRequest(new ListenerRequest(listener.GetContext()));
            }
        }

        public override object InitializeLifetimeService() { return null; }
    }

    /// <summary>A request taken by the HttpListener; the response goes back through it.</summary>
    public class ListenerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext context;

        public ListenerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath == "/" ? "Default.aspx" : context.Request.Url.AbsolutePath.Substring(1),
                   context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            this.context = context;
        }

        public override string GetHttpVerbName() { return context.Request.HttpMethod; }

        public override string GetKnownRequestHeader(int index) { return context.Request.Headers[GetKnownRequestHeaderName(index)]; }

        public override void SendStatus(int statusCode, string statusDescription) { context.Response.StatusCode = statusCode; }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderContentLength) context.Response.ContentLength64 = long.Parse(value);
            else context.Response.AddHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value) { context.Response.AddHeader(name, value); }

        public override void SendResponseFromMemory(byte[] data, int length) { context.Response.OutputStream.Write(data, 0, length); }

        public override void EndOfRequest() { context.Response.Close(); }
    }
}
