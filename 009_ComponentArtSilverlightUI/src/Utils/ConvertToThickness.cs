/*
 * Parses bound text into a Thickness: all whitespace is removed, then one, two or four
 * comma-separated numbers are read with the binding culture. Any other shape throws
 * NotSupportedException, and ConvertBack just returns the value's ToString text.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class ConvertToThickness : IValueConverter
    {
        private static readonly Regex quadValueRegex = new Regex(@"^(-?\d*\.?\d*),(-?\d*\.?\d*),(-?\d*\.?\d*),(-?\d*\.?\d*)$", RegexOptions.IgnoreCase);
        private static readonly Regex doubleValueRegex = new Regex(@"^(-?\d*\.?\d*),(-?\d*\.?\d*)$", RegexOptions.IgnoreCase);
        private static readonly Regex singleValueRegex = new Regex(@"^(-?\d*\.?\d*)$", RegexOptions.IgnoreCase);
        private static readonly Regex whitespaceRegex = new Regex(@"\s*", RegexOptions.IgnoreCase);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Thickness returnValue = new Thickness();
            MatchCollection matches;

            string valueString = value.ToString();
            valueString = whitespaceRegex.Replace(valueString, "");

            if (singleValueRegex.IsMatch(valueString))
            {
                matches = singleValueRegex.Matches(valueString);
                // One value sets all four sides: "6" gives Left, Top, Right and Bottom of 6.
                returnValue = new Thickness(System.Convert.ToDouble(matches[0].Groups[1].Captures[0].Value, culture));
            }
            else if (quadValueRegex.IsMatch(valueString))
            {
                matches = quadValueRegex.Matches(valueString);
                // Four values map in order to Left, Top, Right, Bottom.
                returnValue = new Thickness(System.Convert.ToDouble(matches[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[2].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[3].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[4].Captures[0].Value, culture));
            }
            else if (doubleValueRegex.IsMatch(valueString))
            {
                matches = doubleValueRegex.Matches(valueString);
                // Thickness takes Left, Top, Right, Bottom, so a,b becomes a,b,a,b: "10,5" gives
                // Left and Right 10, Top and Bottom 5.
                returnValue = new Thickness(System.Convert.ToDouble(matches[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[2].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(matches[0].Groups[2].Captures[0].Value, culture));
            }
            else
            {
                throw new NotSupportedException("Cannot convert \"" + value.ToString() + "\" to Thickness");
            }
            
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString();
        }
    }
}
