/*
 * Parses bound text into a CornerRadius for data binding. All whitespace is stripped, then the
 * text must be one, two or four comma-separated numbers, each parsed with the binding culture; any
 * other shape throws NotSupportedException. ConvertBack only returns the value's ToString text.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Globalization;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class ConvertToCornerRadius : IValueConverter
    {
        private static readonly Regex quadValueRegex = new Regex(@"^(-?\d*\.?\d*),(-?\d*\.?\d*),(-?\d*\.?\d*),(-?\d*\.?\d*)$", RegexOptions.IgnoreCase);
        private static readonly Regex doubleValueRegex = new Regex(@"^(-?\d*\.?\d*),(-?\d*\.?\d*)$", RegexOptions.IgnoreCase);
        private static readonly Regex singleValueRegex = new Regex(@"^(-?\d*\.?\d*)$", RegexOptions.IgnoreCase);
        private static readonly Regex whitespaceRegex = new Regex(@"\s*", RegexOptions.IgnoreCase);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CornerRadius returnValue = new CornerRadius();
            MatchCollection matches;

            string valueString = value.ToString();
            // Stripping first lets " 4, 8 " become "4,8", since the anchored patterns allow no
            // spaces.
            valueString = whitespaceRegex.Replace(valueString, "");

            if (singleValueRegex.IsMatch(valueString))
            {
                matches = singleValueRegex.Matches(valueString);
                returnValue = new CornerRadius(System.Convert.ToDouble(matches[0].Groups[1].Captures[0].Value, culture));
            }
            else if (quadValueRegex.IsMatch(valueString))
            {
                matches = quadValueRegex.Matches(valueString);
                returnValue = new CornerRadius(System.Convert.ToDouble(matches[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[2].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[3].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[4].Captures[0].Value, culture));
            }
            else if (doubleValueRegex.IsMatch(valueString))
            {
                matches = doubleValueRegex.Matches(valueString);
                // Two values a,b fill CornerRadius order TopLeft, TopRight, BottomRight,
                // BottomLeft as a,b,a,b: "4,8" rounds TopLeft and BottomRight by 4, TopRight and
                // BottomLeft by 8.
                returnValue = new CornerRadius(System.Convert.ToDouble(matches[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[2].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[2].Captures[0].Value, culture));
            }
            else
            {
                throw new NotSupportedException("Cannot convert \"" + value.ToString() + "\" to CornerRadius");
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString();
        }
    }
}
