/*
 * Holds a URL with a timeout and a login cookie name and value.
 */
namespace IECaptWCF
{
    public class UrlSettings
    {
        public int ID { get; set; }
        public string URL { get; set; }
        public int Timeout { get; set; }
        public string LoginCookieName { get; set; }
        public string LoginCookieValue { get; set; }
    }
}
