/*
 * Runs the thumbnail web service and the login-cookie finder against small local HTTP sites and
 * checks what they send and return. LocalSite listens on a free loopback port and hands each
 * request to a handler on a background thread, counting requests so tests can tell how often a
 * site was hit. IECaptWCFTests hosts the service on a second free port for each test, asks
 * Url2Image for a thumbnail of a local page and decodes the PNG. CredentialCookieFinderTests serve
 * a login form and check the posted fields, the returned cookie and when an earlier answer is
 * reused instead of logging in again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using IECaptSvc;
using IECaptWCF;
using Xunit;

namespace Tests.P014
{
    // A small site on 127.0.0.1 answering every request through the given handler; counts requests.
    internal sealed class LocalSite : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Action<HttpListenerContext> handler;
        public readonly string BaseUrl;
        /// <summary>
        /// Incremented with Interlocked on the serving thread and read by the test thread once a
        /// call has returned.
        /// </summary>
        public int Requests;

        public LocalSite(Action<HttpListenerContext> handler)
        {
            this.handler = handler;
            // HttpListener prefixes must end with a slash, so BaseUrl keeps it and callers trim it
            // where they need the bare root.
            BaseUrl = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            // A background thread, so a thread still blocked in GetContext does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port; its number is read after Start, then
            // Stop frees it for the caller to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static void Write(HttpListenerContext c, string html)
        {
            var bytes = Encoding.UTF8.GetBytes(html);
            c.Response.ContentType = "text/html";
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing the response finishes it; without this the client would keep waiting for
            // more body.
            c.Response.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                // GetContext throws once Dispose has closed the listener, and returning then ends
                // the serving thread.
                try { c = listener.GetContext(); } catch { return; }
                Interlocked.Increment(ref Requests);
                // Requests are handled one at a time on this thread, so a slow handler holds up
                // the next request.
                handler(c);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public class IECaptWCFTests : IDisposable
    {
        /// <summary>
        /// Answers every path with the same page, which has a title and one paragraph of text.
        /// </summary>
        private readonly LocalSite page = new LocalSite(c => LocalSite.Write(c,
            "<html><head><title>Test page</title></head><body><p>Some text of the page.</p></body></html>"));
        private readonly WebServiceHost host;
        private readonly string serviceUrl = "http://127.0.0.1:" + LocalSite.FreePort() + "/";

        public IECaptWCFTests()
        {
            // Url2Image is reached as a plain GET with query parameters under this base address.
            host = new WebServiceHost(typeof(IECaptSvc.IECaptWCF), new Uri(serviceUrl));
            host.Open();
        }

        public void Dispose()
        {
            host.Close();
            page.Dispose();
        }

        private Bitmap Thumbnail(int width, int height)
        {
            var client = new WebClient();
            // The page URL is escaped so that its colon and slashes stay inside the single url
            // query value.
            var data = client.DownloadData(serviceUrl + "Url2Image?url=" + Uri.EscapeDataString(page.BaseUrl + "page.html")
                + "&width=" + width + "&height=" + height);
            // Checks both the declared content type and the format actually decoded from the
            // bytes.
            Assert.Equal("image/png", client.ResponseHeaders[HttpResponseHeader.ContentType]);
            var bitmap = new Bitmap(new MemoryStream(data));
            Assert.Equal(System.Drawing.Imaging.ImageFormat.Png.Guid, bitmap.RawFormat.Guid);
            return bitmap;
        }

        [Fact]
        public void Url2Image_ReturnsPngOfTheRequestedSize()
        {
            using (var thumb = Thumbnail(200, 150))
            {
                Assert.Equal(new Size(200, 150), thumb.Size);
            }
            // One thumbnail means exactly one fetch of the page.
            Assert.Equal(1, page.Requests);
        }

        [Fact]
        public void Url2Image_ZeroSizesGiveTheDefault320x240()
        {
            using (var thumb = Thumbnail(0, 0))
            {
                // A width and height of 0 fall back to 320 by 240.
                Assert.Equal(new Size(320, 240), thumb.Size);
            }
        }

        [Fact]
        public void Url2Image_CropsAWideThumbnailButResizesATallOne()
        {
            // Wider than tall: the top of the page is cut to the ratio and fills the thumbnail.
            using (var wide = Thumbnail(200, 100))
            {
                // An opaque pixel at row 90 of 100 shows the page fills the whole wide thumbnail.
                Assert.Equal(255, wide.GetPixel(100, 90).A);
            }
            // Taller than wide: the page is only resized to the width, the rest stays empty.
            using (var tall = Thumbnail(100, 200))
            {
                Assert.Equal(255, tall.GetPixel(50, 90).A);
                // Row 150 of 200 stays fully transparent below the resized page.
                Assert.Equal(0, tall.GetPixel(50, 150).A);
            }
        }
    }

    public class CredentialCookieFinderTests
    {
        /// <summary>
        /// Only the two hidden fields carry values; the finder must send them back along with user
        /// name and password fields under the same control prefix.
        /// </summary>
        private const string LoginPage =
            "<form><input type=\"hidden\" name=\"__VIEWSTATE\" id=\"__VIEWSTATE\" value=\"vs+1\" />"
            + "<input type=\"hidden\" name=\"__EVENTVALIDATION\" id=\"__EVENTVALIDATION\" value=\"ev2\" />"
            + "<input name=\"ctl00$FullRegion$LoginControl$Login\" /></form>";

        /// <summary>
        /// Serves only /util/login.aspx and answers 404 elsewhere. GET returns the form; POST
        /// passes the body to posted, sets the login cookie when one is given and redirects to the
        /// root.
        /// </summary>
        private static LocalSite LoginSite(string cookie, Action<string> posted, string loginPage = LoginPage)
        {
            return new LocalSite(c =>
            {
                if (c.Request.Url.AbsolutePath != "/util/login.aspx")
                {
                    c.Response.StatusCode = 404;
                    c.Response.Close();
                }
                else if (c.Request.HttpMethod == "POST")
                {
                    posted(new StreamReader(c.Request.InputStream).ReadToEnd());
                    if (cookie != null)
                    {
                        c.Response.AppendHeader("Set-Cookie", ".EPiServerLogin=" + cookie + "; path=/");
                    }
                    c.Response.StatusCode = 302;
                    c.Response.RedirectLocation = "/";
                    c.Response.Close();
                }
                else
                {
                    LocalSite.Write(c, loginPage);
                }
            });
        }

        [Fact]
        public void FindCookie_LogsInOnceAndThenAnswersFromTheCache()
        {
            string body = null;
            using (var site = LoginSite("T0KEN", b => body = b))
            {
                // The finder gets only the site root and must reach the login path from it.
                var url = site.BaseUrl.TrimEnd('/');
                Assert.Equal("T0KEN", new CredentialCookieFinder().FindCookie(url, "editor", "p&ss"));
                // A GET for the form and one POST; a third request would mean the redirect to the
                // root was followed.
                Assert.Equal(2, site.Requests);
                // Form values arrive URL-encoded: "vs+1" as "vs%2b1", "p&ss" as "p%26ss" and each
                // "$" in a field name as "%24".
                Assert.Contains("__VIEWSTATE=vs%2b1", body);
                Assert.Contains("__EVENTVALIDATION=ev2", body);
                Assert.Contains("ctl00%24FullRegion%24LoginControl%24UserName=editor", body);
                Assert.Contains("ctl00%24FullRegion%24LoginControl%24Password=p%26ss", body);

                // A new finder instance answers without any request, so the cached cookie outlives
                // the instance that fetched it.
                Assert.Equal("T0KEN", new CredentialCookieFinder().FindCookie(url, "editor", "p&ss"));
                Assert.Equal(2, site.Requests);
            }
        }

        [Fact]
        public void FindCookie_PostsTheAntiForgeryTokenUnderTheNameItsKeyGives()
        {
            string body = null;
            // The key input's value "af1" names the input that holds the token, so the token "t+k"
            // is posted under the name af1.
            using (var site = LoginSite("T0KEN", b => body = b, LoginPage
                + "<input type=\"hidden\" id=\"__epiAntiForgeryToken_key\" value=\"af1\"/><input type=\"hidden\" id=\"af1\" value=\"t+k\"/>"))
            {
                Assert.Equal("T0KEN", new CredentialCookieFinder().FindCookie(site.BaseUrl.TrimEnd('/'), "editor", "pw"));
                Assert.EndsWith("&af1=t%2bk", body);
            }
        }

        [Fact]
        public void FindCookie_ReturnsEmptyAndCachesNothingWhenNoLoginCookieComes()
        {
            using (var site = LoginSite(null, b => { }))
            {
                var url = site.BaseUrl.TrimEnd('/');
                Assert.Equal(string.Empty, new CredentialCookieFinder().FindCookie(url, "editor", "wrong"));
                Assert.Equal(string.Empty, new CredentialCookieFinder().FindCookie(url, "editor", "wrong"));
                // Two full logins, a GET and a POST each: an empty answer is not cached.
                Assert.Equal(4, site.Requests);
            }
        }

        [Fact]
        public void FindCookie_FreesTheConnectionWhenNoLoginCookieComes()
        {
            using (var site = LoginSite(null, b => { }))
            {
                var url = site.BaseUrl.TrimEnd('/');
                new CredentialCookieFinder().FindCookie(url, "editor", "wrong");
                new CredentialCookieFinder().FindCookie(url, "editor", "wrong");
                // .NET allows only a few open connections per host by default, so responses left
                // open by the failed logins would make this request wait until the 5-second
                // timeout.
                var request = (HttpWebRequest)WebRequest.Create(url + "/util/login.aspx");
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                }
            }
        }
    }
}
