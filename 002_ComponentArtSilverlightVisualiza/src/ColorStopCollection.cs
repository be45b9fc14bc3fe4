/*
 * Maps a numeric value to a colour using a set of stops. In Solid mode each stop's colour holds
 * until the next stop; in Gradient mode neighbouring colours are blended. The stops are kept in a
 * cached array sorted by offset. Any change to the collection marks the cache stale, and every
 * lookup method rebuilds it first when needed. GetColor answers a single value, GetColorRange
 * samples a whole span into an array, and the two conversion methods hand the stops to other code.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System;
using System.Resources;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    public sealed class ColorStopCollection : ObservableCollection<ColorStop> {
        public ColorStopCollection()
            : base() {
        }

        /// <summary>
        /// Starts true so the first lookup builds the cache. Only Add, Remove, Replace, Move and
        /// Reset reach OnCollectionChanged; editing a member's Offset in place does not set this
        /// flag.
        /// </summary>
        bool rebuildStops = true;
        ColorStop[] stops;
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            this.rebuildStops = true;
            base.OnCollectionChanged(e);
        }
        /// <summary>
        /// Sorts a copy of the items by Offset. Array.Sort is not stable, so stops that share an
        /// offset may come out in any order.
        /// </summary>
        private void RebuildStops() {
            if (this.Count == 0)
            {
                this.stops = new ColorStop[]{};
            }
            else {
                ColorStop[] s = new ColorStop[this.Count];
                this.CopyTo(s, 0);
                Array.Sort(s, delegate(ColorStop a, ColorStop b) {
                    return a.Offset.CompareTo(b.Offset);
                });
                this.stops = s;
            }
            this.rebuildStops = false;
        }

        public Color GetColor(double value, ColorStopTransition transition) {
            if (this.rebuildStops) {
                this.RebuildStops();
            }


            // from ends as the index of the last stop whose Offset is at or below value. For stops
            // at 0, 0.5 and 1 and a value of 0.25, it is 0.
            int from = -1;
            for (int i = 0; i < this.stops.Length; i++)
            {
                if (value < this.stops[i].Offset)
                {
                    break;
                }
                from = i;
            }

            // Values below the first stop take its colour, and an empty collection gives
            // transparent. Values at or past the last stop take the last colour.
            if (from == -1) {
                if (this.stops.Length == 0) {
                    return Colors.Transparent;
                } else {
                    return this.stops[0].Color;
                }
            }
            else
                if (from == this.stops.Length - 1)
                {
                    return this.stops[stops.Length - 1].Color;
                }
                else
                    if (transition == ColorStopTransition.Solid)
                    {
                        return this.stops[from].Color;
                    }
                    else
                    {
                        ColorStop first = this.stops[from];
                        ColorStop next = this.stops[from + 1];
                        Color a = first.Color;
                        Color b = next.Color;

                        // The loop guarantees next.Offset > value >= first.Offset, so the divisor
                        // is positive and the fraction lies in [0, 1). Halfway between two stops
                        // the fraction is 0.5; each channel is blended by that fraction and then
                        // truncated by the byte cast.
                        double percentageGap = (value - first.Offset) / (next.Offset - first.Offset);

                        return new Color()
                        {
                            A = (byte)(a.A + (b.A - a.A) * percentageGap),
                            R = (byte)(a.R + (b.R - a.R) * percentageGap),
                            G = (byte)(a.G + (b.G - a.G) * percentageGap),
                            B = (byte)(a.B + (b.B - a.B) * percentageGap)
                        };
                    }
        }

        public Color[] GetColorRange(int count, ColorStopTransition transition) {
            return GetColorRange(0, 1, count, transition);
        }
        /// <summary>
        /// Samples count values from minValue upward in steps of (maxValue - minValue) / count, so
        /// maxValue itself is never sampled. Instead of searching for each sample, it walks the
        /// sorted stops once. stop is the next stop to cross; when a sample reaches it, the current
        /// colour is set up and, for gradients, so is a per-sample increment toward the following
        /// stop. At most one stop is crossed per sample.
        /// </summary>
        public Color[] GetColorRange(double minValue, double maxValue, int count, ColorStopTransition transition) {
            if (this.rebuildStops)
            {
                this.RebuildStops();
            }

            Color[] result = new Color[count];
            result.Initialize();

            // With no stops, every entry keeps the default colour, with all channels at zero.
            if (this.stops.Length == 0)
            {
                return result;
            }

            int ci;
            double value;

            ColorStop stop = this.stops[0];
            Color currentColor;
            Color nextColor;

            double[] inc = new double[]{0,0,0,0};
            currentColor = this.stops[0].Color;
            nextColor = currentColor;
            double[] clr = new double[]{currentColor.A,currentColor.R,currentColor.G,currentColor.B};

            int i=-1;
            bool isGradient = transition == ColorStopTransition.Gradient;
            for (ci = 0; ci < count; ci++)
            {
                value = minValue + ((double)ci / (double)count) * (maxValue - minValue);
                if (stop != null && stop.Offset <= value)
                {
                    i++;
                    if (i < this.stops.Length) {
                        currentColor = this.stops[i].Color;
                        if (isGradient)
                        {
                            clr = new double[]{currentColor.A,currentColor.R,currentColor.G,currentColor.B};
                        }
                        int si = i+1;
                        if (si < this.stops.Length)
                        {
                            stop = this.stops[si];
                            nextColor = stop.Color;
                            if (isGradient)
                            {
                                // steps is how many samples lie between this sample and the next
                                // stop, so adding inc steps times lands on the next colour.
                                // Example: count 4 over 0..1 with red at 0 and blue at 1 gives
                                // steps 4 and R falling by 63.75 per sample, yielding R = 255,
                                // 191, 128, 64.
                                double steps = result.Length * (stop.Offset - value) / (maxValue - minValue);
                                inc = new double[] { (nextColor.A - currentColor.A) / steps, (nextColor.R - currentColor.R) / steps, (nextColor.G - currentColor.G) / steps, (nextColor.B - currentColor.B) / steps };
                            }
                        }
                        else
                        {
                            // Past the last stop the colour stays fixed.
                            stop = null;
                            if (isGradient)
                            {
                                inc = new double[4];
                            }
                        }

                    }
                }

                int ii;
                if (isGradient)
                {
                    result[ci] = Color.FromArgb((byte)Math.Round(clr[0]), (byte)Math.Round(clr[1]), (byte)Math.Round(clr[2]), (byte)Math.Round(clr[3]));
                    for (ii=0; ii<4; ii++)
                    {
                        clr[ii]+=inc[ii];
                    }
                }
                else
                {
                    result[ci] = currentColor;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a shallow copy so callers can reorder it without disturbing the cache; the
        /// ColorStop objects themselves are shared.
        /// </summary>
        public ColorStop[] ToSortedArray() {
            if (this.rebuildStops) {
                this.RebuildStops();
            }
            if (this.stops == null) {
                return new ColorStop[] { };
            }
            return (ColorStop[])this.stops.Clone();
        }
        /// <summary>
        /// Copies Offset and Color into new GradientStops in the collection's own order, not the
        /// sorted cache. Later edits to the stops are not reflected in the result.
        /// </summary>
        public GradientStopCollection ToGradientStopCollection() {
            GradientStopCollection result = new GradientStopCollection();
            for (int i=0; i<this.Count; i++)
            {
                ColorStop cs = this[i];
                GradientStop gs = new GradientStop();
                gs.Offset = cs.Offset;
                gs.Color = cs.Color;
                result.Add(gs);
            }
            return result;
        }
    }
}
