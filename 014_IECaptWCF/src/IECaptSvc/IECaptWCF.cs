/*
 * Serves a web request that turns a page address into a PNG thumbnail of the requested size. When
 * a credential is supplied, it is decrypted using the page's host and split into a user name and
 * password. CredentialCookieFinder then uses these to get a login cookie value, which WebCapt
 * sends with the capture. The captured image is cropped to the requested aspect ratio when it is
 * taller than that ratio, then scaled into a fixed-size bitmap and written to a memory stream as
 * PNG. Any exception is logged, and the caller then gets null instead of an image.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using IECaptWCF;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using log4net;
using System.Drawing.Drawing2D;
using System.Collections.Concurrent;
using System.Runtime.Remoting.Contexts;
using WebCaptLib;
using WebCaptLib.Log;

namespace IECaptSvc
{
    /// <summary>
    /// One service instance handles every call, and calls may run concurrently, so Url2Image keeps
    /// its working state in locals. The cookie cache reached through CredentialCookieFinder is
    /// shared and guarded by its own lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]    
    public class IECaptWCF : IIECaptWCF
    {
        public Stream Url2Image(string url, int width, int height, bool refresh, string credential, string loginurl)
        {
            Stream outStream = null;

            try
            {
                // Zero width or height falls back to 320 or 240 respectively; other values are
                // used as given.
                if (width == 0)
                {
                    width = 320;
                }
                if (height == 0)
                {
                    height = 240;
                }

                LogWriter.Debug("enter for url:" + url);

                outStream = null;

                // take thumbnail
                LogWriter.Debug("start take thumbnail for url:" + url);
                var webCapt = new WebCapt();
                webCapt.CookieName = ".EPiServerLogin";
                webCapt.CookieValue = "";
                if (!string.IsNullOrEmpty(credential))
                {
                    // The URL's host, without any port, is passed as the key argument of Decrypt.
                    var domain = new Uri(url).Host;
                    SimpleEncryption _enc = new SimpleEncryption() ;
                    var entity = _enc.Decrypt(domain, credential);

                    var baseurl = url.Substring(0, url.IndexOf("://") + 3);
                    var domainname = url.Substring(url.IndexOf("://") + 3);
                    if (domainname.IndexOf("/") > 0)
                    {
                        domainname = domainname.Substring(0, domainname.IndexOf("/"));
                    }
                    domainname = baseurl + domainname;

                    // The decrypted text holds user name and password separated by the 'ÿ'
                    // character; without that separator index 1 throws, and the outer catch turns
                    // this into a null result.
                    var username = entity.Split('ÿ')[0];
                    var password = entity.Split('ÿ')[1];
                    string cookievalue = null;
                    if (string.IsNullOrEmpty(loginurl))
                    {
                        cookievalue = new CredentialCookieFinder().FindCookie(domainname, username, password);
                    }
                    else 
                    {
                        Uri loginUri;
                        // A login address that is not absolute, not http or https, or on another
                        // host than url is rejected; the exception is caught below, so the call
                        // returns null.
                        if (!Uri.TryCreate(loginurl, UriKind.Absolute, out loginUri)
                            || (loginUri.Scheme != Uri.UriSchemeHttp && loginUri.Scheme != Uri.UriSchemeHttps)
                            || !string.Equals(loginUri.Host, domain, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new ArgumentException("loginurl must be on the same host as url", "loginurl");
                        }
                        cookievalue = new CredentialCookieFinder().FindCookie(domainname, username, password, loginurl);
                    }

                    // FindCookie returns an empty string when login fails, and the capture then
                    // goes ahead with the empty cookie value.
                    if (!string.IsNullOrEmpty(cookievalue))
                    {
                        webCapt.CookieValue = cookievalue;
                    }
                }

                outStream = webCapt.CaptureUrl(url, 1200, 1200);
                LogWriter.Debug("Got thumbnail for url:" + url);

                // The image reads from outStream during its lifetime, which is why sourceImage is
                // disposed before outStream further down.
                var sourceImage = Image.FromStream(outStream);                



                // if height/width is not fix, decide output by smaller zoom ratio    
                float zoom = (float)height / (float)width;
                // Height the source would need to match the requested aspect ratio; for 320 by
                // 240, zoom is 0.75, so a 1200 by 1600 capture gives 900, which is below 1600 and
                // triggers a crop.
                float renderHeight = sourceImage.Width * zoom;
                bool needCut = false;  // cut the thumbnail by height 
                if (renderHeight < sourceImage.Height)
                    needCut = true;


                // fix devlivery stream lenght type issue when use ms
                // http://forums.iis.net/p/1190495/2071194.aspx
                var ms = new MemoryStream();

                // if need cut, cut thumbnail by given width/height
                //       e.g. width:200, height:400 zoom:2, width:500 height:1000, 
                //            give a 500*1000, cut to 200*400
                Bitmap cutBitmap = null;
                if (needCut)
                {
                    // Cropping keeps the top renderHeight rows at full width, so the result has
                    // exactly the requested aspect ratio before scaling.
                    cutBitmap = new Bitmap(sourceImage.Width, (int)renderHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);                   
                    Graphics tempG = Graphics.FromImage(cutBitmap);
                    tempG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    tempG.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    tempG.DrawImage(sourceImage, 
                        new Rectangle(0, 0, sourceImage.Width, (int)renderHeight),
                        0, 0, sourceImage.Width, (int)renderHeight,
                        GraphicsUnit.Pixel);                    
                    tempG.Dispose();                    
                }
                else
                {
                    // Not cut: the source is already no taller than the target ratio.
                    cutBitmap = new Bitmap(sourceImage);
                }                

                // make thumb as fixed size
                var thumb = new Bitmap(width, height);
                Graphics tempMakeThumbG = Graphics.FromImage(thumb);
                
                tempMakeThumbG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                tempMakeThumbG.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                if (needCut)
                {
                    // draw a cutted thumbnail
                    tempMakeThumbG.DrawImage(cutBitmap, 0, 0, width, height);
                }
                else
                {
                    // if just resize thumbnail, make sure the height of thumbnail
                    // is not exceed fixed height, else images that generally straiger but 
                    // not very long but very wide will appear very strange.
                    float ratio = (float)width / cutBitmap.Width;
                    // Scales to the requested width only; for a 1200 by 800 source and width 320,
                    // ratio is about 0.267 and destHeight is 213, leaving the lower rows of a
                    // 240-high thumbnail unpainted.
                    int destHeight = (int)(cutBitmap.Height * ratio);
                    tempMakeThumbG.DrawImage(cutBitmap, 0, 0, width, destHeight);
                }
                
                thumb.Save(ms, ImageFormat.Png);
                tempMakeThumbG.Dispose();
                thumb.Dispose();
                cutBitmap.Dispose();

                // Rewinds the PNG stream so the response is read from its start.
                ms.Position = 0;
                sourceImage.Dispose();
                outStream.Dispose();

                WebOperationContext.Current.OutgoingResponse.LastModified = DateTime.Now.AddMinutes(1);
                WebOperationContext.Current.OutgoingResponse.ContentType = "image/png";

                outStream = ms;
                                                
            }
            catch (Exception e)
            {
                LogWriter.Error(e);
                outStream = null;
            }
            return outStream;
        }
    }
}
