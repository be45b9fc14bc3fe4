/*
 * Logs into a web forms login page to get the value of a login cookie, caching it through
 * CookieData keyed by login address and credentials. On a cache miss it fetches the page and
 * copies the hidden view state, event validation and anti-forgery fields from its HTML. It then
 * posts them back with the user name and password and reads the cookie from the reply. Any failure
 * on the way is logged and yields an empty string.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using log4net;
using System.Web;
using System.Runtime.Remoting.Contexts;
using WebCaptLib.Log;

namespace IECaptWCF
{
    public class CredentialCookieFinder
    {
        public CredentialCookieFinder()
        {
        }

        public string FindCookie(string url, string username, string password)
        {
            var loginaspx = url + "/util/login.aspx";
            return FindCookie(url, username, password, loginaspx);
        }

        public string FindCookie(string url, string username, string password, string loginurl)
        {
                // The cache key is the login address, not url.
                var token = CookieData.GetToken(loginurl, username, password);
                if (!string.IsNullOrEmpty(token))
                {
                    LogWriter.Debug(string.Format("Got cached cookie for url {0}", url));

                    return token;
                }

                try
                {
                    var pname_username = "ctl00%24FullRegion%24LoginControl%24UserName";
                    var pname_password = "ctl00%24FullRegion%24LoginControl%24Password";
                    var pname_login = "ctl00%24FullRegion%24LoginControl%24Login";

                    var viewstate = "";
                    var pagecontent = "";
                    var found = false;
                    var cookie = new CookieContainer();

                    var request = (HttpWebRequest)WebRequest.Create(loginurl);
                    // Redirects are not followed, so the cookies read are those on the server's
                    // direct reply to this request.
                    request.AllowAutoRedirect = false;
                    request.CookieContainer = cookie;
                    request.Method = "GET";

                    var response = (HttpWebResponse)request.GetResponse();
                    // Only the cookies set by the GET reply are carried into the POST.
                    cookie = new CookieContainer();
                    cookie.Add(response.Cookies);

                    var sr = new StreamReader(response.GetResponseStream());
                    pagecontent = sr.ReadToEnd();
                    sr.Close();

                    response.Close();

                    LogWriter.Debug(string.Format("Got login html for url {0} html {1}", url, pagecontent));

                    //<input type="hidden" name="__VIEWSTATE" id="__VIEWSTATE" value="..." />
                    var strIndex = pagecontent.Substring(pagecontent.IndexOf("id=\"__VIEWSTATE\""));
                    strIndex = strIndex.Substring(strIndex.IndexOf("value=\""));
                    strIndex = strIndex.Substring(strIndex.IndexOf("\"") + 1);
                    strIndex = strIndex.Substring(0, strIndex.IndexOf("\""));
                    viewstate = strIndex;

                    LogWriter.Debug(string.Format("Got login viewstate for url {0} viewstate:{1}", url, viewstate));

                    found = false;
                    // When the page lacks the login control name, an extra button field is added
                    // to the post below.
                    if (pagecontent.IndexOf(pname_login) >= 0)
                    {
                        found = true;
                    }

                    var eventvalidation = "";
                    //<input type="hidden" name="__EVENTVALIDATION" id="__EVENTVALIDATION" value="..." />
                    if (pagecontent.IndexOf("id=\"__EVENTVALIDATION\"") >= 0)
                    {
                        strIndex = pagecontent.Substring(pagecontent.IndexOf("id=\"__EVENTVALIDATION\""));
                        strIndex = strIndex.Substring(strIndex.IndexOf("value=\""));
                        strIndex = strIndex.Substring(strIndex.IndexOf("\"") + 1);
                        strIndex = strIndex.Substring(0, strIndex.IndexOf("\""));
                        eventvalidation = strIndex;
                    }
                    else
                    {
                        eventvalidation = "";
                    }

                    if (pagecontent.IndexOf("id=\"__EVENTVALIDATION\"") >= 0)
                    {
                        LogWriter.Debug(string.Format("Got login eventvalidation for url {0} viewstate:{1}", url, eventvalidation));
                    }


                    request = (HttpWebRequest)WebRequest.Create(loginurl);
                    request.AllowAutoRedirect = false;
                    request.CookieContainer = cookie;


                    // Field names are already percent-encoded ('$' as %24); values are encoded
                    // here.
                    var postData = "__LASTFOCUS=&__EVENTTARGET=&__EVENTARGUMENT=&__VIEWSTATE=" 
                        + System.Web.HttpUtility.UrlEncode(viewstate) 
                        + "&__EVENTVALIDATION=" +System.Web.HttpUtility.UrlEncode(eventvalidation)
                        + "&" + pname_username + "=" + System.Web.HttpUtility.UrlEncode(username) 
                        + "&" + pname_password + "=" + System.Web.HttpUtility.UrlEncode(password);
                    if (found == false)
                    {
                        postData += "&ctl00%24FullRegion%24LoginControl%24Button1=Log+In";
                    }
                    postData += "&" + pname_login + "=" + System.Web.HttpUtility.UrlEncode("Log In");

                    var antiname = string.Empty;
                    var antivalue = string.Empty;
                    //<input type="hidden" id="__epiAntiForgeryToken_key" value="{name}"/>
                    //<input type="hidden" id="{name}" value="{token}"/>
                    if (pagecontent.IndexOf("id=\"__epiAntiForgeryToken") >= 0)
                    {
                        // The first matching input's value names a second input, whose value is
                        // the token; 7 skips the length of value=".
                        strIndex = pagecontent.Substring(pagecontent.IndexOf("id=\"__epiAntiForgeryToken"));
                        antiname = strIndex.Substring(strIndex.IndexOf("value=\"") + 7);
                        antiname = antiname.Substring(0, antiname.IndexOf("\""));

                        strIndex = pagecontent.Substring(pagecontent.IndexOf("id=\"" + antiname + "\""));
                        antivalue = strIndex.Substring(strIndex.IndexOf("value=\""));
                        antivalue = antivalue.Substring(antivalue.IndexOf("\"") + 1);
                        antivalue = antivalue.Substring(0, antivalue.IndexOf("\""));
                        antivalue = System.Web.HttpUtility.UrlEncode(antivalue);
                        LogWriter.Debug(string.Format("Got __epiAntiForgeryToken_key for url {0}", antiname));
                        postData += "&" + antiname + "=" + antivalue;
                    }
                    
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    byte[] buffer = Encoding.UTF8.GetBytes(postData);
                    // The length is the UTF-8 byte count, which can differ from the string length.
                    request.ContentLength = buffer.Length;
                    Stream PostData = request.GetRequestStream();
                    PostData.Write(buffer, 0, buffer.Length);
                    PostData.Close();

                    response = (HttpWebResponse)request.GetResponse();
                    try
                    {
                        // If the reply has no such cookie, the indexer returns null and reading
                        // Value throws, which ends in the empty-string result; the finally still
                        // closes the response.
                        token = response.Cookies[".EPiServerLogin"].Value;
                    }
                    finally
                    {
                        response.Close();
                    }
                    // Only successful logins are cached, so a failure is retried on the next call.
                    CookieData.SetToken(loginurl, username, password, token);

                    LogWriter.Debug(string.Format("Got cookie for url {0}", url));

                    return token;

                }
                catch (Exception e)
                {
                    LogWriter.Error(e);
                }

                return string.Empty;
        }
    }
}
