/*
 * Turns a sequence of price records into indicator series for the expression engine. Every public
 * method follows the same path. It enters a fresh evaluator scope, converts the input with
 * ExtractStocks and reads its named settings as text through ExtractParameter, falling back to a
 * default. It then checks those settings against the record count, computes the series in input
 * order and exits the scope before returning. Neighbouring positions are treated as consecutive
 * periods, so the input order decides every result. Results are dictionaries keyed by each
 * record's date, so two records sharing a date make Dictionary.Add throw ArgumentException.
 */
using ComponentArt.Win.DataVisualization.CalcEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace ComponentArt.Win.DataVisualization.CalcExtensions.Financial
{
    /// <summary>
    /// Defines a class that encapsulates all the custom functions that can be applied to finite sets of data.
    /// </summary>
    public static class CustomOperators
    {
        /// <summary>
        /// Keeps a running total of each record's money flow volume, which is volume times
        /// ((close-low)-(high-close))/(high-low). Example: high 12, low 10, close 11.5 and volume
        /// 1000 give 1000*(1.5-0.5)/2 = 500.
        /// </summary>
        public static Dictionary<DateTime, double> AccumulationDistribution(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            // Each method opens its own evaluator scope here and closes it just before returning,
            // so any parameter evaluation done by ExtractParameter happens inside this scope.
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            // The first record starts the total on its own. An empty input makes prices[0] throw
            // ArgumentOutOfRangeException.
            if (prices[0].High == prices[0].Low)
                result.Add(prices[0].Date, 0);
            else
                result.Add(prices[0].Date, prices[0].Volume * (prices[0].Close - prices[0].Low - (prices[0].High - prices[0].Close)) / (prices[0].High - prices[0].Low));

            for (int i = 1; i < prices.Count; i++)
            {
                // A record with equal high and low stores 0 instead of adding to the running
                // total, so the next record builds on that 0.
                if (prices[i].High == prices[i].Low)
                    result.Add(prices[i].Date, 0);
                else
                    result.Add(prices[i].Date, result[prices[i-1].Date] + prices[i].Volume * (prices[i].Close - prices[i].Low - (prices[i].High - prices[i].Close)) / (prices[i].High - prices[i].Low));
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Averages the true range, which is the largest of high-low, |high-previous close| and
        /// |low-previous close|. Output starts at index period-1 and carries one value for each
        /// later record.
        /// </summary>
        public static Dictionary<DateTime, double> AverageTrueRange(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            // The setting arrives as text (default "14") and int.Parse turns it into the period,
            // so text that is not an integer throws FormatException.
            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "14"));

            if (period < 1)
                throw new ArgumentException("AverageTrueRange: Invalid smoothing period supplied (" + period + ").");
            // period must leave at least one record after the seed window, so a period equal to
            // Count is rejected.
            if (period >= prices.Count)
                throw new ArgumentException("AverageTrueRange: Smoothing period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            double currentSum = 0;
            // The seed uses records 1..period-1, because record 0 has no previous close; this is
            // why the divisor is period-1. Example: period 3 with true ranges 2 and 4 for records
            // 1 and 2 seeds 3.0 at record 2.
            for (int i = 1; i < period; i++)
            {
                double currentValue = Math.Max(prices[i].High - prices[i].Low, Math.Abs(prices[i].High - prices[i - 1].Close));
                currentValue = Math.Max(currentValue, Math.Abs(prices[i].Low - prices[i - 1].Close));
                currentSum += currentValue;
            }
            double ret = currentSum / (period - 1);

            result.Add(prices[period - 1].Date, ret);

            for (int i = period; i < prices.Count; i++)
            {
                double currentValue = Math.Max(prices[i].High - prices[i].Low, Math.Abs(prices[i].High - prices[i - 1].Close));
                currentValue = Math.Max(currentValue, Math.Abs(prices[i].Low - prices[i - 1].Close));
                // Smooths by keeping period-1 parts of the old average and adding one part of the
                // new range. With an average of 3.0, period 3 and a new range of 6, this gives
                // (3*2+6)/3 = 4.0.
                ret = ((ret * (period - 1)) + currentValue) / period;
                result.Add(prices[i].Date, ret);
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Returns three dictionaries in the order average, top band, bottom band. Each band is the
        /// simple average of period closes plus or minus K population standard deviations.
        /// </summary>
        public static Collection<Dictionary<DateTime, double>> BollingerBands(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Collection<Dictionary<DateTime, double>> result = new Collection<Dictionary<DateTime, double>>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);


            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "20"));

            if (period < 1)
                throw new ArgumentException("BollingerBands: Invalid period supplied (" + period + ").");
            // Unlike most methods here, period may equal the record count, which yields exactly
            // one window.
            if (period > prices.Count)
                throw new ArgumentException("BollingerBands: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            // K is read with int.Parse, so a setting such as "2.5" throws FormatException; only
            // whole numbers of deviations are accepted.
            double K = int.Parse(ExtractParameter(evaluator, scriptObj, "K", "2"));

            if (K < 0)
                throw new ArgumentException("BollingerBands: Invalid number of standard deviations to shift by supplied (" + K + ").");

            Dictionary<DateTime, double> sma = new Dictionary<DateTime, double>();
            Dictionary<DateTime, double> bottomBand = new Dictionary<DateTime, double>();
            Dictionary<DateTime, double> topBand = new Dictionary<DateTime, double>();

            // Each window runs from i to i+period-1, and its three values are keyed by the
            // window's first date, prices[i].Date.
            for (int i = 0; i < prices.Count - period + 1; i++)
            {
                double sum = 0;
                for (int j = i; j <= i + period - 1; j++)
                {
                    sum += prices[j].Close;
                }

                sma.Add(prices[i].Date, sum / period);

                double stddev = 0;
                for (int j = i; j <= i + period - 1; j++)
                {
                    // sma.Last() is the average just added for this window, so each distance is
                    // measured against the current window's mean.
                    double distance = sma.Last().Value - prices[j].Close;
                    stddev += distance * distance;
                }
                // Add back to series, shifted by K standard deviations
                topBand.Add(prices[i].Date, sma[prices[i].Date] + K * (double)Math.Sqrt((double)(stddev / period)));
                bottomBand.Add(prices[i].Date, sma[prices[i].Date] - K * (double)Math.Sqrt((double)(stddev / period)));

            }

            result.Add(sma);
            result.Add(topBand);
            result.Add(bottomBand);

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Compares each typical price, (high+low+close)/3, with the mean of its window, scaled by
        /// 0.015 times the mean absolute deviation of that window.
        /// </summary>
        public static Dictionary<DateTime, double> CommodityChannelIndex(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            Collection<double> typicalPrices = new Collection<double>();

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "20"));

            if (period < 1)
                throw new ArgumentException("CommodityChannelIndex: Invalid period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("CommodityChannelIndex: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            foreach (StockPrice price in prices)
                typicalPrices.Add((price.High + price.Low + price.Close) / 3);

            // Windows start at i, so each output is keyed by prices[i].Date and uses
            // typicalPrices[i] as the current value.
            for (int i = 0; i < typicalPrices.Count - period + 1; i++)
            {
                double furSum = 0;
                for (int j = 0; j < period; j++)
                    furSum += typicalPrices[i + j];

                double avg = furSum / period;

                double secondSum = 0;
                for (int j = 0; j < period; j++)
                    secondSum += Math.Abs(avg - typicalPrices[i + j]);

                // Example: typical prices 10, 12, 14 with period 3 have mean 12 and mean absolute
                // deviation 4/3, giving (10-12)/(0.015*4/3) = -100. A window of equal typical
                // prices makes both numerator and divisor 0, which yields NaN.
                result.Add(prices.ElementAt(i).Date, (typicalPrices.ElementAt(i) - avg) / (0.015 * secondSum / period));
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Subtracts from each close the simple average of an earlier window, offset by half the
        /// period plus one.
        /// </summary>
        public static Dictionary<DateTime, double> DetrendedPriceOscillator(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "20"));

            if (period < 1)
                throw new ArgumentException("DetrendedPriceOscillator: Invalid period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("DetrendedPriceOscillator: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            Collection<double> sma = new Collection<double>();
            // sma[j] is the average of closes j..j+period-1, so the list holds Count-period+1
            // averages.
            for (int j = 0; j < prices.Count - period + 1; j++)
            {
                double sum = 0;
                for (int i = 0; i < period; i++)
                {
                    sum += prices[j + i].Close;
                }
                sma.Add(sum / period);
            }

            // period/2 is integer division before Floor, so period 20 gives shift 11 and period 5
            // gives shift 3.
            int shift = (int)Math.Floor((double)(period / 2)) + 1;

            // Output runs from index shift to Count-period-1 and pairs close i with sma[i-shift],
            // the window that starts shift records earlier. With 30 records and period 5 this
            // covers indexes 3 to 24. With 30 records and period 20 the range is empty and nothing
            // is produced.
            for (int i = shift; i < prices.Count - period; i++)
            {
                result.Add(prices[i].Date, (prices[i].Close - sma[i - shift]));
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Each output divides the move of the high/low midpoint since the previous record by the
        /// volume per unit of range, volume/(high-low). Output starts at index 1, because the first
        /// record has no previous midpoint.
        /// </summary>
        public static Dictionary<DateTime, double> EaseOfMovement(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            if (prices.Count < 2)
                throw new ArgumentException("EaseOfMovement: Not enough elements in supplied set.");

            for (int i = 1; i < prices.Count; i++)
            {
                // Zero volume or a flat range stores 0, so neither the volume nor the range ever
                // becomes a divisor of 0 below.
                if (prices[i].Volume == 0 || prices[i].High == prices[i].Low)
                    result.Add(prices[i].Date, 0);
                else
                    result.Add(prices[i].Date, ((((prices[i].High + prices[i].Low) / 2) - ((prices[i - 1].High + prices[i - 1].Low) / 2)) / (prices[i].Volume / (prices[i].High - prices[i].Low))));
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Returns the bottom band first and the top band second. Each band is the simple average
        /// of period closes moved down or up by a percentage of itself.
        /// </summary>
        public static Collection<Dictionary<DateTime, double>> Envelopes(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Collection<Dictionary<DateTime, double>> result = new Collection<Dictionary<DateTime, double>>();

            Dictionary<DateTime, double> bottomBand = new Dictionary<DateTime, double>();
            Dictionary<DateTime, double> topBand = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            if (prices.Count < 2)
                throw new ArgumentException("Envelopes: Not enough elements in supplied set.");

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "20"));

            if (period < 1)
                throw new ArgumentException("Envelopes: Invalid period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("Envelopes: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            // Shift is a whole percentage parsed with int.Parse, so fractional text throws
            // FormatException; zero and negative values are rejected below.
            double percentShift = int.Parse(ExtractParameter(evaluator, scriptObj, "Shift", "7"));

            if (percentShift <= 0)
                throw new ArgumentException("Envelopes: Invalid shift percentage supplied (" + percentShift + "%).");

            if (period >= prices.Count)
                throw new ArgumentException("Envelopes: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            for (int i = 0; i < prices.Count - period + 1; i++)
            {
                double sum = 0;
                for (int j = 0; j < period; j++)
                {
                    sum += prices[i + j].Close;
                }

                double sma = sum / period;
                // percentShift is a double, so /100 is not integer division. An average of 50 with
                // the default 7 gives a shift of 3.5 and bands of 46.5 and 53.5.
                double shift = sma * (percentShift / 100);

                // As in BollingerBands, each window is keyed by its first date.
                bottomBand.Add(prices[i].Date, sma - shift);
                topBand.Add(prices[i].Date, sma + shift);
            }

            result.Add(bottomBand);
            result.Add(topBand);

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Produces one value per record from the second record on. Each value moves the previous
        /// close toward the current close by the weight 2/(period+1).
        /// </summary>
        public static Dictionary<DateTime, double> ExponentialMovingAverage(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            if (prices.Count < 2)
                throw new ArgumentException("ExponentialMovingAverage: Not enough elements in supplied set.");

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "20"));

            if (period < 1)
                throw new ArgumentException("ExponentialMovingAverage: Invalid period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("ExponentialMovingAverage: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            // Weight 2/(period+1): period 20 gives about 0.0952 and period 3 gives 0.5.
            double compensation = 2.0 / ((double)period + 1.0);

            // Example with period 3: closes 10 then 12 give 0.5*(12-10)+10 = 11. The period
            // changes only this weight, not where output starts.
            for (int i = 1; i < prices.Count; i++)
                result.Add(prices[i].Date, compensation * (prices[i].Close - prices[i - 1].Close) + prices[i - 1].Close);


            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Sums, over PeriodAccumulation positions, the ratio of a once-smoothed high-low range to
        /// a twice-smoothed one.
        /// </summary>
        public static Dictionary<DateTime, double> MassIndex(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> results = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            if (prices.Count < 2)
                throw new ArgumentException("MassIndex: Not enough elements in supplied set.");

            int periodEMA = int.Parse(ExtractParameter(evaluator, scriptObj, "PeriodEMA", "9"));

            if (periodEMA < 1)
                throw new ArgumentException("MassIndex: Invalid period supplied (" + periodEMA + ").");
            if (periodEMA >= prices.Count)
                throw new ArgumentException("MassIndex: Period (" + periodEMA + ") is too large for this set of data (" + prices.Count + " items).");

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "PeriodAccumulation", "25"));
            if (period < 1)
                throw new ArgumentException("MassIndex: Invalid average period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("MassIndex: Accumulation period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            // continuousRange has one entry per record. emaFirst then has Count-1 entries and
            // emaSecond has Count-2; each step combines neighbouring values using the weight
            // 2/(PeriodEMA+1).
            Collection<double> continuousRange = new Collection<double>();

            for (int i = 0; i < prices.Count; i++)
                continuousRange.Add(prices[i].High - prices[i].Low);

            double compensation = 2.0 / (periodEMA + 1.0);

            Collection<double> emaFirst = new Collection<double>();

            for (int i = 1; i < continuousRange.Count; i++)
                emaFirst.Add(compensation * (continuousRange[i] - continuousRange[i - 1]) + continuousRange[i - 1]);

            Collection<double> emaSecond = new Collection<double>();

            for (int i = 1; i < emaFirst.Count; i++)
                emaSecond.Add(compensation * (emaFirst[i] - emaFirst[i - 1]) + emaFirst[i - 1]);

            Collection<double> ratio = new Collection<double>();

            // Pairs emaFirst[i] with emaSecond[i] for every i below emaSecond.Count, so the ratio
            // list also has Count-2 entries.
            for (int i = 0; i < emaSecond.Count; i++)
            {
                // When the second average is zero, the ratio is NaN if the first is also 0, and
                // otherwise an infinity with the first's sign. The sums below then carry that
                // value instead of throwing.
                if (emaSecond[i] != 0)
                    ratio.Add(emaFirst[i] / emaSecond[i]);
                else
                {
                    if (emaFirst[i] == 0) ratio.Add(Double.NaN);
                    else ratio.Add((emaFirst[i] > 0 ? Double.PositiveInfinity : Double.NegativeInfinity));
                }
            }

            // Each sum covers ratio[i-period+1..i] and is keyed by prices[i].Date; example: period
            // 3 at i 5 adds ratios 3, 4 and 5. Because ratio has only Count-2 entries, a
            // PeriodAccumulation of Count-2 or more produces nothing.
            for (int i = period; i < ratio.Count; i++)
            {
                double sum = 0;
                for (int j = 0; j < period; j++)
                    sum += (ratio[i - j]);

                results.Add(prices[i].Date, sum);
            }

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// Midpoint of each record's high and low, one value per record; e.g. high 12 and low 10
        /// give 11.
        /// </summary>
        public static Dictionary<DateTime, double> MedianPrice(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            for (int i = 0; i < prices.Count; i++)
                result.Add(prices[i].Date, (prices[i].High + prices[i].Low) / 2);

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Money flow index over period records: 100 minus 100/(1+positive flow/negative flow).
        /// Each flow is typical price times volume, signed by the direction the typical price
        /// moved.
        /// </summary>
        public static Dictionary<DateTime, double> MoneyFlowIndex(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> results = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "14"));

            if (period < 1)
                throw new ArgumentException("MoneyFlowIndex: Invalid period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("MoneyFlowIndex: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            System.Collections.ObjectModel.Collection<double> moneyFlow = new System.Collections.ObjectModel.Collection<double>();

            // previousTypicalPrice starts at 0, so the first record's flow counts as positive
            // whenever its typical price is above 0.
            double previousTypicalPrice = 0;

            for (int i = 0; i < prices.Count; i++)
            {
                double typicalPrice = (prices[i].High + prices[i].Low + prices[i].Close) / 3;
                double moneyFlowVal = typicalPrice * prices[i].Volume;
                // An unchanged typical price adds a flow of 0. In the sums below it falls on the
                // negative side but adds nothing.
                if (typicalPrice > previousTypicalPrice)
                    moneyFlow.Add(moneyFlowVal);
                else if (typicalPrice < previousTypicalPrice)
                    moneyFlow.Add(-1 * moneyFlowVal);
                else moneyFlow.Add(0);

                previousTypicalPrice = typicalPrice;
            }


            for (int i = period - 1; i < prices.Count; i++)
            {
                double pSum = 0;
                double nSum = 0;

                // Walks back from i over period entries, i down to i-period+1. Negative flows are
                // subtracted so that nSum comes out positive.
                for (int j = i; j > i - period; j--)
                {
                    if (moneyFlow[j] > 0)
                        pSum += moneyFlow[j];
                    else
                        nSum -= moneyFlow[j];
                }

                double moneyRatio;
                // With no negative flow the ratio is set to 0, so that window's index is 0.
                // Example: pSum 300 and nSum 100 give ratio 3 and 100-100/4 = 75.
                if (nSum != 0)
                    moneyRatio = pSum / nSum;
                else moneyRatio = 0;

                double MFI = 100.0 - 100.0 / (1.0 + moneyRatio);

                results.Add(prices[i].Date, MFI);
            }

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// For each record from index PeriodLong-1 on, subtracts the simple average of the last
        /// PeriodLong closes from the simple average of the last PeriodShort closes.
        /// </summary>
        public static Dictionary<DateTime, double> MovingAverageConvergenceDivergence(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> results = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            if (prices.Count < 2)
                throw new ArgumentException("MovingAverageConvergenceDivergence: Not enough elements in supplied set.");

            int periodS = int.Parse(ExtractParameter(evaluator, scriptObj, "PeriodShort", "12"));

            if (periodS < 1)
                throw new ArgumentException("MovingAverageConvergenceDivergence: Invalid short period supplied (" + periodS + ").");
            if (periodS >= prices.Count)
                throw new ArgumentException("MovingAverageConvergenceDivergence: Short period (" + periodS + ") is too large for this set of data (" + prices.Count + " items).");

            int periodL = int.Parse(ExtractParameter(evaluator, scriptObj, "PeriodLong", "26"));

            if (periodL < 1)
                throw new ArgumentException("MovingAverageConvergenceDivergence: Invalid short period supplied (" + periodL + ").");
            if (periodL >= prices.Count)
                throw new ArgumentException("MovingAverageConvergenceDivergence: Short period (" + periodL + ") is too large for this set of data (" + prices.Count + " items).");

            // The long window must be strictly larger. Both sums end at i, so the long window
            // decides where output starts.
            if (periodL <= periodS)
                throw new ArgumentException("MovingAverageConvergenceDivergence: Short period (" + periodS + ") should be smaller than the long period (" + periodL + ").");

            for (int i = periodL - 1; i < prices.Count; i++)
            {
                double MAL = 0;
                for (int j = 0; j < periodL; j++)
                {
                    MAL += prices[i - j].Close;
                }

                double MAS = 0;
                for (int j = 0; j < periodS; j++)
                {
                    MAS += prices[i - j].Close;
                }

                // Example: short period 2, long period 3 and closes 10, 11, 13 give (24/2)-(34/3)
                // ≈ 0.67 at the third date.
                results.Add(prices[i].Date, (MAS / periodS) - (MAL / periodL));
            }

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// Index that starts at InitialVolume and follows the percentage change in close only on
        /// records whose volume did not rise above the previous record's volume.
        /// </summary>
        public static Dictionary<DateTime, double> NegativeVolumeIndex(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> results = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            // InitialVolume is parsed with int.Parse and then widened to double, so it must be
            // whole-number text. An empty input throws at prices[0] on the next line.
            double initialValue = int.Parse(ExtractParameter(evaluator, scriptObj, "InitialVolume", "100"));
            results.Add(prices[0].Date, initialValue);

            for (int i = 1; i < prices.Count; i++)
            {
                // A rise in volume copies the previous value; equal or lower volume applies the
                // change. Example: index 100 and a close moving from 50 to 55 on lower volume give
                // 0.1*100+100 = 110.
                if (prices[i].Volume > prices[i - 1].Volume)
                    results.Add(prices[i].Date, results[prices[i - 1].Date]);
                else
                    results.Add(prices[i].Date, (((prices[i].Close - prices[i - 1].Close) / prices[i - 1].Close) * results[prices[i - 1].Date]) + results[prices[i - 1].Date]);
            }

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// Cumulative volume, added when the close rises and subtracted when it falls, reported
        /// from the second record on.
        /// </summary>
        public static Dictionary<DateTime, double> OnBalanceVolume(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> results = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            // The balance starts at 0 and the first record gets no entry. An unchanged close
            // repeats the current balance.
            double balance = 0.0;

            for (int i = 1; i < prices.Count; i++)
            {
                if (prices[i].Close > prices[i - 1].Close)
                    balance += prices[i].Volume;
                else if (prices[i].Close < prices[i - 1].Close)
                    balance -= prices[i].Volume;

                results.Add(prices[i].Date, balance);
            }

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// Percentage change of every later close from the first close; e.g. a first close of 50
        /// and a later close of 60 give 20.
        /// </summary>
        public static Dictionary<DateTime, double> Performance(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> results = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            double initialValue = prices[0].Close; // First value of data set

            // A zero first close would be a divisor of 0, so it is rejected. An empty input throws
            // at prices[0] before this check is reached.
            if (initialValue == 0)
                throw new ArgumentException("Performance: Initial value of data is unsuitable (zero) for comparison.");

            // The loop starts at 1, so the first date has no entry.
            for (int i = 1; i < prices.Count; i++)
                results.Add(prices[i].Date, 100 * ((prices[i].Close - initialValue) / initialValue));

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// Mirror of NegativeVolumeIndex: applies the percentage change in close when volume is
        /// equal to or above the previous volume, and otherwise repeats the previous value.
        /// </summary>
        public static Dictionary<DateTime, double> PositiveVolumeIndex(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> results = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            // Same parsing and empty-input behaviour as in NegativeVolumeIndex; the first date
            // holds the start value.
            double initialValue = int.Parse(ExtractParameter(evaluator, scriptObj, "InitialVolume", "100"));
            results.Add(prices[0].Date, initialValue);

            for (int i = 1; i < prices.Count; i++)
            {
                if (prices[i].Volume >= prices[i - 1].Volume)
                    results.Add(prices[i].Date, (((prices[i].Close - prices[i - 1].Close) / prices[i - 1].Close) * results[prices[i - 1].Date]) + results[prices[i - 1].Date]);
                else
                    results.Add(prices[i].Date, results[prices[i - 1].Date]);
            }

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// Running total of volume times the fractional change in close, starting at 0 on the first
        /// date.
        /// </summary>
        public static Dictionary<DateTime, double> PriceVolumeTrend(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> results = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            double initialValue = prices[0].Close;

            results.Add(prices[0].Date, 0);

            for (int i = 1; i < prices.Count; i++)
            {
                // Example: volume 1000 with a close moving from 50 to 55 adds 1000*5/50 = 100 to
                // the previous total. A previous close of 0 becomes a divisor of 0.
                results.Add(prices[i].Date, (prices[i].Volume * (prices[i].Close - prices[i - 1].Close) / prices[i - 1].Close) + results[prices[i - 1].Date]);
            }

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// Percentage change of each close from the close period records earlier.
        /// </summary>
        public static Dictionary<DateTime, double> RateOfChange(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> results = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "10"));

            if (period < 1)
                throw new ArgumentException("RateOfChange: Invalid period supplied (" + period + ").");
            // period may equal Count. That passes this check but produces an empty result, because
            // the loop starts at index period.
            if (period > prices.Count)
                throw new ArgumentException("RateOfChange: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            for (int i = period; i < prices.Count; i++)
            {
                // Example: period 10, a close of 100 at index 0 and 110 at index 10 give 10 at
                // index 10's date.
                results.Add(prices[i].Date, 100 * (prices[i].Close - prices[i - period].Close) / prices[i - period].Close);
            }

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// Maps the ratio of smoothed up entries to smoothed down entries onto 0..100 using
        /// 100-100/(1+ratio).
        /// </summary>
        public static Dictionary<DateTime, double> RelativeStrengthIndex(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> resulst = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "14"));

            if (period < 1)
                throw new ArgumentException("RelativeStrengthIndex: Invalid period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("RelativeStrengthIndex: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            Collection<double> increments = new Collection<double>();
            Collection<double> decrements = new Collection<double>();

            // Index 0 has no previous close, so both lists start with 0. Every later record adds
            // exactly one entry to each list, which keeps both lists aligned with prices.
            increments.Add(0);
            decrements.Add(0);

            for (int i = 1; i < prices.Count; i++)
            {
                if (prices[i].Close > prices[i - 1].Close)
                {
                    increments.Add(prices[i].Close - prices[i - 1].Close);
                    decrements.Add(0);
                }
                else if (prices[i].Close < prices[i - 1].Close)
                {
                    decrements.Add(prices[i - 1].Close - prices[i].Close);
                    increments.Add(0);
                }
                else
                {
                    increments.Add(0);
                    decrements.Add(0);
                }
            }

            double initialIncrements = 0;
            double initialDecrements = 0;

            // The first average is a plain mean of entries 0..period-1 and is keyed at
            // prices[period-1].
            for (int i = 0; i < period; i++)
            {
                initialIncrements += increments[i];
                initialDecrements += decrements[i];
            }

            double internAvgInc = initialIncrements / period;
            double internAvgDec = initialDecrements / period;
            double ratio;

            // With no down entries the value is set to the top of the scale, 100, instead of
            // dividing by zero.
            if (internAvgDec == 0)
                resulst.Add(prices[period - 1].Date, 100);
            else
            {
                ratio = internAvgInc / internAvgDec;
                resulst.Add(prices[period - 1].Date, 100 - (100 / (1 + ratio)));
            }

            // Later averages are smoothed as (old*(period-1)+new)/period. Example: period 14, an
            // average of 2 and a new entry of 0 give 26/14 ≈ 1.857.
            for (int i = period; i < prices.Count; i++)
            {
                internAvgDec = ((internAvgDec * (period - 1)) + decrements[i]) / period;
                internAvgInc = ((internAvgInc * (period - 1)) + increments[i]) / period;

                if (internAvgDec == 0)
                    resulst.Add(prices[i].Date, 100);
                else
                {
                    ratio = internAvgInc / internAvgDec;
                    resulst.Add(prices[i].Date, 100 - (100 / (1 + ratio)));
                }
            }

            evaluator.ExitScope();
            return resulst;
        }

        /// <summary>
        /// Plain average of the last period closes at each record from index period-1, recomputing
        /// each window from scratch.
        /// </summary>
        public static Dictionary<DateTime, double> SimpleMovingAverage(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> results = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "10"));

            if (period < 1)
                throw new ArgumentException("SimpleMovingAverage: Invalid period supplied (" + period + ").");
            // period must be below Count, so at least two windows are always produced.
            if (period >= prices.Count)
                throw new ArgumentException("SimpleMovingAverage: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            double sum = 0.0;

            for (int i = period - 1; i < prices.Count; i++)
            {
                for (int j = i - period + 1; j <= i; j++)
                    sum += prices[j].Close;

                // Example: period 3 with closes 10, 11, 12 gives 11 at the third date. The sum is
                // reset after every window.
                results.Add(prices[i].Date, sum / period);
                sum = 0.0;
            }

            evaluator.ExitScope();
            return results;
        }

        /// <summary>
        /// Population standard deviation of the closes in each window of period records, keyed by
        /// the window's last date.
        /// </summary>
        public static Dictionary<DateTime, double> StandardDeviation(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "20"));

            if (period < 1)
                throw new ArgumentException("StandardDeviation: Invalid period supplied (" + period + ").");
            // period may equal Count, which gives a single value at the last date.
            if (period > prices.Count)
                throw new ArgumentException("StandardDeviation: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");
            
            Collection<double> sma = new Collection<double>();

            for (int i = 0; i < prices.Count - period + 1; i++)
            {
                double sum = 0;
                for (int j = i; j <= i + period - 1; j++)
                {
                    sum += prices[j].Close;
                }

                sma.Add(sum / period);

                double stddev = 0;

                for (int j = i; j <= i + period - 1; j++)
                {
                    double distance = sma.Last() - prices[j].Close;
                    stddev += distance * distance;
                }
                // Divides by period rather than period-1. Example: closes 2, 4, 6 have mean 4 and
                // give sqrt(8/3) ≈ 1.633 at the third date.
                result.Add(prices[i + period - 1].Date, (double)Math.Sqrt((double)(stddev / period)));
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Returns %K then %D. %K places each close within the high-low range of the last PeriodK
        /// records on a 0..100 scale; %D is the plain average of the last PeriodD %K values.
        /// </summary>
        public static Collection<Dictionary<DateTime, double>> StochasticIndicator(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Collection<Dictionary<DateTime, double>> result = new Collection<Dictionary<DateTime, double>>();
            Dictionary<DateTime, double> k = new Dictionary<DateTime, double>();
            Dictionary<DateTime, double> d = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            int periodK = int.Parse(ExtractParameter(evaluator, scriptObj, "PeriodK", "10"));

            if (periodK < 1)
                throw new ArgumentException("StochasticIndicator: Invalid Period-K supplied (" + periodK + ").");
            if (periodK >= prices.Count)
                throw new ArgumentException("StochasticIndicator: Period-K (" + periodK + ") is too large for this set of data (" + prices.Count + " items).");

            int periodD = int.Parse(ExtractParameter(evaluator, scriptObj, "PeriodD", "10"));

            if (periodD < 1)
                throw new ArgumentException("StochasticIndicator: Invalid Period-D supplied (" + periodD + ").");
            if (periodD >= prices.Count)
                throw new ArgumentException("StochasticIndicator: Period-D (" + periodD + ") is too large for this set of data (" + prices.Count + " items).");
 
            for (int i = (periodK - 1); i < prices.Count; i++)
            {
                // Starting from the extreme double values lets the first record of each window set
                // both bounds.
                double highest = double.MinValue;
                double lowest = double.MaxValue;

                for (int j = i - periodK + 1; j <= i; j++)
                {
                    highest = Math.Max(highest, prices[j].High);
                    lowest = Math.Min(lowest, prices[j].Low);
                }

                // A window with no range gives %K 0 instead of dividing by zero.
                if (highest == lowest)
                {
                    k.Add(prices[i].Date, 0);
                    continue;
                }
                // Example: highest 20, lowest 10 and close 15 give 50.
                k.Add(prices[i].Date, 100 * (prices[i].Close - lowest) / (highest - lowest));
            }

            double sum = 0;
            // Walks k by position with ElementAt, relying on the dictionary enumerating in
            // insertion order; the first %D lands on the PeriodD-th %K date. k has Count-PeriodK+1
            // entries, so a PeriodD larger than that produces no %D values.
            for (int i = (periodD - 1); i < k.Count; i++)
            {
                for (int j = i - periodD + 1; j <= i; j++)
                {
                    sum += k.ElementAt(j).Value;
                }


                d.Add(k.ElementAt(i).Key, sum / periodD);

                
                sum = 0;
            }

            result.Add(k);
            result.Add(d);

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Averages simple averages: first over ceil(period/2) closes, then over an odd number of
        /// those first-stage values.
        /// </summary>
        public static Dictionary<DateTime, double> TriangularMovingAverage(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            if (prices.Count < 2)
                throw new ArgumentException("TriangularMovingAverage: Not enough elements in supplied set.");

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "20"));

            // period must be at least 2 and below Count.
            if (period < 2)
                throw new ArgumentException("TriangularMovingAverage: Invalid period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("TriangularMovingAverage: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            // Example: period 20 gives firstPeriod 10 and secondPeriod 11. Period 9 gives 5 and 5,
            // because an odd firstPeriod is kept as it is.
            int firstPeriod = (int)Math.Ceiling((double)period / 2);
            int secondPeriod = (firstPeriod % 2 == 0) ? (firstPeriod + 1) : (firstPeriod);

            Dictionary<DateTime, double> SMA_stepOne = new Dictionary<DateTime, double>(); 

            //Calculate partial Simple Moving Average sums
            for (int i = firstPeriod - 1; i < prices.Count; i++)
            {
                double sum = 0;
                for (int j = i - firstPeriod + 1; j <= i; j++)
                {
                    sum += prices[j].Close;
                }
                // First-stage values are keyed by the last date of their window, so SMA_stepOne
                // holds Count-firstPeriod+1 entries in date order.
                SMA_stepOne.Add(prices[i].Date, sum / firstPeriod);
            }

            //Calculate Triangular Moving Average
            for (int i = secondPeriod - 1; i < SMA_stepOne.Count; i++)
            {
                double sum = 0;
                for(int j = i - secondPeriod + 1; j<=i; j++)
                {
                    sum += SMA_stepOne.ElementAt(j).Value;
                }
                result.Add(SMA_stepOne.ElementAt(i).Key, sum / secondPeriod);
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Percentage change between consecutive values of a close price smoothed three times by
        /// the same exponential average.
        /// </summary>
        public static Dictionary<DateTime, double> TRIX(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            if (prices.Count < 2)
                throw new ArgumentException("TRIX: Not enough elements in supplied set.");

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "20"));

            if (period < 2)
                throw new ArgumentException("TRIX: Invalid period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("TRIX: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");
            
            // Weight 2/(period+1); period 20 gives about 0.0952.
            double compensation = (double)2.0 / (period + (double)1.0);

            Dictionary<DateTime, double> EMA = new Dictionary<DateTime, double>();
            
            // Each stage is seeded with its input's first value and then moves toward each new
            // input by the weight, so all three stages hold one entry per record.
            EMA.Add(prices[0].Date, prices[0].Close);

            for (int i = 1; i < prices.Count; i++)
                EMA.Add(prices[i].Date, (compensation * (prices[i].Close - EMA.ElementAt(i-1).Value) + EMA.ElementAt(i-1).Value));

            Dictionary<DateTime, double> TEMA = new Dictionary<DateTime, double>();
            TEMA.Add(EMA.ElementAt(0).Key, EMA.ElementAt(0).Value);
            for (int i = 1; i < EMA.Count; i++)
                TEMA.Add(EMA.ElementAt(i).Key, (compensation * (EMA.ElementAt(i).Value - TEMA.ElementAt(i-1).Value) + TEMA.ElementAt(i-1).Value));

            Dictionary<DateTime, double> TE3MA = new Dictionary<DateTime, double>();
            TE3MA.Add(TEMA.ElementAt(0).Key, TEMA.ElementAt(0).Value);
            for (int i = 1; i < TEMA.Count; i++)
                TE3MA.Add(TEMA.ElementAt(i).Key, (compensation * (TEMA.ElementAt(i).Value - TE3MA.ElementAt(i - 1).Value) + TE3MA.ElementAt(i-1).Value));

            // Output starts at index 1; e.g. third-stage values of 50 and 50.5 give 1. A zero
            // previous value becomes a divisor of 0.
            for (int i = 1; i < TE3MA.Count; i++)
                result.Add(TE3MA.ElementAt(i).Key, 100 * (TE3MA.ElementAt(i).Value - TE3MA.ElementAt(i - 1).Value) / TE3MA.ElementAt(i - 1).Value);

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Typical price, (high+low+close)/3, for every record; e.g. 12, 10 and 11 give 11.
        /// </summary>
        public static Dictionary<DateTime, double> TypicalPrice(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            foreach (StockPrice stockPrice in prices)
            {
                result.Add(stockPrice.Date, (stockPrice.High + stockPrice.Low + stockPrice.Close) / 3);
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Percentage change of an exponential average of the high-low range, measured between two
        /// points PeriodROC-1 records apart.
        /// </summary>
        public static Dictionary<DateTime, double> VolatilityChaikins(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);


            int EMA_period = int.Parse(ExtractParameter(evaluator, scriptObj, "PeriodEMA", "10"));

            if (EMA_period < 1)
                throw new ArgumentException("VolatilityChaikins: Invalid exponential moving average period supplied (" + EMA_period + ").");
            if (EMA_period >= prices.Count)
                throw new ArgumentException("VolatilityChaikins: Exponential moving average period (" + EMA_period + ") is too large for this set of data (" + prices.Count + " items).");

            int ROC_period = int.Parse(ExtractParameter(evaluator, scriptObj, "PeriodROC", "10"));

            if (ROC_period < 1)
                throw new ArgumentException("VolatilityChaikins: Invalid rate of change period supplied (" + ROC_period + ").");
            if (ROC_period >= prices.Count)
                throw new ArgumentException("VolatilityChaikins: Rate of change period (" + ROC_period + ") is too large for this set of data (" + prices.Count + " items).");

            double compensation = 2.0 / ((double)EMA_period + 1.0);

            // The average is seeded with the first record's range and then updated with the weight
            // 2/(PeriodEMA+1), giving one value per record.
            Dictionary<DateTime, double> EMA = new Dictionary<DateTime, double>();
            EMA.Add(prices[0].Date, prices[0].High - prices[0].Low);

            for (int i = 1; i < prices.Count; i++)
                EMA.Add(prices[i].Date, (compensation * (prices[i].High - prices[i].Low - EMA.ElementAt(i - 1).Value) + EMA.ElementAt(i-1).Value));

            // Starts at index PeriodROC-1 and compares with index i-PeriodROC+1. With PeriodROC
            // 10, the first output at index 9 compares with index 0, and PeriodROC 1 compares each
            // value with itself. A zero earlier average becomes a divisor of 0.
            for (int i = ROC_period - 1; i < EMA.Count; i++)
            {
                result.Add(EMA.ElementAt(i).Key, 100 * (EMA.ElementAt(i).Value - EMA.ElementAt(i - ROC_period + 1).Value) / EMA.ElementAt(i - ROC_period + 1).Value);
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Compares a short and a long exponential average of volume, both seeded with the first
        /// record's volume.
        /// </summary>
        public static Dictionary<DateTime, double> VolumeOscillator(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            int periodS = int.Parse(ExtractParameter(evaluator, scriptObj, "PeriodShort", "5"));

            if (periodS < 1)
                throw new ArgumentException("VolumeOscillator: Invalid short period supplied (" + periodS + ").");
            if (periodS >= prices.Count)
                throw new ArgumentException("VolumeOscillator: Short period (" + periodS + ") is too large for this set of data (" + prices.Count + " items).");

            int periodL = int.Parse(ExtractParameter(evaluator, scriptObj, "PeriodLong", "10"));

            if (periodL < 1)
                throw new ArgumentException("VolumeOscillator: Invalid long period supplied (" + periodL + ").");
            if (periodL >= prices.Count)
                throw new ArgumentException("VolumeOscillator: Long period (" + periodL + ") is too large for this set of data (" + prices.Count + " items).");

            bool isPercent = true;

            // The default periods 5 and 10 give weights of 1/3 and 2/11.
            double compensationS = 2.0 / ((double)periodS + 1.0);
            double compensationL = 2.0 / ((double)periodL + 1.0);

            Dictionary<DateTime, double> emaVolS = new Dictionary<DateTime, double>();
            Dictionary<DateTime, double> emaVolL = new Dictionary<DateTime, double>();

            emaVolS.Add(prices[0].Date, prices[0].Volume);
            emaVolL.Add(prices[0].Date, prices[0].Volume);

            for (int i = 1; i < prices.Count; i++)
            {
                emaVolS.Add(prices[i].Date, (compensationS * (prices[i].Volume - emaVolS.ElementAt(i - 1).Value) + emaVolS.ElementAt(i - 1).Value));
                emaVolL.Add(prices[i].Date, (compensationL * (prices[i].Volume - emaVolL.ElementAt(i - 1).Value) + emaVolL.ElementAt(i - 1).Value));
            }

            if (isPercent)
            {
                // Output is the difference as a percentage of the long average, from index 1 on;
                // e.g. a short average of 1100 and a long one of 1000 give 10. A zero long average
                // becomes a divisor of 0.
                for (int i = 1; i < prices.Count; i++)
                    result.Add(prices[i].Date, (emaVolS.ElementAt(i).Value - emaVolL.ElementAt(i).Value) * 100 / (emaVolL.ElementAt(i).Value));
            }
            else
            {
                for (int i = 1; i < prices.Count; i++)
                    result.Add(prices[i].Date, Math.Abs(emaVolS.ElementAt(i).Value - emaVolL.ElementAt(i).Value));
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Close counted twice: (high+low+2*close)/4; e.g. 12, 10 and 11 give 11.
        /// </summary>
        public static Dictionary<DateTime, double> WeightedClose(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            foreach (StockPrice stockPrice in prices)
            {
                result.Add(stockPrice.Date, (stockPrice.High + stockPrice.Low + 2 * stockPrice.Close) / 4);
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Linear weighted average of the last period closes, where the newest close has weight
        /// period and the oldest has weight 1.
        /// </summary>
        public static Dictionary<DateTime, double> WeightedMovingAverage(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            if (prices.Count < 2)
                throw new ArgumentException("WeightedMovingAverage: Not enough elements in supplied set.");

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "20"));

            if (period < 2)
                throw new ArgumentException("WeightedMovingAverage: Invalid period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("WeightedMovingAverage: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            // The weights 1..period add up to period*(period+1)/2, e.g. 6 for period 3.
            double weightedSum = ((double)period * ((double)period + 1.0)) / 2.0;

            for (int i = period - 1; i < prices.Count; i++)
            {
                double partialPrices = 0.0;
                for (int j = i - period + 1; j <= i; j++)
                    partialPrices += prices[j].Close * (double)(j - i + period);

                result.Add(prices[i].Date, partialPrices / weightedSum);
            }

            evaluator.ExitScope();
            return result;
        }

        /// <summary>
        /// Shows how far the close sits below the highest high of the last period records, from 0
        /// at that high down to -100 at the lowest low.
        /// </summary>
        public static Dictionary<DateTime, double> WilliamsR(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            evaluator.EnterNewScope(null);

            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();
            Collection<StockPrice> prices = ExtractStocks(evaluator, set1, scriptObj);

            int period = int.Parse(ExtractParameter(evaluator, scriptObj, "Period", "14"));

            if (period < 1)
                throw new ArgumentException("WilliamsR: Invalid period supplied (" + period + ").");
            if (period >= prices.Count)
                throw new ArgumentException("WilliamsR: Period (" + period + ") is too large for this set of data (" + prices.Count + " items).");

            for (int i = (period - 1); i < prices.Count; i++)
            {
                double max = Double.MinValue;
                double min = Double.MaxValue;
                for (int j = 0; j < period; j++)
                {
                    max = Math.Max(max, prices[i - j].High);
                    min = Math.Min(min, prices[i - j].Low);
                }

                // A flat window gives 0 instead of dividing by zero. Example: high 20, low 10 and
                // close 12 give -100*8/10 = -80.
                if (max == min)
                    result.Add(prices[i].Date, 0);
                else
                    result.Add(prices[i].Date, -100 * (max - prices[i].Close) / (max - min));

            }

            evaluator.ExitScope();
            return result;
        }



        /// <summary>
        /// Extracts the needed stock data from the current series.
        /// </summary>
        static Collection<StockPrice> ExtractStocks(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            var root = (scriptObj as ASNode)[0];
            // Converts the input sequence into a list of StockPrice records in enumeration order.
            // An empty sequence returns an empty list, which then meets each caller's own count
            // checks or index access.
            Collection<StockPrice> prices = new Collection<StockPrice>();

            IEnumerator enumerator = set1.GetEnumerator();
            if (!enumerator.MoveNext()) return prices;

            // The first item decides the path. If it is a StockPrice, every item is cast with as,
            // so any later item of another type becomes a null entry.
            if (enumerator.Current is StockPrice)
            {
                prices.Add(enumerator.Current as StockPrice);

                while (enumerator.MoveNext())
                    prices.Add(enumerator.Current as StockPrice);
            }
            else
            {
                StockPrice sp = new StockPrice();
                // Otherwise the property lookups are taken once from the first item's type and
                // reused for every item, so each item must expose that type's High, Low, Open,
                // Close, Volume and Date. A missing property leaves a null PropertyInfo, and the
                // GetValue call on it throws NullReferenceException.
                Type t = enumerator.Current.GetType();

                PropertyInfo pHigh = t.GetProperty("High");
                PropertyInfo pLow = t.GetProperty("Low");
                PropertyInfo pOpen = t.GetProperty("Open");
                PropertyInfo pClose = t.GetProperty("Close");
                PropertyInfo pVolume = t.GetProperty("Volume");
                PropertyInfo pDate = t.GetProperty("Date");

                // Each value goes through ToString and then double.Parse or DateTime.Parse, which
                // use the current culture, so text that does not parse throws FormatException.
                sp.High = double.Parse(pHigh.GetValue(enumerator.Current, null).ToString());
                sp.Low = double.Parse(pLow.GetValue(enumerator.Current, null).ToString());
                sp.Open = double.Parse(pOpen.GetValue(enumerator.Current, null).ToString());
                sp.Close = double.Parse(pClose.GetValue(enumerator.Current, null).ToString());
                sp.Volume = double.Parse(pVolume.GetValue(enumerator.Current, null).ToString());
                sp.Date = DateTime.Parse(pDate.GetValue(enumerator.Current, null).ToString());
                prices.Add(sp);

                while (enumerator.MoveNext())
                {
                    // A new StockPrice per item keeps every record a separate object in the list.
                    sp = new StockPrice();
                    sp.High = double.Parse(pHigh.GetValue(enumerator.Current, null).ToString());
                    sp.Low = double.Parse(pLow.GetValue(enumerator.Current, null).ToString());
                    sp.Open = double.Parse(pOpen.GetValue(enumerator.Current, null).ToString());
                    sp.Close = double.Parse(pClose.GetValue(enumerator.Current, null).ToString());
                    sp.Volume = double.Parse(pVolume.GetValue(enumerator.Current, null).ToString());
                    sp.Date = DateTime.Parse(pDate.GetValue(enumerator.Current, null).ToString());
                    prices.Add(sp);
                }
            }
            return prices;
        }

        /// <summary>
        /// Looks among the children of the script node for one whose first child names
        /// parameterName, and returns that child's evaluated value as text, or option when no child
        /// matches.
        /// </summary>
        static string ExtractParameter(ExpressionEvaluator evaluator, object root, string parameterName, string option)
        {
            string result = option;

            ASNode rootNode = root as ASNode;

            // A script object that is not an ASNode leaves every setting at its default.
            if (rootNode == null)
                return result;

            foreach (ASNode child in rootNode.Children)
            {
                ASNodeName t = child[0] as ASNodeName;
                // The first matching child wins, and later children with the same name are
                // ignored.
                if (t != null && t.Name == parameterName)
                {
                    // Context.Self is set to the matching child before its value node child[1] is
                    // evaluated, and the value is then read from that node's RValue. Callers parse
                    // the returned text, so a value that is not integer text throws
                    // FormatException there.
                    evaluator.Context.Self = child;
                    evaluator.Evaluate(child[1]);
                    result = child[1].RValue.ToString();
                    break;
                }
            }
            return result;
        }
    }

}
