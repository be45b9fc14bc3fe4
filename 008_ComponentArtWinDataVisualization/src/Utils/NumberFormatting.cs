/*
 * Turns a number into display text in one of several styles. It uses a NumberFormatInfo built from
 * a language tag and cached in static fields until a call asks for a different language. The
 * overloads taking XmlLanguage, CultureInfo or no language all reduce to a tag and call the string
 * overload, which also adjusts the currency and percent sign patterns. Abbreviated styles divide
 * by a thousand-based scale chosen by ComputeScaleFactor and insert its letter after the last
 * digit. Time-span styles treat the value as seconds and split it into days, hours, minutes and
 * seconds.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Windows.Markup;

#endregion

namespace ComponentArt.Win.DataVisualization.Utils
{
    /// <summary>
    /// Utility class for performing a variety of number formats.
    /// </summary>
    public static class NumberFormatting
    {
        /// <summary>
        /// Shared by all callers and replaced whenever the language changes, so alternating between
        /// languages rebuilds it at each switch.
        /// </summary>
        private static NumberFormatInfo NumberFormatInfo;
        private static string NumberLanguage;

        /// <summary>
        /// Formats the given number per the given format
        /// </summary>
        /// <param name="number">The number being formatted.</param>
        /// <param name="format">The formatting desired.</param>
        /// <returns>The formatted string.</returns>
        public static string FormatNumber(object number, NumberFormat format)
        {
            // Without a language, en-US is used.
            return FormatNumber(number, format, "en-US");
        }

        /// <summary>
        /// Formats the given number per the given format in the given language.
        /// </summary>
        /// <param name="number">The number being formatted.</param>
        /// <param name="format">The formatting desired.</param>
        /// <param name="language">The language in which to write the number.</param>
        /// <returns>The formatted string.</returns>
        public static string FormatNumber(object number, NumberFormat format, System.Windows.Markup.XmlLanguage language)
        {
            // IetfLanguageTag gives a tag such as en-US, which the string overload passes to
            // CultureInfo.
            return FormatNumber(number, format, language.IetfLanguageTag);
        }

        /// <summary>
        /// Formats the given number per the given format in the given language.
        /// </summary>
        /// <param name="number">The number being formatted.</param>
        /// <param name="format">The formatting desired.</param>
        /// <param name="culture">The language in which to write the number.</param>
        /// <returns>The formatted string.</returns>
        public static string FormatNumber(object number, NumberFormat format, System.Globalization.CultureInfo culture)
        {
            return FormatNumber(number, format, culture.Name);
        }

        /// <summary>The default currency format has an positive sign with a negative sign (for negative numbers), but no space. That format just looks odd</summary>
        /// <param name="number">The number being formatted.</param>
        /// <param name="format">The formatting desired.</param>
        /// <param name="language">The language in which to write the number.</param>
        /// <returns>The formatted string.</returns>
        public static string FormatNumber(object number, NumberFormat format, string language)
        {
            // Rebuilds the cache only on first use or when the language changes; a request for the
            // same language reuses the adjusted object.
            if (NumberFormatInfo == null || NumberLanguage != language)
            {
                // An empty tag, such as the invariant culture's Name, is replaced with en-US.
                if (string.IsNullOrEmpty(language))
                {
                    language = "en-US";
                }

                NumberLanguage = language;
                // A CultureInfo created with new is writable, so its NumberFormat can be adjusted
                // below without touching the shared system culture objects.
                NumberFormatInfo = new CultureInfo(language).NumberFormat;
                // Pattern 1 puts the minus sign before the currency symbol with no space, for
                // example -$1,234 in en-US.
                NumberFormatInfo.CurrencyNegativePattern = 1;
                // Percent pattern 1 leaves out the space, giving 45% rather than 45 %, and -45%
                // for negatives.
                NumberFormatInfo.PercentPositivePattern = 1;
                NumberFormatInfo.PercentNegativePattern = 1;
            }

            // d is the numeric view used for the integral check and for time spans; the other
            // styles format the original object.
            double d = double.NaN;
            if (number == null)
            {
                // Null counts as zero for those uses.
                d = 0;
            }
            else if (number is double)
            {
                d = (double)number;
            }
            else
            {
                // Other types go through their text form in the current culture. Text that does
                // not parse leaves d at 0, because TryParse sets it to 0 on failure.
                double.TryParse(number.ToString(), out d);
            }

            double flooredDouble;
            switch (format)
            {
                case NumberFormat.General:
                    if (d != double.NaN)
                    {
                        // For example, 5 floors to 5, a difference of 0, so it prints as "5" with
                        // no decimals. 5.25 falls through to "n" and prints "5.25" in en-US.
                        flooredDouble = Math.Floor(d);

                        // If the number is TRULY integral
                        if (d - flooredDouble == 0)
                        {
                            // Treat it like an Integer
                            return String.Format(NumberFormatInfo, "{0:n0}", number);
                        }
                    }

                    return String.Format(NumberFormatInfo, "{0:n}", number);
                case NumberFormat.DefaultCurrency:
                    // c0 rounds to whole currency units, so 1234.6 gives "$1,235" in en-US; c
                    // keeps the culture's default decimals.
                    return String.Format(NumberFormatInfo, "{0:c0}", number);
                case NumberFormat.DefaultCurrencyWithDecimals:
                    return String.Format(NumberFormatInfo, "{0:c}", number);
                case NumberFormat.Abbreviated:
                    // The three format strings run from most to least precise;
                    // AbbreviatedTextForValue picks one so the scaled figure shows about three
                    // digits.
                    return AbbreviatedTextForValue(NumberFormatInfo, number, new string[] { "n2", "n1", "n0" });
                case NumberFormat.AbbreviatedDefaultCurrency:
                    return AbbreviatedTextForValue(NumberFormatInfo, number, new string[] { "c2", "c1", "c0" });
                case NumberFormat.Percent:
                    // p multiplies by 100, so 0.456 gives "46%" here and "45.60%" with p.
                    return String.Format(NumberFormatInfo, "{0:p0}", number);
                case NumberFormat.PercentWithDecimals:
                    return String.Format(NumberFormatInfo, "{0:p}", number);
                case NumberFormat.GeneralWithoutDecimals:
                    return String.Format(NumberFormatInfo, "{0:n0}", number);
                case NumberFormat.TimeSpanGeneral:
                    // All three time-span styles go through FormatTimeSpan, which reads d as a
                    // count of seconds.
                    return FormatTimeSpan(d, format);
                case NumberFormat.TimeSpanHoursAndMinutes:
                    return FormatTimeSpan(d, format);
                case NumberFormat.TimeSpanMinutesAndSeconds:
                    return FormatTimeSpan(d, format);
                default:
                    // Styles not handled above fall back to the object's own text, or an empty
                    // string for null.
                    if (number != null)
                        return number.ToString();

                    return "";
            }
        }

        /// <summary>
        /// Example with 93,784 seconds: the quotient by 86,400 gives 1 day. The remainder, 7,384,
        /// gives 2 hours. 93,784 mod 3,600 is 184, which gives 3 minutes and 4 seconds. The result
        /// is "1:02:03:04" for the general style, "26:03" for hours and minutes, or "1563:04" for
        /// minutes and seconds.
        /// </summary>
        private static string FormatTimeSpan(double value, NumberFormat format)
        {
            // Rounding first makes every later part a whole number, so Ceiling on the seconds
            // leaves them unchanged.
            double roundedValue = Math.Round(value);
            double days = Math.Floor(roundedValue / 86400);
            double intermediate = roundedValue % 86400;
            double hours = Math.Floor(intermediate / 3600);
            // Taking the remainder by 3,600 from the whole value works because a day is an exact
            // number of hours.
            intermediate = roundedValue % 3600;
            double minutes = Math.Floor(intermediate / 60);
            double secAndMS = intermediate % 60;
            double seconds = Math.Ceiling(secAndMS);

            if (format == NumberFormat.TimeSpanHoursAndMinutes)
            {
                // Days fold into the hours, so spans over a day show more than 24 hours. The "00"
                // format pads to two digits but never cuts extra digits.
                double totalHours = days * 24 + hours;
                return totalHours.ToString("00") + ":" + minutes.ToString("00");
            }
            else if (format == NumberFormat.TimeSpanMinutesAndSeconds)
            {
                double totalMinutes = (days * 24 + hours) * 60 + minutes;
                return totalMinutes.ToString("00") + ":" + seconds.ToString("00");
            }

            // The days field appears only when there is at least one full day; otherwise the
            // result is hh:mm:ss.
            if (days > 0)
            {
                return days + ":" + hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
            }

            return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
        }

        private static string AbbreviatedTextForValue(NumberFormatInfo nfi, object number, string[] formatStrings)
        {
            // Parsing with the invariant culture means a number given as a string must use a dot
            // as its decimal separator.
            double value = Convert.ToDouble(number, CultureInfo.InvariantCulture);
            string sizeText = string.Empty;
            const int rawSizeIdx = 0;
            const int scaleIdx = 1;
            object[] scaleInfo = ComputeScaleFactor(value);

            double scaledValue = value / (double)scaleInfo[rawSizeIdx];
            string scaleConstant = (string)scaleInfo[scaleIdx];

            // Abbreviations never show more than 3 significant digits;
            // force the precision on the numeric format based on the relative magnitude of the value
            var valueStr = scaledValue.ToString("n0");
            // The digit count of the rounded scaled value picks the precision. 1.2346 rounds to
            // "1" and uses the first format, 45.6 rounds to "46" and uses the second, and 456 uses
            // the third, giving 1.23M, 45.6K and 456K.
            string numberFormatString = valueStr.Length < 2 ? formatStrings[0] :
                (valueStr.Length < 3 ? formatStrings[1] : formatStrings[2]);

            sizeText = String.Format(nfi, "{0:" + numberFormatString + "}", scaledValue);
            if (!string.IsNullOrEmpty(scaleConstant) && sizeText.Length > 0)
            {
                // Tack the scaleConstant between the last digit and the currency symbol, if present
                int charIdx = sizeText.Length - 1;
                // Walks back past trailing non-digits, such as a currency symbol and space that
                // follow the number. If no digit is found, the index ends at -1 and the letter
                // goes at the start.
                while (charIdx >= 0 && !char.IsDigit(sizeText[charIdx]))
                {
                    charIdx--;
                }

                // For example, "$1.23" becomes "$1.23M", and a culture that writes the symbol
                // last, as in "1,23 €", gets "1,23M €".
                sizeText = sizeText.Insert(charIdx + 1, scaleConstant);
            }

            return sizeText;
        }

        /// <summary>
        /// Picks the largest of thousand, million, billion and trillion that is not above the
        /// magnitude. It uses the absolute value, so negative numbers scale the same way. Below
        /// 1,000 the divisor is 1 and the suffix is empty, so no letter is inserted. Slot 0 holds
        /// the divisor, slot 1 the suffix letter and slot 2 the full name.
        /// </summary>
        private static object[] ComputeScaleFactor(double referenceValue)
        {
            const int rawSizeIdx = 0;
            const int scaleIdx = 1;
            const int nameIdx = 2;

            object[] retVal = new object[3];

            if (Math.Abs(referenceValue) >= 1e12)
            {
                retVal[rawSizeIdx] = 1e12;
                retVal[scaleIdx] = "T";
                retVal[nameIdx] = "Trillion";
            }
            else if (Math.Abs(referenceValue) >= 1e9)
            {
                retVal[rawSizeIdx] = 1e9;
                retVal[scaleIdx] = "B";
                retVal[nameIdx] = "Billion";
            }
            else if (Math.Abs(referenceValue) >= 1e6)
            {
                retVal[rawSizeIdx] = 1e6;
                retVal[scaleIdx] = "M";
                retVal[nameIdx] = "Million";
            }
            else if (Math.Abs(referenceValue) >= 1000)
            {
                retVal[rawSizeIdx] = 1000.0;
                retVal[scaleIdx] = "K";
                retVal[nameIdx] = "Thousand";
            }
            else
            {
                retVal[rawSizeIdx] = 1.0;
                retVal[scaleIdx] = "";
                retVal[nameIdx] = "";
            }

            return retVal;
        }
    }
}
