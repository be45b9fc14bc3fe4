/*
 * Turns a number into a colour using an ordered list of value/colour entries. GetColorForValue
 * first shifts the value by CenterValue. In relative mode it also divides the value by the larger
 * magnitude of the shifted extrema, so entry values are read as fractions of that range. It then
 * either picks the colour of the last entry at or below the value (step mode) or blends the two
 * entries that bracket it (linear mode). The entries are expected in ascending Value order,
 * because both scans stop at the first entry above the value.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a mapping from values (numbers) to colors.
    /// </summary>
    public class ValueToColorMapping
    {
        /// <summary>
        /// Sets or gets the numeric value for this entry.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Sets or gets the Color for this entry.
        /// </summary>
        public Color Color { get; set; }
    }

    /// <summary>
    /// Represents a collection of ValueToColorMapping items.
    /// </summary>
    public class ValueToColorMappings : Collection<ValueToColorMapping>
    {
        /// <summary>
        /// By default there are no extrema, the centre is zero and mapping is relative, so with
        /// both extrema NaN the value is divided by 1 and entry values are absolute.
        /// </summary>
        public ValueToColorMappings()
        {
            MaximumValue = double.NaN;
            MinimumValue = double.NaN;
            CenterValue = 0;
            IsRelativeMapping = true;
        }

        /// <summary>
        /// Sets or gets the interpolation mode.
        /// </summary>
        public ValueToColorInterpolationMode InterpolationMode { get; set; }

        /// <summary>
        /// Sets or gets the maximum value to be mapped.
        /// </summary>
        public double MaximumValue { get; set; }

        /// <summary>
        /// Sets or gets the value corresponding to the center entry (usually zero).
        /// Set double.NaN if the center entry is undefined.
        /// </summary>
        public double CenterValue { get; set; }

        /// <summary>
        /// Sets or gets the minimum value to be mapped.
        /// </summary>
        public double MinimumValue { get; set; }

        /// <summary>
        /// Sets or gets whether or not mapping should be relative to extrema.
        /// If true, scope for mapping is relative to maximum(s) specified
        /// in this container class, otherwise the range is considered absolute
        /// to the specified extrema.
        /// </summary>
        public bool IsRelativeMapping { get; set; }

        /// <summary>
        /// Returns a Color for a given value, subject to this mapping.
        /// </summary>
        public Color GetColorForValue(double value)
        {
            // Stays 1 unless an extremum is set, so relative mode with no extrema leaves the value
            // unscaled. Example: Min -20, Max 50, Center 0 gives a domain of max(50, 20) = 50, so
            // 25 maps to 0.5 and -20 maps to -0.4.
            double adjustedDomain = 1;
            double center = double.IsNaN(CenterValue) ? 0 : CenterValue;
            value -= center;
            double max = double.IsNaN(MaximumValue) ? double.NaN : MaximumValue - center;
            double min = double.IsNaN(MinimumValue) ? double.NaN : MinimumValue - center;
            if (IsRelativeMapping)
            {
                // If mapping relative, the Max and Min are the limits 
                // from which the domain is considered to range from.
                if (!double.IsNaN(max))
                {
                    adjustedDomain = System.Math.Abs(max);
                }
                if (!double.IsNaN(min))
                {
                    adjustedDomain = double.IsNaN(max) ? System.Math.Abs(min) : System.Math.Max(adjustedDomain, System.Math.Abs(min));
                }
                value = value / adjustedDomain;
            }
            // With no entries the result is Transparent, and a single entry is returned whatever
            // the value.
            Color c = Colors.Transparent;
            if (Count == 1)
            {
                c = this[0].Color;
            }
            else if (Count > 1)
            {
                if (InterpolationMode == ValueToColorInterpolationMode.Linear)
                {
                    // The scan keeps the last entry at or below the value as low and stops at the
                    // first entry above it as high, which assumes the entries are sorted
                    // ascending.
                    ValueToColorMapping low = null;
                    ValueToColorMapping high = null;
                    foreach (ValueToColorMapping vc in this)
                    {
                        if (vc.Value <= value)
                        {
                            low = vc;
                        }
                        if (vc.Value > value)
                        {
                            high = vc;
                            break;
                        }
                    }
                    // Below the first entry only high is found, and above the last only low is
                    // found, so values outside the entry range take the colour of the nearest end
                    // entry.
                    if (low == null)
                    {
                        c = (high ?? this[0]).Color;
                    }
                    else if (high == null)
                    {
                        c = low.Color;
                    }
                    else
                    {
                        // Each channel moves from low toward high by the value's fraction of the
                        // gap. Example: entries 0 (R=255) and 1 (R=55) at a value of 0.25 give 255
                        // + (55 - 255) * 0.25 = 205.
                        Color clr = low.Color;
                        c = Color.FromArgb(
                            (byte)(clr.A + (high.Color.A - low.Color.A) * ((value - low.Value) / (high.Value - low.Value))),
                            (byte)(low.Color.R + (high.Color.R - low.Color.R) * ((value - low.Value) / (high.Value - low.Value))),
                            (byte)(low.Color.G + (high.Color.G - low.Color.G) * ((value - low.Value) / (high.Value - low.Value))),
                            (byte)(low.Color.B + (high.Color.B - low.Color.B) * ((value - low.Value) / (high.Value - low.Value))));
                    }
                }
                else // Step
                {
                    // Starts at the first entry so values below every entry still get its colour,
                    // then advances while entries are at or below the value.
                    ValueToColorMapping sc = this[0];
                    foreach (ValueToColorMapping vc in this)
                    {
                        if (vc.Value > value)
                        {
                            break;
                        }
                        sc = vc;
                    }
                    c = sc.Color;
                }
            }
            return c;
        }
    }
}
