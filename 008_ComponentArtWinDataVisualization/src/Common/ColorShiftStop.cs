/*
 * Describes a gradient as a list of color shifts at offsets and turns it into colors.
 * ColorShiftStop holds one offset and its four shifts as fractions. ColorShiftStopCollection reads
 * and writes a compact text form. It builds a WPF GradientStopCollection by applying each stop's
 * shift to a base color through ColorShift, and it can compute the color at any offset by blending
 * the shifts of neighbouring stops. ColorShiftStopCollectionConverter lets markup supply the text
 * form.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows.Media;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// The offset and the shifts are fractions, the text form's percentages divided by 100.
    /// </summary>
    public class ColorShiftStop
    {
        public ColorShiftStop()
        {
            SaturationShift = 0;
            BrightnesShift = 0;
            HueShift = 0;
            AlphaShift = 0;
        }

        public double Offset { get; set; }
        public double SaturationShift { get; set; }
        public double BrightnesShift { get; set; }
        public double HueShift { get; set; }
        public double AlphaShift { get; set; }
    }

    [TypeConverter(typeof(ColorShiftStopCollectionConverter))]
    public class ColorShiftStopCollection : ObservableCollection<ColorShiftStop>
    {
        public ColorShiftStopCollection()
        {
        }

        public ColorShiftStopCollection(string stringValues)
        {
            ReadFromString(stringValues);
        }

        /// <summary>
        /// Makes one gradient stop per shift stop, in list order; each stop's color is baseColor
        /// with that stop's shifts applied.
        /// </summary>
        public GradientStopCollection GradientStopCollection(Color baseColor)
        {
            var sc = new GradientStopCollection();
            foreach (var s in this)
            {
                var cc = new ColorShift()
                {
                    AlphaShift = s.AlphaShift,
                    HueShift = s.HueShift,
                    SaturationShift = s.SaturationShift,
                    BrightnessShift = s.BrightnesShift
                };
                sc.Add(new GradientStop()
                {
                    Offset = s.Offset,
                    Color = cc.ApplyOn(baseColor)
                });
            }
            return sc;
        }

        /// <summary>
        /// Returns the color at offset by blending the shifts of the two stops around it and then
        /// applying the blended shift, rather than by blending colors. Stops are expected in
        /// ascending offset order. Clamping the index to 1..Count-1 means offsets before the first
        /// stop or after the last are extrapolated from the end pair. Example: stops at 0 with B
        /// 0.2 and at 1 with B -0.2, read at offset 0.25, give index 1, y 0.25 and brightness 0.1.
        /// </summary>
        public Color Interpolate(Color baseColor, double offset)
        {
            if (Count == 0) return baseColor;
            double alphaShift;
            double brightnesShift;
            double saturationShift;
            double hueShift;

            // A single stop gives its own shift at every offset.
            if (this.Count == 1)
            {
                alphaShift = this[0].AlphaShift;
                brightnesShift = this[0].BrightnesShift;
                saturationShift = this[0].SaturationShift;
                hueShift = this[0].HueShift;
            }
            else
            {
                var index = 0;
                for (; index < Count; index++)
                {
                    if (this[index].Offset >= offset) break;
                }
                index = Math.Max(1, Math.Min(Count - 1, index));
                var y = (offset - this[index - 1].Offset) / (this[index].Offset - this[index - 1].Offset);

                alphaShift = (1 - y) * this[index - 1].AlphaShift + y * this[index].AlphaShift;
                brightnesShift = (1 - y) * this[index - 1].BrightnesShift + y * this[index].BrightnesShift;
                saturationShift = (1 - y) * this[index - 1].SaturationShift + y * this[index].SaturationShift;
                hueShift = (1 - y) * this[index - 1].HueShift + y * this[index].HueShift;
            }
            var cs = new ColorShift()
            {
                AlphaShift = alphaShift,
                BrightnessShift = brightnesShift,
                HueShift = hueShift,
                SaturationShift = saturationShift
            };
            return cs.ApplyOn(baseColor);
        }

        /// <summary>
        /// Clears the list, then reads whitespace-separated tokens. A bare number starts a new stop
        /// at that percentage offset, and H, B, S and A tokens set the latest stop's shifts in
        /// percent. Example: "0 B20 100 B-20 S10" gives a stop at 0 with brightness 0.2 and a stop
        /// at 1 with brightness -0.2 and saturation 0.1. Letter tokens before the first number go
        /// to a stop that is never added, and tokens that fail to parse are skipped.
        /// </summary>
        public void ReadFromString(string s)
        {
            Clear();
            var parts = s.Split(' ', '\n', '\t');
            var current = new ColorShiftStop();
            for (int i = 0; i < parts.Length; i++)
            {
                // Trim also strips a carriage return left from a CRLF line end, since '\r' is not
                // among the split characters.
                var part = parts[i].Trim().ToUpper();
                try
                {
                    if (part == "") continue;
                    if (part.StartsWith("H"))
                    {
                        current.HueShift = NumberPart(part) * 0.01;
                    }
                    else if (part.StartsWith("B"))
                    {
                        current.BrightnesShift = NumberPart(part) * 0.01;
                    }
                    else if (part.StartsWith("S"))
                    {
                        current.SaturationShift = NumberPart(part) * 0.01;
                    }
                    else if (part.StartsWith("A"))
                    {
                        current.AlphaShift = NumberPart(part) * 0.01;
                    }
                    else
                    {
                        current = new ColorShiftStop();
                        current.Offset = double.Parse(part, System.Globalization.CultureInfo.InvariantCulture) * 0.01;
                        Add(current);
                    }
                }
                catch { }
            }
        }
      
        /// <summary>
        /// Reads the number after the letter and handles an optional sign itself. A bare letter has
        /// no second character, so it throws and the caller's catch skips the token.
        /// </summary>
        double NumberPart(string s)
        {
            double multiplier = 1;
            var ofs = 1;
            if (s[1] == '-')
            {
                ofs = 2;
                multiplier = -1;
            }
            else if (s[1] == '+')
            {
                ofs = 2;
            }
            return double.Parse(s.Substring(ofs), System.Globalization.CultureInfo.InvariantCulture) * multiplier;
        }

        /// <summary>
        /// Writes the form ReadFromString reads: each offset and each nonzero shift as a rounded
        /// percentage, each preceded by a space. Fractions of a percent are lost on a round trip.
        /// </summary>
        public string WriteToString()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < this.Count; i++)
            {
                sb.Append(" " + Math.Round(this[i].Offset * 100.0));
                if (this[i].BrightnesShift != 0)
                {
                    sb.Append(" B" + Math.Round(this[i].BrightnesShift * 100.0));
                }
                if (this[i].SaturationShift != 0)
                {
                    sb.Append(" S" + Math.Round(this[i].SaturationShift * 100.0));
                }
                if (this[i].HueShift != 0)
                {
                    sb.Append(" H" + Math.Round(this[i].HueShift * 100.0));
                }
                if (this[i].AlphaShift != 0)
                {
                    sb.Append(" A" + Math.Round(this[i].AlphaShift * 100.0));
                }
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return "{ColorShiftStopCollection: " + WriteToString() + "}";
        }
    }

    /// <summary>
    /// Turns markup strings into collections through ReadFromString; null passes through and an
    /// existing collection is returned unchanged.
    /// </summary>
    public class ColorShiftStopCollectionConverter : TypeConverter
    {
        public ColorShiftStopCollectionConverter()
            : base()
        {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value == null)
            {
                return (value);
            }

            if (value.GetType() == typeof(string))
            {
                var cs = new ColorShiftStopCollection();
                cs.ReadFromString((string)(value));
                return cs;
            }

            if (value.GetType() == typeof(ColorShiftStopCollection))
            {
                return (ColorShiftStopCollection)(value);
            }

            return (base.ConvertFrom(context, culture, value));
        }
    }
}
