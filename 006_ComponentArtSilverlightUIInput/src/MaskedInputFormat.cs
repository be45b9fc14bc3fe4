/*
 * Format provider that returns itself only when asked for an ICustomFormatter, otherwise null;
 * Format ignores the format string and provider and returns arg.ToString().
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Input
{
    internal class MaskedInputFormat : IFormatProvider, ICustomFormatter
    {
        #region IFormatProvider Members
        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }
            return null;
        }
        #endregion

        #region ICustomFormatter Members
        public String Format(string fmt, object arg, IFormatProvider formatProvider)
        {
            String returnValue;
            // A null arg throws NullReferenceException here instead of formatting to an empty
            // string.
            returnValue = arg.ToString();
            return returnValue;
        }
        #endregion
    }
}
