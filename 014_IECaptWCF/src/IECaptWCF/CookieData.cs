/*
 * Keeps login cookie values in one static list shared by all callers, keyed by URL, user name and
 * password. Both public methods take the same lock. Each lookup first drops entries whose time has
 * passed, and a stored token lives 60 seconds from its last SetToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IECaptWCF
{
    internal class CookieData
    {
        private const int _expiration = 60;
        private static IList<CookieData> _list = new List<CookieData>();
        private static readonly object _sync = new object();

        private string Url { get; set; }
        private string Username { get; set; }
        private string Password { get; set; }
        private string Token { get; set; }
        private DateTime Expires { get; set; }

        private CookieData()
        {}

        private static void RemoveExpired()
        {
            var list = from item in _list where item.Expires < DateTime.Now select item;
            list.ToList().ForEach(item => _list.Remove(item));
        }

        /// <summary>
        /// On a miss this returns a new object that is not in the list, so GetToken yields null and
        /// SetToken adds it.
        /// </summary>
        private static CookieData FindData(string url, string username, string password)
        {
            RemoveExpired();

            var list = from item in _list where item.Url == url && item.Username == username && item.Password == password select item;
            var data = list.FirstOrDefault();

            if (data == null)
            {
                data = new CookieData { Url = url, Username = username, Password = password };
            }

            return data;
        }

        public static string GetToken(string url, string username, string password)
        {
            lock (_sync)
            {
                return FindData(url, username, password).Token;
            }
        }

        public static void SetToken(string url, string username, string password, string token)
        {
            lock (_sync)
            {
                var data = FindData(url, username, password);
                data.Token = token;
                data.Expires = DateTime.Now.AddSeconds(_expiration);

                // Removing then adding moves an existing entry to the end, or appends a new one;
                // Remove on an absent entry changes nothing.
                _list.Remove(data);
                _list.Add(data);
            }
        }
    }
}
