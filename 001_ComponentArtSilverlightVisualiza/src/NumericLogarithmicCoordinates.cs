/*
 * Builds coordinates for a logarithmic axis. The range is widened outward to whole powers of Base,
 * and each interval between powers is filled with marks made by multiplying by prime factors of
 * the base. Setting Base recomputes baseFactors, which ComputeListItems reads to decide how many
 * marks go inside each interval.
 */
using System;
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// A collection of coordinates manufactured from an algorithm for logarithmic values given a base and steps.
    /// </summary>
    public class NumericLogarithmicCoordinates : Coordinates
    {
        private static readonly double undefined = Double.NaN;
        private static readonly int undefinedInt = Int32.MinValue;

        private int logBase;
        /// <summary>
        /// Prime factors of Base in ascending order, with repeats kept; rebuilt on every Base
        /// assignment.
        /// </summary>
        private Collection<int> baseFactors;

        public NumericLogarithmicCoordinates()
        {
            // Setting the value through the property computes baseFactors for 10, which are 2 and
            // 5.
            this.Base = 10;
            this.NumberOfPoints = undefinedInt;
            this.NumberOfPointsAtLeast = undefinedInt;
            this.NumberOfPointsAtMost = undefinedInt;
        }

        /// <summary>
        /// Gets or sets the desired logarithm base for display of the data.
        /// </summary>
        public int Base
        {
            get
            {
                return this.logBase;
            }
            set
            {
                this.logBase = value;
                this.GetBasePrimeFactors();
            }
        }

        /// <summary>
        /// Gets or sets the desired number of coordinates.
        /// </summary>
        public int NumberOfPoints { get; set; } // if not set, default to maximum.

        /// <summary>
        /// Sets or gets the desired minimum number of coordinates.
        /// </summary>
        public int NumberOfPointsAtLeast { get; set; }

        /// <summary>
        /// Sets or gets the desired maximum number of coordinates.
        /// </summary>
        public int NumberOfPointsAtMost { get; set; } // if not set, default to maximum.

        private bool IsSet(double x)
        {
            return !Double.IsNaN(x);
        }

        private bool IsSet(int x)
        {
            return x != Int32.MinValue;
        }

        internal override void ComputeListItems(string formattingString, DataDimension dimension)
        {
            double minvalue = undefined;
            double maxvalue = undefined;

            // When MinValue or MaxValue is unset, that bound comes from the numeric dimension's
            // own MinValue or MaxValue.
            DataDimensionNumeric dim = dimension as DataDimensionNumeric;
            if (this.MinValue != null)
            {
                try
                {
                    minvalue = Convert.ToDouble(this.MinValue);
                }
                catch
                {
                    throw new Exception("'MinValue' axis property is not numeric.");
                }
            }
            else
            {
                minvalue = (double)dim.MinValue;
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
            else
            {
                maxvalue = (double)dim.MaxValue;
            }

            this.Clear();

            int ibase = this.Base;

            // The range widens outward to whole powers of the base. Example: base 10, min 3, max
            // 4500 gives mini 0 and maxi 4, so range is 4 intervals.
            double mini = Math.Floor(Math.Log(minvalue, ibase));
            double maxi = Math.Ceiling(Math.Log(maxvalue, ibase));
            int range = (int)(maxi - mini + 0.5);

            // Turns a point count into marks per interval. NumberOfPointsAtLeast rounds up (10
            // points over 4 intervals gives 3). NumberOfPointsAtMost and NumberOfPoints round down
            // (10 gives 2). AtLeast takes precedence over AtMost, and both over NumberOfPoints.
            int num;
            if (IsSet(this.NumberOfPointsAtLeast))
            {
                num = (this.NumberOfPointsAtLeast + range - 1) / range;
            }
            else if (IsSet(this.NumberOfPointsAtMost))
            {
                num = this.NumberOfPointsAtMost / range;
            }
            else if (IsSet(this.NumberOfPoints))
            {
                num = this.NumberOfPoints / range;
            }
            else
            {
                num = this.baseFactors.Count;
            }
            // There can be no more divisions than the base has prime factors.
            num = Math.Min(num, this.baseFactors.Count);

            Collection<int> intervaldivisions = new Collection<int>();

            // A result of zero, from a count smaller than the range, leaves one step of the whole
            // base per interval, so only powers of the base appear.
            if (num <= 0)
            {
                intervaldivisions.Add(this.Base); // default
            }
            else
            {
                for (int t=0; t<num; t++)
                {
                    // Factors are taken from the largest down: base 10 with num 1 gives [5], and
                    // with num 2 gives [5, 2].
                    intervaldivisions.Add(this.baseFactors[this.baseFactors.Count - t - 1]);
                }
            }

            double start = Math.Pow(ibase, mini);
            double end = Math.Pow(ibase, maxi);

            Collection<Double> annotationsValues = new Collection<Double>();
            annotationsValues.Add(start);
            double cval = start;
            // Inside each interval the divisions multiply cumulatively from cval. When their
            // product falls short of the base, cval*base is added to close the interval. Example:
            // base 10 from 1 to 10000 with [5] gives 1, 5, 10, 50, 100, 500, 1000, 5000, 10000.
            // [5, 2] reaches 10 by itself and yields the same list.
            while (cval < end)
            {
                int multiplier = 1;
                for (int i = 0; i < intervaldivisions.Count; i++)
                {
                    multiplier *= intervaldivisions[i];
                    annotationsValues.Add(cval * multiplier);
                }
                if (multiplier != ibase)
                {
                    annotationsValues.Add(cval * ibase);
                }
                cval *= ibase;
            }
            for (int i = 0; i < annotationsValues.Count; i++)
            {
                this.Add(new Coordinate((double)annotationsValues[i], dimension, formattingString));
            }
        }

        /// <summary>
        /// Uses trial division by the primes up to 43, resuming from the last prime that divided,
        /// so factors come out ascending: 12 gives 2, 2, 3. A remainder that none of these primes
        /// divides is added as a single factor, so base 47 gives [47].
        /// </summary>
        private void GetBasePrimeFactors()
        {
            int[] smallestPrimeNumbers = new int[] { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43 };
            // A base of 1 or less throws here, inside the Base setter, before baseFactors is
            // replaced.
            if (this.Base <= 1)
            {
                throw new System.Exception("Logartihm base <= 1 is not allowed.");
            }
            this.baseFactors = new Collection<int>();
            int cBase = this.Base;
            int startPrimeNumberIndex = 0;

            while (cBase > 1)
            {
                bool divided = false;
                for (int i = startPrimeNumberIndex; i < smallestPrimeNumbers.Length; i++)
                {
                    int quotient = cBase / smallestPrimeNumbers[i];
                    int remainder = cBase - smallestPrimeNumbers[i] * quotient;

                    if (remainder == 0)
                    {
                        cBase = quotient;
                        this.baseFactors.Add(smallestPrimeNumbers[i]);
                        startPrimeNumberIndex = i;
                        divided = true;
                        break;
                    }
                }
                if (!divided)
                {
                    this.baseFactors.Add(cBase);
                    cBase = 1;
                }
            }
        }
    }
}
