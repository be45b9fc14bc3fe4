/*
 * Checks number formatting in a named culture, the text form of time spans given in seconds, the
 * fallback for formats with no case of their own, and two converters that must read back what they
 * write, whatever the current culture. Each test that switches CurrentCulture restores it in a
 * finally block. The setting stays on the thread and would otherwise carry over into later tests.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using ComponentArt.Win.DataVisualization.Utils;
using Xunit;

namespace Tests.P008
{
    public class NumberFormattingTests
    {
        // Under Mono a direct call binds by comparing every FormatNumber overload's signature, and
        // one of them takes PresentationCore's XmlLanguage, which Mono lacks; the string-language
        // overload is therefore found by reflection, skipping the overload it cannot load.
        private static string Format(object number, NumberFormat format)
        {
            MethodInfo method = typeof(NumberFormatting).GetMethods().First(m =>
            {
                try
                {
                    ParameterInfo[] p = m.GetParameters();
                    // This picks the first public FormatNumber that has exactly three parameters,
                    // the third a string. First throws if no method matches.
                    return m.Name == "FormatNumber" && p.Length == 3 && p[2].ParameterType == typeof(string);
                }
                catch (FileNotFoundException)
                {
                    return false;
                }
            });
            // The target is null because the method is static. The en-US language gives the comma
            // thousands separator and the dollar sign checked below.
            return (string)method.Invoke(null, new object[] { number, format, "en-US" });
        }

        [Fact]
        public void FormatsInTheGivenLanguage()
        {
            Assert.Equal("5", Format(5.0, NumberFormat.General));
            Assert.Equal("5.25", Format(5.25, NumberFormat.General));
            // Currency drops the fraction here, so -1234.4 shows as -$1,234. Percent multiplies by
            // 100 and rounds, so 0.456 becomes 46%.
            Assert.Equal("-$1,234", Format(-1234.4, NumberFormat.DefaultCurrency));
            Assert.Equal("46%", Format(0.456, NumberFormat.Percent));
        }

        [Fact]
        public void TimeSpansCountSecondsAndFoldDaysIntoHours()
        {
            // 93784 seconds is 1 day (86400) + 2 h (7200) + 3 min (180) + 4 s. The
            // hours-and-minutes form folds the day into 26 hours and drops the seconds. 65 s has
            // no day part, so it gives 00:01:05.
            Assert.Equal("1:02:03:04", Format(93784.0, NumberFormat.TimeSpanGeneral));
            Assert.Equal("26:03", Format(93784.0, NumberFormat.TimeSpanHoursAndMinutes));
            Assert.Equal("00:01:05", Format(65.0, NumberFormat.TimeSpanGeneral));
        }

        [Fact]
        public void FormatsWithoutACaseOfTheirOwnGiveTheNumbersText()
        {
            Assert.Equal("12.5", Format("12.5", NumberFormat.Decimal));
            // A string passes through as its own text, and null gives an empty string rather than
            // throwing.
            Assert.Equal("", Format(null, NumberFormat.None));
        }

        [Fact]
        public void DoubleCollectionKeepsDecimalPointsAndSigns()
        {
            // Under the invariant culture, values are separated by spaces and use a decimal point.
            var values = (System.Collections.ObjectModel.ObservableCollection<double>)new DoubleCollectionTypeConverter()
                .ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, "1.5 -2");

            Assert.Equal(new[] { 1.5, -2 }, values.ToArray());

            // Where the culture writes a decimal comma, what ConvertTo writes still reads back.
            var saved = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var converter = new DoubleCollectionTypeConverter();
                // Both calls pass a null culture, so the whole round trip runs under the de-DE
                // current culture.
                object text = converter.ConvertTo(null, null, values, typeof(string));
                Assert.Equal(new[] { 1.5, -2 }, ((System.Collections.ObjectModel.ObservableCollection<double>)converter.ConvertFrom(null, null, text)).ToArray());
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void ColorShiftReadsFractionalPercentagesInAnyCulture()
        {
            var saved = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var shift = (ComponentArt.Win.DataVisualization.Common.ColorShift)new ComponentArt.Win.DataVisualization.Common.ColorShiftConverter()
                    .ConvertFrom(null, null, "B-12.5 H2.5");
                // Percentages become fractions: B-12.5 gives a brightness shift of -0.125 and H2.5
                // a hue shift of 0.025. This holds even though de-DE writes a decimal comma.
                Assert.Equal(-0.125, shift.BrightnessShift, 10);
                Assert.Equal(0.025, shift.HueShift, 10);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
