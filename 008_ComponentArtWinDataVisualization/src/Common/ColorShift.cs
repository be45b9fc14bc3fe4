/*
 * Shifts a color's hue, saturation, brightness and alpha by working on a ColorNorm copy whose
 * channels are doubles, then converting the result back to a WPF Color. ColorShift stores the four
 * shift amounts as dependency properties. It reads them from markup text such as "H50 B-20"
 * through FromString and ColorShiftConverter, and ApplyOn passes them through ColorNorm in a fixed
 * order. ColorNorm does the math: it finds hue by stretching the channels to a fully saturated
 * color and placing that color on a six-segment hue ring. Every shift returns a new ColorNorm and
 * leaves the current one unchanged.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.ComponentModel;

    [TypeConverter(typeof(ColorShiftConverter))]
    public class ColorShift : DependencyObject
    {
        public ColorShift()
        {
        }

        public ColorShift(string stringValue)
        {
            FromString(stringValue);
        }

        /// <summary>
        /// ShiftBrightness clamps this to -1..1; negative values darken toward black and positive
        /// values lighten toward white.
        /// </summary>
        public double BrightnessShift
        {
            get { return (double)GetValue(BrightnessShiftProperty); }
            set { SetValue(BrightnessShiftProperty, value); }
        }

        public static readonly DependencyProperty BrightnessShiftProperty =
            DependencyProperty.Register("BrightnessShift", typeof(double), typeof(ColorShift), new PropertyMetadata(0.0, (OnBrightnessShiftChanged)));


        private static void OnBrightnessShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShift shift = (ColorShift)o;
        }

        public double SaturationShift
        {
            get { return (double)GetValue(SaturationShiftProperty); }
            set { SetValue(SaturationShiftProperty, value); }
        }

        public static readonly DependencyProperty SaturationShiftProperty =
            DependencyProperty.Register("SaturationShift", typeof(double), typeof(ColorShift), new PropertyMetadata(0.0, (OnSaturationShiftChanged)));

        private static void OnSaturationShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShift shift = (ColorShift)o;
        }


        /// <summary>
        /// Fraction of a full turn of the hue ring; it wraps around, so 1.25 acts like 0.25.
        /// </summary>
        public double HueShift
        {
            get { return (double)GetValue(HueShiftProperty); }
            set { SetValue(HueShiftProperty, value); }
        }

        public static readonly DependencyProperty HueShiftProperty =
            DependencyProperty.Register("HueShift", typeof(double), typeof(ColorShift), new PropertyMetadata(0.0, (OnHueShiftChanged)));


        private static void OnHueShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShift shift = (ColorShift)o;
        }


        /// <summary>
        /// Negative values scale alpha down toward transparent and positive values move it toward
        /// opaque; the result is clamped to 0..1.
        /// </summary>
        public double AlphaShift
        {
            get { return (double)GetValue(AlphaShiftProperty); }
            set { SetValue(AlphaShiftProperty, value); }
        }

        public static readonly DependencyProperty AlphaShiftProperty =
            DependencyProperty.Register("AlphaShift", typeof(double), typeof(ColorShift), new PropertyMetadata(0.0, (OnAlphaShiftChanged)));


        private static void OnAlphaShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorShift shift = (ColorShift)o;
        }

        /// <summary>
        /// Applies hue first, then saturation, brightness and alpha, each to the previous result.
        /// The order matters: a brightness shift scales the channel range that the hue and
        /// saturation shifts work from.
        /// </summary>
        public Color ApplyOn(Color color)
        {
            var cn = new ColorNorm(color);
            cn = cn.ShiftHue(HueShift).ShiftSaturation(SaturationShift).ShiftBrightness(BrightnessShift).ShiftAlpha(AlphaShift);
            return cn.RGB;
        }

        public static Color ShiftHue(Color baseColor, double hueShift)
        {
            var cn = new ColorNorm(baseColor);
            cn = cn.ShiftHue(hueShift);
            return cn.RGB;
        }

        public static Color ShiftBrightness(Color baseColor, double brightnessShift)
        {
            var cn = new ColorNorm(baseColor);
            cn = cn.ShiftBrightness(brightnessShift);
            return cn.RGB;
        }

        public static Color ShiftSaturation(Color baseColor, double saturationShift)
        {
            var cn = new ColorNorm(baseColor);
            cn = cn.ShiftSaturation(saturationShift);
            return cn.RGB;
        }

        public static Color ShiftAlpha(Color baseColor, double alphaShift)
        {
            var cn = new ColorNorm(baseColor);
            cn = cn.ShiftAlpha(alphaShift);
            return cn.RGB;
        }

        /// <summary>
        /// Reads whitespace-separated tokens, each a letter followed by a percentage, so "B20 S-10"
        /// sets BrightnessShift 0.2 and SaturationShift -0.1. Letters are case-insensitive and
        /// unknown letters are ignored. A repeated letter keeps its last value. The empty catch
        /// skips a token whose number fails to parse under the invariant culture, which reads the
        /// same markup on every machine. Properties that are not named keep their earlier values.
        /// str must not be null, because Split runs outside the try.
        /// </summary>
        internal void FromString(string str)
        {
            var parts = str.Split(' ', '\n', '\r', '\t');
            for (int i = 0; i < parts.Length; i++)
            {
                try
                {
                    var part = parts[i].Trim().ToUpper();
                    if (part == "") continue;
                    if (part.StartsWith("B"))
                    {
                        BrightnessShift = double.Parse(part.Substring(1), System.Globalization.CultureInfo.InvariantCulture) * 0.01;
                    }
                    else if (part.StartsWith("S"))
                    {
                        SaturationShift = double.Parse(part.Substring(1), System.Globalization.CultureInfo.InvariantCulture) * 0.01;
                    }
                    else if (part.StartsWith("H"))
                    {
                        HueShift = double.Parse(part.Substring(1), System.Globalization.CultureInfo.InvariantCulture) * 0.01;
                    } 
                    else if (part.StartsWith("A"))
                    {
                        AlphaShift = double.Parse(part.Substring(1), System.Globalization.CultureInfo.InvariantCulture) * 0.01;
                    }
                }
                catch
                { 
                }
            }
        }

        /// <summary>
        /// True when the brightness, saturation and hue shifts are all exactly zero; AlphaShift is
        /// not part of the test.
        /// </summary>
        public bool IsNeutral
        {
            get
            {
                return BrightnessShift == 0.0 && SaturationShift == 0.0 && HueShift == 0.0;
            }
        }
    }

    /// <summary>
    /// A color with each channel, including alpha, held as a double. The static builders clamp
    /// channels to 0..1, while the setters and some shifts store values as given.
    /// </summary>
    public class ColorNorm
    {
        /// <summary>
        /// Dark means the mean of the three color channels is below 0.5, that is, their sum is
        /// below 1.5; alpha is ignored.
        /// </summary>
        public static bool IsDark(Color colorRGB)
        {
            var cn = new ColorNorm(colorRGB);
            return cn.RNorm + cn.GNorm + cn.BNorm < 1.5;
        }

        public ColorNorm(Color colorRGB)
        {
            ANorm = ToNorm(colorRGB.A);
            RNorm = ToNorm(colorRGB.R);
            GNorm = ToNorm(colorRGB.G);
            BNorm = ToNorm(colorRGB.B);
        }

        public ColorNorm()
        {
            ANorm = 1;
        }

        public double RNorm { get; set; }
        public double GNorm { get; set; }
        public double BNorm { get; set; }
        public double ANorm { get; set; }

        /// <summary>
        /// Clamps to 0..255 after scaling and then truncates, so 0.999 becomes 254.
        /// </summary>
        byte ToByte(double x)
        {
            return (byte)Math.Max(0, Math.Min(255, x * 255.0));
        }

        double ToNorm(byte b)
        {
            return b / 255.0;
        }

        double Round(double x)
        {
            return Math.Round(x, 4);
        }

        /// <summary>
        /// Out-of-range channels are clamped only here, so intermediate ColorNorm values may lie
        /// outside 0..1.
        /// </summary>
        public Color RGB
        {
            get
            {
                byte alpha = ToByte(ANorm);
                byte red = ToByte(RNorm), green = ToByte(GNorm), blue = ToByte(BNorm);
                return Color.FromArgb(alpha, red, green, blue);
            }
        }

        /// <summary>
        /// Built with the parameterless constructor, so the result is always fully opaque whatever
        /// alpha the caller started from.
        /// </summary>
        public static ColorNorm FromRGBNorm(double rNorm, double gNorm, double bNorm)
        {
            return new ColorNorm()
            {
                RNorm = Math.Max(0, Math.Min(1.0, rNorm)),
                GNorm = Math.Max(0, Math.Min(1.0, gNorm)),
                BNorm = Math.Max(0, Math.Min(1.0, bNorm))
            };
        }

        public static ColorNorm FromARGBNorm(double aNorm, double rNorm, double gNorm, double bNorm)
        {
            return new ColorNorm()
            {
                ANorm = Math.Max(0, Math.Min(1.0, aNorm)),
                RNorm = Math.Max(0, Math.Min(1.0, rNorm)),
                GNorm = Math.Max(0, Math.Min(1.0, gNorm)),
                BNorm = Math.Max(0, Math.Min(1.0, bNorm))
            };
        }

        /// <summary>
        /// Stretches the channels so the smallest becomes 0 and the largest 1, keeping their order:
        /// (0.2, 0.6, 0.4) has range 0.4 and becomes (0, 1, 0.5). Values are rounded to four
        /// places. A gray has no range and yields an opaque black instance.
        /// </summary>
        public ColorNorm Saturated
        {
            get
            {
                double max = Math.Max(Math.Max(RNorm, GNorm), BNorm);
                double min = Math.Min(Math.Min(RNorm, GNorm), BNorm);
                double d = max - min;
                if (d == 0)
                {
                    return new ColorNorm();
                }
                double rNorm = Round((RNorm - min) / d);
                double gNorm = Round((GNorm - min) / d);
                double bNorm = Round((BNorm - min) / d);
                return new ColorNorm() { ANorm = ANorm, RNorm = rNorm, GNorm = gNorm, BNorm = bNorm };
            }
        }

        /// <summary>
        /// Lightness is the plain channel mean, saturation is the range max minus min, and hue is
        /// the position on the 0..6 ring divided by 6, which puts it in 0..1. Grays get hue 0 and
        /// saturation 0.
        /// </summary>
        HSL HSL
        {
            get
            {
                double l = (RNorm + GNorm + BNorm) / 3.0;
                double max = Math.Max(Math.Max(RNorm, GNorm), BNorm);
                double min = Math.Min(Math.Min(RNorm, GNorm), BNorm);
                double d = max - min;
                if (d == 0)
                {
                    return new HSL() { Hue = 0, Saturation = 0, Lightness = l };
                }
                var cn = Saturated;
                var h = HueFromSaturated(cn.RNorm, cn.GNorm, cn.BNorm) / 6;
                return new HSL() { Hue = h, Saturation = d, Lightness = l };
            }
        }

        /// <summary>
        /// Locates a fully saturated color on the 0..6 ring by which channel is 1 and which is 0;
        /// the third channel gives the position within that segment. The exact comparisons rely on
        /// Saturated producing exactly 0 and 1 for the extreme channels. Example: (1, 0.5, 0)
        /// matches the first test and returns 0.5.
        /// </summary>
        double HueFromSaturated(double R, double G, double B)
        {
            if (R == 1.0 && B == 0) return G;
            if (G == 1.0 && B == 0) return 2.0 - R;
            if (R == 0 && G == 1.0) return 2.0 + B;
            if (R == 0 && B == 1.0) return 4.0 - G;
            if (G == 0 && B == 1.0) return 4.0 + R;
            return 6.0 - B;
        }

        /// <summary>
        /// Inverse of HueFromSaturated: the hue is scaled to 0..6 and wrapped into that range, and
        /// its integer part picks the segment. Example: hue 0.25 gives x = 1.5, segment 1, and the
        /// color (0.5, 1, 0). The final return covers segment 5.
        /// </summary>
        ColorNorm SaturatedFromHue(double hue)
        {
            var x = hue * 6;
            while (x < 0) x += 6;
            while (x >= 6) x -= 6;
            switch ((int)x)
            {
                case 0: return new ColorNorm() { ANorm = ANorm, RNorm = 1.0, GNorm = x, BNorm = 0 };
                case 1: return new ColorNorm() { ANorm = ANorm, RNorm = 2 - x, GNorm = 1.0, BNorm = 0 };
                case 2: return new ColorNorm() { ANorm = ANorm, RNorm = 0, GNorm = 1.0, BNorm = x - 2 };
                case 3: return new ColorNorm() { ANorm = ANorm, RNorm = 0, GNorm = 4 - x, BNorm = 1.0 };
                case 4: return new ColorNorm() { ANorm = ANorm, RNorm = x - 4, GNorm = 0, BNorm = 1.0 };
            }
            return new ColorNorm() { ANorm = ANorm, RNorm = 1.0, GNorm = 0, BNorm = 6.0 - x };
        }

        public double Lightness
        {
            get
            {
                return (RNorm + GNorm + BNorm) / 3.0;
            }
        }

        /// <summary>
        /// Adds the same amount to all three channels. The result is clamped and, because it is
        /// built by FromRGBNorm, opaque.
        /// </summary>
        public ColorNorm ApplyShadow(double shadow)
        {
            return FromRGBNorm(RNorm + shadow, GNorm + shadow, BNorm + shadow);
        }

        /// <summary>
        /// A positive shift blends toward the stretched Saturated color. A negative shift blends
        /// each channel toward the channel mean, so -1 gives a gray of the same lightness. Example:
        /// (0.2, 0.6, 0.4) with 0.5 lands halfway to (0, 1, 0.5), at (0.1, 0.8, 0.45).
        /// </summary>
        public ColorNorm ShiftSaturation(double shift)
        {
            shift = Math.Max(-1.0, Math.Min(1.0, shift));
            if (shift >= 0)
            {
                return Interpolate(this, this.Saturated, shift);
            }
            else
            {
                var l = (RNorm + GNorm + BNorm) / 3.0;
                var t = -shift;
                return new ColorNorm()
                {
                    ANorm = ANorm,
                    RNorm = l * t + RNorm * (1 - t),
                    GNorm = l * t + GNorm * (1 - t),
                    BNorm = l * t + BNorm * (1 - t)
                };
            }
        }

        /// <summary>
        /// A negative shift scales the channels toward black; a positive one moves them that
        /// fraction of the way to white. A channel of 0.4 becomes 0.5 + 0.5 * 0.4 = 0.7 with a
        /// shift of 0.5, and 0.2 with a shift of -0.5.
        /// </summary>
        public ColorNorm ShiftBrightness(double shift)
        {
            shift = Math.Max(-1.0, Math.Min(1.0, shift));
            if (shift < 0)
            {
                var t = 1.0 + shift;
                return FromARGBNorm(ANorm, RNorm * t, GNorm * t, BNorm * t);
            }
            else
            {
                return FromARGBNorm(
                    ANorm, 
                    shift + (1 - shift) * RNorm, 
                    shift + (1 - shift) * GNorm, 
                    shift + (1 - shift) * BNorm);
            }
        }

        /// <summary>
        /// Follows the brightness pattern on alpha: 0.5 becomes 0.75 with a shift of 0.5 and 0.25
        /// with -0.5. The shift is not clamped here; FromARGBNorm clamps the result.
        /// </summary>
        public ColorNorm ShiftAlpha(double alphaShift)
        {
            double a;
            if (alphaShift < 0)
            {
                a = ANorm * (1 + alphaShift);
            } else
            {
                a = ANorm + (1 - ANorm) * alphaShift;
            }
            return FromARGBNorm(a, RNorm, GNorm, BNorm);
        }

        /// <summary>
        /// Scales the channels so their mean equals the target. Any channel above 1 is then set
        /// back to 1 and its excess split evenly over the other two, repeating until none exceeds
        /// 1, which keeps the mean. Example: (0.6, 0.3, 0.3) with target 0.8 scales by 2 to (1.2,
        /// 0.6, 0.6), then becomes (1, 0.7, 0.7). Black has no channels to scale and becomes the gray
        /// of the target.
        /// </summary>
        public ColorNorm ApplyLightness(double lightness)
        {
            lightness = Math.Min(1, Math.Max(0, lightness));
            var l = Lightness;
            if (l == 0)
            {
                return new ColorNorm() { ANorm = ANorm, RNorm = lightness, GNorm = lightness, BNorm = lightness };
            }
            var factor = lightness / l;
            var r = RNorm * factor;
            var g = GNorm * factor;
            var b = BNorm * factor;
            while (r > 1 || g > 1 || b > 1)
            {
                if(r > 1)
                {
                    g += (r - 1.0) / 2.0;
                    b += (r - 1.0) / 2.0;
                    r = 1.0;
                }
                if (g > 1)
                {
                    b += (g - 1.0) / 2.0;
                    r += (g - 1.0) / 2.0;
                    g = 1.0;
                }
                if (b > 1)
                {
                    r += (b - 1.0) / 2.0;
                    g += (b - 1.0) / 2.0;
                    b = 1.0;
                }
            }
            return new ColorNorm()
            {
                ANorm = ANorm,
                RNorm = r,
                GNorm = g,
                BNorm = b
            };
        }

        /// <summary>
        /// Rotates the hue while keeping the channel range and the minimum channel: the rotated
        /// saturated color is scaled by the range and raised by the minimum. Example: (0.8, 0.4,
        /// 0.2) has minimum 0.2, range 0.6 and hue about 0.056. Shifting by 0.5 lands in segment 3
        /// at about (0, 0.67, 1), which maps back to about (0.2, 0.6, 0.8). Grays have range 0 and
        /// come back unchanged.
        /// </summary>
        public ColorNorm ShiftHue(double shift)
        {
            var m = Math.Min(RNorm, Math.Min(GNorm, BNorm));
            var hsl = this.HSL;
            var cn = SaturatedFromHue(hsl.Hue + shift);
            cn.ANorm = this.ANorm;
            cn.RNorm = cn.RNorm * hsl.Saturation + m;
            cn.GNorm = cn.GNorm * hsl.Saturation + m;
            cn.BNorm = cn.BNorm * hsl.Saturation + m;
            return cn;
        }

        /// <summary>
        /// Linear blend of all four channels, with a clamped to 0..1; 0 gives cn1's values and 1
        /// gives cn2's.
        /// </summary>
        public static ColorNorm Interpolate(ColorNorm cn1, ColorNorm cn2, double a)
        {
            a = Math.Min(1, Math.Max(0, a));
            return new ColorNorm()
            {
                ANorm = cn2.ANorm * a + cn1.ANorm * (1.0 - a),
                RNorm = cn2.RNorm * a + cn1.RNorm * (1.0 - a),
                GNorm = cn2.GNorm * a + cn1.GNorm * (1.0 - a),
                BNorm = cn2.BNorm * a + cn1.BNorm * (1.0 - a)
            };
        }

        /// <summary>
        /// Applies the saturation shift first, then the additive shadow; the result is opaque
        /// because ApplyShadow goes through FromRGBNorm.
        /// </summary>
        public ColorNorm Transform(double lightFactor, double saturationFactor)
        {
            return ShiftSaturation(saturationFactor).ApplyShadow(lightFactor);
        }


    }

    /// <summary>
    /// Turns markup strings into ColorShift values. Null passes through, an existing ColorShift is
    /// returned as is, and other types go to the base converter.
    /// </summary>
    public class ColorShiftConverter : TypeConverter
    {
        public ColorShiftConverter() : base()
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
                var cs = new ColorShift();
                cs.FromString((string)(value));
                return cs;
            }

            if (value.GetType() == typeof(ColorShift))
            {
                return (ColorShift)(value);
            }

            return (base.ConvertFrom(context, culture, value));
        }
    }
}
