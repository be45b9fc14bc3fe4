/*
 * Builds evenly spaced numeric coordinates. ComputeListItems settles the range from From/To or the
 * axis MinValue/MaxValue, then picks a step: either Step as given, or one chosen by GetStep from a
 * point-count property. It then lays down every multiple of the step that covers the range. An
 * unset value is marked by NaN for doubles and Int32.MinValue for ints, which the IsSet overloads
 * test. GetStep reads the min and max fields and writes Step, so those fields must be set first.
 */
using System;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// A collection of coordinates manufactured from a step parameters.
    /// </summary>
    public class NumericCoordinates : Coordinates
    {
        private static readonly double undefined = Double.NaN;
        private static readonly int undefinedInt = Int32.MinValue;
        private double min;
        private double max;

        public NumericCoordinates()
        {
            this.From = undefined;
            this.To = undefined;
            this.Step = undefined;
            this.NumberOfPoints = undefinedInt;
            this.NumberOfPointsAtLeast = undefinedInt;
            this.NumberOfPointsAtMost = undefinedInt;
        }

        /// <summary>
        /// Gets or sets the coordinate value at which the series of coordinates begins.
        /// </summary>
        public double From { get; set; }

        /// <summary>
        /// Gets or sets the coordinate value near which the series of coodinates ends.
        /// </summary>
        public double To { get; set; }

        /// <summary>
        /// The step at which coordinate values appear, if defined.
        /// </summary>
        public double Step { get; set; }

        /// <summary>
        /// Gets or sets the number of coordinates, determining the step size. 
        /// </summary>
        public int NumberOfPoints { get; set; }

        /// <summary>
        /// Gets or sets the minimum number of coordinates, determining the step size. 
        /// </summary>
        public int NumberOfPointsAtLeast { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of coordinates, determining the step size.
        /// </summary>
        public int NumberOfPointsAtMost { get; set; }

        private bool IsSet(double x)
        {
            return !Double.IsNaN(x);
        }

        private bool IsSet(int x)
        {
            return x != Int32.MinValue;
        }

        /// <summary>
        /// Overrides the base method to compute the coordinate values.
        /// </summary>
        /// <param name="formattingString">The format code for the coordinates.</param>
        /// <param name="dimension">The dimension of the axis these coordinates belong to.</param>
        internal override void ComputeListItems(string formattingString, DataDimension dimension)
        {
            // NaN here means the axis gave no bound.
            double minvalue = undefined;
            double maxvalue = undefined;

            if (this.MinValue != null)
            {
                try
                {
                    minvalue = Convert.ToDouble(this.MinValue);
                }
                catch
                {
                    // Any conversion failure is rethrown as a plain Exception with this message,
                    // so the original exception is not kept.
                    throw new Exception("'MinValue' axis property is not numeric.");
                }
            }
            if (this.MaxValue != null)
            {
                try
                {
                    maxvalue = Convert.ToDouble(this.MaxValue);
                }
                catch
                {
                    throw new Exception("'MaxValue' axis property is not numeric.");
                }
            }
            
            // From wins over MinValue, and with neither set the computation throws. The maximum
            // below follows the same rule with To and MaxValue.
            if (IsSet(this.From))
            {
                this.min = this.From;
            }
            else if (IsSet(minvalue))
            {
                this.min = minvalue;
            }
            else
            {
                throw new Exception("Cannot evaluate annotation values: minimum value unknown.");
            }

            if (IsSet(this.To))
            {
                this.max = this.To;
            }
            else if (IsSet(maxvalue))
            {
                this.max = maxvalue;
            }
            else
            {
                throw new Exception("Cannot evaluate annotation values: maximum value unknown.");
            }

            // At most one count property may be set; it decides the step and overwrites any Step
            // already given. Setting two or more of them throws.
            if (IsSet(this.NumberOfPoints) && !IsSet(this.NumberOfPointsAtLeast) && !IsSet(this.NumberOfPointsAtMost))
            {
                this.StepByNumberOfPoints();
            }
            else if (!IsSet(this.NumberOfPoints) && IsSet(this.NumberOfPointsAtLeast) && !IsSet(this.NumberOfPointsAtMost))
            {
                this.StepByNumberOfPointsAtLeast();
            }
            else if (!IsSet(this.NumberOfPoints) && !IsSet(this.NumberOfPointsAtLeast) && IsSet(this.NumberOfPointsAtMost))
            {
                this.StepByNumberOfPointsAtMost();
            }
            else if (!IsSet(this.NumberOfPoints) && !IsSet(this.NumberOfPointsAtLeast) && !IsSet(this.NumberOfPointsAtMost))
            {
                // When nothing is set, an explicit Step is used as it stands. Otherwise
                // NumberOfPointsAtLeast is assigned 4 on this object, so later calls follow the
                // at-least branch with that value.
                if (!IsSet(this.Step))
                {
                    this.NumberOfPointsAtLeast = 4;
                    this.StepByNumberOfPointsAtLeast();
                }
            }
            else
            {
                throw new Exception("Cannot evaluate annotation values: ambiguous declaration of step/number of points.");
            }

            // The coordinates are whole multiples of Step that cover min..max. Example: min 3, max
            // 47, Step 10 gives m 0 and n 5, so the values are 0, 10, 20, 30, 40, 50.
            int m = (int)Math.Floor(this.min / this.Step);
            int n = (int)Math.Ceiling(this.max / this.Step);

            this.Clear();
            if (IsSet(this.NumberOfPoints))
            {
                // With NumberOfPoints set, exactly that many coordinates are made from m upward,
                // whatever max is.
                n = m + this.NumberOfPoints - 1;
            }
            for (int i = m; i <= n; i++)
            {
                this.Add(new Coordinate(i * this.Step, dimension, formattingString));
            }

            // "From" and "To" replace the first and last coordinates.
            if (IsSet(this.From))
            {
                // From and To overwrite the first and last generated coordinates, so an endpoint
                // that is not a multiple of Step still appears exactly.
                this[0] = new Coordinate(this.From, dimension, formattingString);
            }
            if (IsSet(this.To))
            {
                this[this.Count - 1] = new Coordinate(this.To, dimension, formattingString);
            }
        }

        private void StepByNumberOfPoints()
        {
            this.GetStep(this.NumberOfPoints, false);
        }

        private void StepByNumberOfPointsAtLeast()
        {
            this.GetStep(this.NumberOfPointsAtLeast, true);
        }

        private void StepByNumberOfPointsAtMost()
        {
            this.GetStep(this.NumberOfPointsAtMost, false);
        }

        /// <summary>
        /// Tries steps from coarse to fine until the coordinate count j-i+1 meets n. In at-least
        /// mode it stops at the first step giving at least n. Otherwise it stops one step past n
        /// and restores the previous step, which gave no more than n.
        /// </summary>
        private void GetStep(int n, bool atLeast)
        {
            double r = this.max - this.min;
            // An empty or reversed range cannot be divided. The step becomes the power of ten at
            // or below |min| (min 250 gives 100), or 1 when min is 0.
            if (r <= 0)
            {
                if (this.min != 0.0)
                {
                    this.Step = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(this.min))));
                }
                else
                {
                    this.Step = 1.0;
                }
                return;
            }
            // Starts at about ten times the range, rounded to a power of ten: r 47 gives log10
            // 1.67, plus 1 is 2.67, which rounds to 3, so the step is 1000.
            this.Step = Math.Pow(10, Math.Round(Math.Log10(r) + 1));

            // Dividing by 2, 2.5, 2 in turn walks 1000, 500, 200, 100, 50, 20, 10, the 1-2-5
            // sequence.
            double[] steps = new double[] { 2, 2.5, 2 };
            int i;
            int j;
            int c = 0;
            double save = this.Step;
            while (true)
            {
                i = (int)Math.Floor(this.min / this.Step);
                j = (int)Math.Ceiling(this.max / this.Step);

                // Example with min 0, max 47, n 4: the count stays 2 down to step 50, and step 20
                // gives i 0, j 3, count 4. At-least mode stops there with 20. At-most mode goes on
                // to 10 (count 6 > 4) and then restores save, which is 20.
                if(atLeast && j-i+1 >= n || !atLeast && j-i+1 > n)
                {
                    break;
                }
                save = this.Step;
                this.Step /= steps[c];
                c = (c+1) % 3;
            }
            
            if(!atLeast)
            {
                this.Step = save;
            }
        }
    }
}
