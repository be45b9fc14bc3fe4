/*
 * Static operators that the expression engine calls with the evaluator, the series to work on and
 * the script node holding further arguments. Single-series operators may take a projection
 * expression as the node's first child: for each element they set evaluator.Context.Self to that
 * element, evaluate the expression and parse the RValue text as a double. Without a projection,
 * each element's ToString text is parsed instead. Every public operator wraps its work in
 * EnterNewScope/ExitScope. The Variance helper is shared by the variance, standard deviation and
 * correlation operators. Covariance and Correlation evaluate the first child as a second series,
 * while Anova looks up named Series1..SeriesN arguments.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ComponentArt.Win.DataVisualization.CalcEngine;
using System;

namespace ComponentArt.Win.DataVisualization.CalcExtensions.Statistical
{
    public static class CustomOperators
    {

        #region Analysis of Variance

        /// <summary>
        /// Runs a one-way analysis of variance with set1 as the first treatment and each named
        /// argument Series1, Series2, ... as further treatments. All series must have the same
        /// length. Example with {1,2,3} and {4,5,6}: treatment totals are 6 and 15 and the sum of
        /// squares is 91. The correction is 21²/6 = 73.5, so total SS = 17.5 and treatment SS =
        /// (36+225)/3 − 73.5 = 13.5. That leaves error SS = 4, MS treatments = 13.5/1 and MS error
        /// = 4/(6−2) = 1, so F = 13.5.
        /// </summary>
        public static Anova Anova(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode ast = scriptObj as ASNode;
            // At least one named argument must be present; the Series arguments are looked up by
            // name further down.
            if (ast.Children.Count < 1)
            {
                throw new ArgumentException("Anova: Comparison series arguments not supplied.");
            }

            // Alpha is parsed from the argument's evaluated text and defaults to "0" when absent;
            // text that is not a number throws FormatException.
            double dAlpha = double.Parse(ExtractParameter(evaluator, scriptObj, "Alpha", "0"));

            evaluator.EnterNewScope(null);
            GenericArray arrSets = new GenericArray();
            arrSets.Add(set1);

            IEnumerable set;
            // Probes Series1 up to SeriesN, where N is the argument count (Alpha included). Every
            // named series up to that count is therefore found, and a name that is absent yields
            // null and is skipped.
            for (int i = 0; i < ast.Children.Count; i++)
            {
                
                set = (IEnumerable)ExtractParameterAsEnumerable(evaluator, scriptObj, "Series" + (i + 1));
                if(set != null)
                {
                    arrSets.Add(set);
               }

            }

            // Needs set1 plus at least one series that was found; named arguments other than
            // SeriesK do not count toward this.
            if(arrSets.Count < 2)
            {
                throw new ArgumentException("Anova: Comparison series arguments not supplied.");
           
            }

            Collection<double> treatmentTotals = new Collection<double>();

            double grandTotal = 0;

            int numElements = 0;
            int numSeries = 0;
            

            // Makes one pass per series, adding to that series' treatment total and adding each
            // squared value into grandTotal. grandTotal therefore ends up holding the sum of
            // squares of all observations, not their plain total.
            foreach(IEnumerable target in arrSets)
            {
                IEnumerator e = target.GetEnumerator();
                treatmentTotals.Add(0);
                
                int cnt = 0;
                while(e.MoveNext())
                {
                    // Each element is parsed from its ToString text, so every element must format
                    // as a number.
                    double val = double.Parse(e.Current.ToString());
                    treatmentTotals[numSeries] += val;
                    grandTotal += (val * val);
                    cnt ++;

                }

                numSeries ++;
                

                // numElements is zero only until a non-empty series has been seen, so the first
                // such series fixes the length every later one must match. An empty first series
                // leaves it at zero and lets the next series set it.
                if (cnt != numElements && numElements != 0)
                {
                    throw new ArgumentException ("Anova: Series do not have the same number of arguments (" + numElements + ")");
                }
                numElements = cnt;

                

            }

            // Rejects the case where the series count equals the total number of observations, for
            // example series of one value each, which leaves no error degrees of freedom.
            if (numElements * numSeries == numSeries)
            {
                throw new ArgumentException ("Anova: Number of series (" + numSeries + ") is the same as the number of elements (" + numElements + ")");
            }

            Anova results = new Anova();
            // The correction term is the square of the grand sum divided by the total number of
            // observations.
            results.CorrectionMean = (treatmentTotals.Sum() * treatmentTotals.Sum()) / (numElements * numSeries);

            results.SumSquaresTotal = grandTotal - results.CorrectionMean;

            foreach(double val in treatmentTotals)
            {
                double dVal = val;
                // Accumulates the sum of Ti²/n; the correction term is subtracted afterwards to
                // give the treatment sum of squares.
                results.SumSquaresTreatments += (dVal * dVal) / numElements;

            }

            results.SumSquaresTreatments -= results.CorrectionMean;

            results.SumSquaresError = results.SumSquaresTotal - results.SumSquaresTreatments;

            results.MeanSquareTreatments = results.SumSquaresTreatments/(numSeries -1);
            // Divides by N − k, which equals numSeries*(numElements−1), the error degrees of
            // freedom stored below.
            results.MeanSquareError = results.SumSquaresError / (numElements*numSeries - numSeries);
            results.F = results.MeanSquareTreatments / results.MeanSquareError ;

            results.DegreesFreedomTreatments = numSeries-1;
            results.DegreesFreedomError = numSeries *  (numElements - 1);
            results.DegreesFreedomTotal = numSeries * numElements - 1;

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// Finds the argument node whose first child is a name node equal to parameterName and
        /// evaluates its second child with Context.Self set to that argument node, returning the
        /// RValue as text. The first match wins; option is returned when root is not a node or no
        /// name matches.
        /// </summary>
        private static string ExtractParameter(ExpressionEvaluator evaluator, object root, string parameterName, string option)
        {
            string strOption = option;
            
            ASNode ast = root as ASNode;
            if (ast == null)
            {
                return strOption;
            }

            foreach(ASNode param in ast.Children)
            {
                ASNodeName p = param[0] as ASNodeName;
                if(p != null && p.Name == parameterName)
                {
                    evaluator.Context.Self = param;
                    evaluator.Evaluate(param[1]);
                    strOption = param[1].RValue.ToString();
                    break;

                }

            }

            return strOption;
        }

        /// <summary>
        /// Uses the same lookup as ExtractParameter but returns the evaluated value itself, cast to
        /// IEnumerable, or null when the name is absent. A value that is not enumerable throws
        /// InvalidCastException at the cast.
        /// </summary>
        private static Object ExtractParameterAsEnumerable(ExpressionEvaluator evaluator, object root, string parameterName)
        {
            Object dSet = null;
            ASNode ast = root as ASNode;
            if(ast == null)
            {
                return dSet;
            }

            foreach(ASNode param in ast.Children)
            {
                ASNodeName p = param[0] as ASNodeName;
                if(p != null && p.Name == parameterName)
                {
                    evaluator.Context.Self = param;
                    evaluator.Evaluate(param[1]);

                    IEnumerable test = (IEnumerable)param[1].RValue;

                    dSet = test;

                    break;
                }
            }

            return dSet;
        }

        #endregion

        #region Correlation
 
        /// <summary>
        /// Pearson correlation of set1 with the series produced by evaluating the first argument:
        /// population covariance divided by the square root of the product of the population
        /// variances. Example: {1,2,3} with {2,4,6} gives variances 2/3 and 8/3 and covariance 4/3.
        /// The square root of 16/9 is 4/3, so the result is 1.
        /// </summary>
        public static double Correlation(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode ast = (scriptObj as ASNode)[0];
            if (ast == null)
            {
                throw new ArgumentException("Correlation: Comparison target argument not supplied.");
            }

            evaluator.EnterNewScope(null);

            evaluator.Evaluate(ast);

            IEnumerable target = (IEnumerable)ast.RValue;
            double Correlation = 0.0;

            // Passing null as scriptObj makes Variance use the raw element values rather than a
            // projection.
            double dVar1 = Variance(evaluator, set1, null, true);
            double dVar2 = Variance(evaluator, target, null, true);

            double dPreSqrt = dVar1 * dVar2;
            double dSqrt = (double)Math.Sqrt(dPreSqrt);

            // A constant series makes the denominator zero or near zero, so the result can come
            // out as NaN or unbounded rather than raising an exception.
            Correlation = Covariance(set1, target, true) / dSqrt;
            evaluator.ExitScope();

            return Correlation;

        }


        /// <summary>
        /// Returns covariance of first series and second series.
        /// </summary>
        public static double Covariance(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The first argument is evaluated once to produce the whole second series. Covariance
            // here always uses the population form, dividing by n.
            ASNode ast = (scriptObj as ASNode)[0];
            if (ast == null)
            {
                throw new ArgumentException("Covariance: Comparison target argument not supplied.");
            }

            evaluator.EnterNewScope(null);

            evaluator.Evaluate(ast);

            IEnumerable target = (IEnumerable)ast.RValue;
            double dCov = 0.0;

            dCov = Covariance(set1, target, true);
            evaluator.ExitScope();

            return dCov;

        }

        /// <summary>
        /// Calculates covariance of 2 series.
        /// </summary>
        private static double Covariance(IEnumerable set1, IEnumerable set2, bool population)
        {
            double dCovariance = 0;

            // Both series are viewed as object sequences so they can be counted and indexed by
            // position; element i of one is paired with element i of the other.
            IEnumerable<object> enumerableList1 = set1.Cast<object>();
            IEnumerable<object> enumerableList2 = set2.Cast<object>();

            if (enumerableList1.Count() != enumerableList2.Count())
            {
                throw new ArgumentException("Covariance: Unable to compare series with different numbers of elements.");
            }

            int listSize = enumerableList1.Count(); 

            double dZ = 0;

            double dMean1 = Mean(set1);
            double dMean2 = Mean(set2);

            for (int i = 0; i < listSize; i++)
            {
                dZ += ((double.Parse(enumerableList1.ElementAt(i).ToString()) - dMean1) *
                    (double.Parse(enumerableList2.ElementAt(i).ToString()) - dMean2));
            }

            // The population form divides by n, otherwise the divisor is n − 1. Example: {1,2,3}
            // and {2,4,6} have deviation products 2, 0 and 2, so dZ = 4, giving 4/3 (population)
            // or 2 (sample).
            dCovariance = dZ / (listSize - (population ? 0 : 1));

            return dCovariance;

        }

        #endregion

        #region Max

        /// <summary>
        /// Determines the maximum value in a collection
        /// </summary>
        public static double Max(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode targetExpression = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);


            // The maximum starts at double.MinValue, so an empty series returns double.MinValue.
            double dMaximum = double.MinValue;

            IEnumerator target = set1.GetEnumerator();
            // With a projection, the expression is evaluated once per element with that element as
            // Context.Self, for example to pick one field out of each record; otherwise the raw
            // elements are compared.
            if (targetExpression != null)
            {
                while (target.MoveNext())
                {
                    evaluator.Context.Self = target.Current;
                    evaluator.Evaluate(targetExpression);
                    dMaximum = Math.Max(dMaximum, double.Parse(targetExpression.RValue.ToString()));
                }
            }
            else
            {

                while (target.MoveNext())
                {
                    dMaximum = Math.Max(dMaximum, double.Parse(target.Current.ToString()));
                }

            }

            evaluator.ExitScope();

            return dMaximum;
        }



        #endregion

        #region Mean

        // Helper method for other mean functions.
        private static double Mean(IEnumerable set)
        {
            double dMean = 0.0;
            IEnumerator e = set.GetEnumerator();
            double dSum = 0;
            int nCount = 0;


            try
            {
                while (e.MoveNext())
                {
                    string val = e.Current.ToString();

                    // GenericVariable elements are read through their Value, because
                    // GenericVariable does not override ToString and its own text would not be a
                    // number.
                    if (e.Current is GenericVariable)
                    {
                        val = (e.Current as GenericVariable).Value.ToString();
                    }

                    dSum += double.Parse(val);
                    nCount++;
                }

                // An empty series leaves dMean at 0 instead of dividing by zero.
                if (nCount > 0)
                {
                    dMean = dSum / (nCount * 1.0);
                }
            }
            catch (Exception err)
            {
                // Any enumeration or parse error is rethrown as ArgumentException, with the
                // message prefixed by "Mean: ".
                throw new ArgumentException("Mean: " + err.Message);
            }

            return dMean;
        }

        /// <summary>
        /// Determines the mean (average) of all the elements in the given enumerable collection.
        /// </summary>
        public static double Mean(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode targetExpression = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);


            double dSum = 0.0;

            IEnumerator target = set1.GetEnumerator();
            int nCount = 0;
            if (targetExpression != null)
            {
                while (target.MoveNext())
                {
                    evaluator.Context.Self = target.Current;
                    evaluator.Evaluate(targetExpression);
                    dSum += double.Parse(targetExpression.RValue.ToString());
                    nCount++;
                }
            }
            else
            {

                while (target.MoveNext())
                {
                    dSum += double.Parse(target.Current.ToString());
                    nCount++;
                }

            }

            // An empty series is rejected instead of returning 0/0.
            if (nCount == 0)
            {
                throw new ArgumentException("Mean: No values in given series.");

            }

            evaluator.ExitScope();

            return (double)(dSum / nCount);

        }


        #endregion

        #region Median

        /// <summary>
        /// Determines the median for the given numerical collection.
        /// </summary>
        public static double Median(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode targetExpression = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);


            double dMedian = 0.0;
            Collection<double> numbers = new Collection<double>();

            IEnumerator target = set1.GetEnumerator();

            if (targetExpression != null)
            {
                while (target.MoveNext())
                {
                    evaluator.Context.Self = target.Current;
                    evaluator.Evaluate(targetExpression);
                    numbers.Add(double.Parse(targetExpression.RValue.ToString()));
                }
            }
            else
            {

                while (target.MoveNext())
                {
                    numbers.Add(double.Parse(target.Current.ToString()));

                }

            }

            // interval is the lower middle index of the sorted list. Example: 4 values give
            // floor(3/2) = 1, so the median averages sorted positions 1 and 2. 5 values give
            // floor(4/2) = 2, the single middle element.
            double interval = (Math.Floor((double)(numbers.Count - 1) / 2));
            if (numbers.Count % 2 == 0)
            {
                // The list is sorted afresh for each ElementAt call. Duplicates keep their places,
                // so {3,1,3,2} sorts to 1,2,3,3 and gives (2+3)/2 = 2.5.
                dMedian = (numbers.OrderBy<double, double>(x => x).ElementAt<double>((int)(interval)) +
                    numbers.OrderBy<double, double>(x => x).ElementAt<double>((int)interval + 1)) / 2;
            }
            else
            {
                dMedian = numbers.OrderBy<double, double>(x => x).ElementAt<double>((int)interval);
            }

            evaluator.ExitScope();

            return dMedian;
        }

        #endregion

        #region Min

        /// <summary>
        /// Determines the minimum value in a collection
        /// </summary>
        public static double Min(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode targetExpression = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            // The minimum starts at double.MaxValue, so an empty series returns double.MaxValue.
            double dMinimum = double.MaxValue;

            IEnumerator target = set1.GetEnumerator();
            if (targetExpression != null)
            {
                while (target.MoveNext())
                {
                    evaluator.Context.Self = target.Current;
                    evaluator.Evaluate(targetExpression);
                    dMinimum = Math.Min(dMinimum, double.Parse(targetExpression.RValue.ToString()));
                }
            }
            else
            {

                while (target.MoveNext())
                {
                    dMinimum = Math.Min(dMinimum, double.Parse(target.Current.ToString()));
                }

            }

            evaluator.ExitScope();

            return dMinimum;
        }

        #endregion

        #region Range

        /// <summary>
        /// Returns maximum - minimum in the given numerical collection.
        /// </summary>
        public static double Range(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode targetExpression = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);


            // Both extremes are tracked in one pass. Example: {4, 9, 1} gives 9 − 1 = 8.
            double dMin = double.MaxValue;
            double dMax = double.MinValue;

            IEnumerator target = set1.GetEnumerator();
            if (targetExpression != null)
            {
                while (target.MoveNext())
                {
                    evaluator.Context.Self = target.Current;
                    evaluator.Evaluate(targetExpression);
                    dMax = Math.Max(dMax, double.Parse(targetExpression.RValue.ToString()));
                    dMin = Math.Min(dMin, double.Parse(targetExpression.RValue.ToString()));
                }
            }
            else
            {

                while (target.MoveNext())
                {
                    dMax = Math.Max(dMax, double.Parse(target.Current.ToString()));
                    dMin = Math.Min(dMin, double.Parse(target.Current.ToString()));
                }

            }

            evaluator.ExitScope();

            return dMax - dMin;
        }

        #endregion

        #region Standard Deviation

        /// <summary>
        /// Determines the (estimated) standard deviation of all the elements in the given enumerable collection.
        /// </summary>
        public static double StandardDeviationEstimated(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {

            // parse expression
            ASNode targetExpression = (scriptObj as ASNode)[0];

            evaluator.EnterNewScope(null);

            double stdDev = 0.0;

            // Sample standard deviation: the square root of the variance with denominator n − 1.
            // The projection in scriptObj is passed through to Variance.
            stdDev = StandardDeviation(evaluator, set1, scriptObj, false);

            evaluator.ExitScope();

            return stdDev;

        }

        /// <summary>
        /// Determines the (population) standard deviation of all the elements in the given enumerable collection.
        /// </summary>
        public static double StandardDeviationPopulation(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {

            // parse expression
            ASNode targetExpression = (scriptObj as ASNode)[0];

            evaluator.EnterNewScope(null);

            double stdDev = 0.0;

            // Population form, with denominator n.
            stdDev = StandardDeviation(evaluator, set1, scriptObj, true);

            evaluator.ExitScope();

            return stdDev;

        }

        /// <summary>
        /// Helper method, determines the standard deviation given the appropriate parameters.
        /// </summary>
        private static double StandardDeviation(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj, bool population)
        {
            double dStd = 0.0;


            // Takes the square root of Variance, so Variance's projection handling and NaN cases
            // carry over unchanged. Example: {2,4,6} gives √4 = 2 (estimated) or √(8/3) ≈ 1.63
            // (population).
            dStd = (double)Math.Sqrt((double)Variance(evaluator, set1, scriptObj, population));

            return dStd;

        }

        #endregion

        #region Sum

        /// <summary>
        /// Sums all the values in the given numerical collection
        /// </summary>
        public static double Sum(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode targetExpression = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);


            double dSum = 0.0;

            IEnumerator target = set1.GetEnumerator();
            if (targetExpression != null)
            {
                while (target.MoveNext())
                {
                    evaluator.Context.Self = target.Current;
                    evaluator.Evaluate(targetExpression);
                    dSum += double.Parse(targetExpression.RValue.ToString());
                }
            }
            else
            {
                // Without a projection, the elements are parsed and totalled with LINQ, and an
                // empty series sums to 0.
                IEnumerable<object> enumerableList1 = set1.Cast<object>();

                dSum = (double)enumerableList1.Select<object, double>(x => double.Parse(x.ToString())).Sum();
            }


            evaluator.ExitScope();

            return dSum;
        }

        #endregion

        #region Variance

        /// <summary>
        /// Helper method, determines the variance given the appropriate parameters.
        /// </summary>
        private static double Variance(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj, bool population)
        {
            double dVariance = 0.0;
            double dSquaredSum = 0.0;
            double dSum = 0.0;
            int nCount = 0;
            // scriptObj may be null, as when Correlation calls this method; only a non-null node's
            // first child is used as the per-element projection.
            ASNode targetExpression = scriptObj as ASNode;

            if (targetExpression != null)
            {
                targetExpression = (scriptObj as ASNode)[0];
            }

            IEnumerator target = set1.GetEnumerator();

            if (targetExpression != null)
            {
                while (target.MoveNext())
                {
                    evaluator.Context.Self = target.Current;
                    evaluator.Evaluate(targetExpression);
                    double val = double.Parse(targetExpression.RValue.ToString());
                    dSquaredSum += (val * val);
                    dSum += val;
                    nCount++;
                }
            }
            else
            {

                while (target.MoveNext())
                {
                    double val = double.Parse(target.Current.ToString());
                    dSquaredSum += (val * val);
                    dSum += val;
                    nCount++;
                }

            }
            // Numerator (the numerator is always the sum of squares regardless of estimated or population)
            double dVarV1 = (dSquaredSum - dSum * dSum / (nCount));
            // Denominator
            double dVarsigma = (nCount - (population ? 0 : 1));

            // Computes (Σx² − (Σx)²/n) divided by n or n − 1. Example with {2,4,6}: 56 − 144/3 =
            // 8, giving 8/3 (population) or 4 (estimated). An empty series, or a single value in
            // estimated mode, gives 0/0, which is NaN.
            dVariance = dVarV1 / dVarsigma;

            return dVariance;
        }

        /// <summary>
        /// Determines the (estimated) variance of all the elements in the given enumerable collection.
        /// </summary>
        public static double VarianceEstimated(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {

            // Wraps the shared helper in a new evaluator scope that is closed once the helper
            // returns.
            evaluator.EnterNewScope(null);

            double nVariance = 0.0;

            nVariance = Variance(evaluator, set1, scriptObj, false);

            evaluator.ExitScope();

            return nVariance;

        }

        /// <summary>
        /// Determines the (population) variance of all the elements in the given enumerable collection.
        /// </summary>
        public static double VariancePopulation(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {

            evaluator.EnterNewScope(null);

            double nVariance = 0.0;

            nVariance = Variance(evaluator, set1, scriptObj, true);

            evaluator.ExitScope();

            return nVariance;

        }


        #endregion

    }
}
