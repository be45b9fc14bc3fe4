/*
 * Compares a single time-dependent variable with itself over time. For one range, the reference
 * value is the variable's value over the equally long span just before that range. For a run of
 * periods, each value is paired with the previous period's value, using this year's or last year's
 * data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Data
{
    internal class TimeDependentDelta : TimeDependentComparison
    {
        public TimeDependentVariable MainValue { get; private set; }

        public TimeDependentDelta(TimeDependentVariable mainValue)
        {
            MainValue = mainValue;
        }

        /// <summary>
        /// The historic range has the same length and ends where range starts. For March 1 to April
        /// 1 (31 days) in a non-leap year, it runs from January 29 to March 1.
        /// </summary>
        public override ITimeRangeItem GetValueForRange(TimeRange range)
        {
            TimeSpan srcDiff = range.End - range.Start;
            TimeRange historicRange = new TimeRange(range.Start - srcDiff, range.Start);

            ComparisonTimeRangeItem item = new ComparisonTimeRangeItem()
            {
                TimeRange = range,
                Value = (MainValue.GetValueForRange(range) as SingleValueTimeRangeItem).Value,
                Target = (MainValue.GetValueForRange(historicRange) as SingleValueTimeRangeItem).Value,
                SampleCount = (MainValue.GetValueForRange(range) as SingleValueTimeRangeItem).SampleCount
            };

            return item;
        }
        /// <summary>
        /// Period values 5, 7, 4 yield (Value, Target) pairs (5,5), (7,5), (4,7). The first period
        /// has no predecessor, so it is compared with itself.
        /// </summary>
        public override System.Collections.IEnumerable GetValuesInRangeLocal(TimeRange range, TimeUnit timeUnit)
        {
            double currValue = 0;
            double prevValue = 0;
            bool isFirst = true;
            foreach (TimeRange tmpRange in range.GetTimeRanges(timeUnit, TimeContext))
            {

                currValue = (MainValue.GetValueForRange(tmpRange) as SingleValueTimeRangeItem).Value;

                if (isFirst)
                {
                    prevValue = currValue;
                    isFirst = false;
                }

                yield return new ComparisonTimeRangeItem()
                {
                    TimeRange = tmpRange,
                    Value = currValue,
                    Target = prevValue
                };

                prevValue = currValue;

            }
        }

        /// <summary>
        /// Pairs values the same way as GetValuesInRangeLocal, but each value comes from the
        /// variable's last-year data for that period.
        /// </summary>
        public override System.Collections.IEnumerable GetValuesInRangeLastYearLocal(TimeRange range, TimeUnit timeUnit)
        {
            double currValue = 0;
            double prevValue = 0;
            bool isFirst = true;
            foreach (TimeRange tmpRange in range.GetTimeRanges(timeUnit, TimeContext))
            {

                currValue = (MainValue.GetValueForRangeLastYear(tmpRange) as SingleValueTimeRangeItem).Value;

                if (isFirst)
                {
                    prevValue = currValue;
                    isFirst = false;
                }

                yield return new ComparisonTimeRangeItem()
                {
                    TimeRange = tmpRange,
                    Value = currValue,
                    Target = prevValue
                };

                prevValue = currValue;

            }
        }
    }
}
