/*
 * Reads a decrypted token as two tick counts separated by '|', giving the start and end of a date
 * range.
 */
using System;
using System.Security.Cryptography;

namespace ComponentArt.Silverlight.UI
{
    internal class DateRangeToken : TokenBase
    {
        DateTime _start;
        DateTime _end;

        internal DateTime Start { get { return _start; } }
        internal DateTime End { get { return _end; } }

        internal DateRangeToken(string token) : base(token)
        {
            string[] startEnd = this.PlainText.Split(new char[] { '|' });
            _start = new DateTime(long.Parse(startEnd[0]));
            _end = new DateTime(long.Parse(startEnd[1]));
        }

        /// <summary>
        /// Both ends are inclusive and are compared with local time.
        /// </summary>
        internal bool IsCurrent { get { return _start <= DateTime.Now && DateTime.Now <= _end; } }
    }
}
