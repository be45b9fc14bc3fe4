// Stand-in for the browser page renderer that part 014 calls (outside code: it renders a page in
// a browser, which is not had here). It fetches the page, sending the login cookie when one is
// set, and draws the page's title and text on a white image of the size asked, returned as PNG.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace WebCaptLib
{
    public class WebCapt
    {
        public string CookieName { get; set; }
        public string CookieValue { get; set; }

        public Stream CaptureUrl(string url, int width, int height)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (!string.IsNullOrEmpty(CookieName) && !string.IsNullOrEmpty(CookieValue))
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(new Cookie(CookieName, CookieValue, "/", request.RequestUri.Host));
            }

            string html;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                html = reader.ReadToEnd();
            }

            var title = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value;
            var body = Regex.Replace(html, @"<(head|script|style)[^>]*>.*?</\1>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            body = Regex.Replace(body, @"<[^>]*>", " ");
            body = Regex.Replace(HttpUtility.HtmlDecode(body), @"\s+", " ").Trim();

            var ms = new MemoryStream();
            using (var bitmap = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bitmap))
            using (var titleFont = new Font(FontFamily.GenericSansSerif, 32, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var textFont = new Font(FontFamily.GenericSansSerif, 16, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                var titleHeight = title.Length > 0 ? 48 : 0;
                g.DrawString(HttpUtility.HtmlDecode(title).Trim(), titleFont, Brushes.Black, new RectangleF(8, 8, width - 16, titleHeight));
                g.DrawString(body, textFont, Brushes.Black, new RectangleF(8, 8 + titleHeight, width - 16, height - 16 - titleHeight));
                bitmap.Save(ms, ImageFormat.Png);
            }
            ms.Position = 0;
            return ms;
        }
    }
}
