/*
 * Maps microchart X values, numbers or DateTimes, to pixels along one axis. Logical turns each
 * value into a double, with dates counted in days from a fixed reference date, and the range is
 * kept both as the raw object and as that double. An optional visible sub-range, which may be an
 * expression string evaluated on first use in Pixel, overrides the full range. Series report their
 * extents through ReportRange, which widens the range and notifies every registered sender that
 * implements IHandlesXRangeChange. DateLevelRange hands the date range to DateTimeCoordinateHelper
 * to find the time period around a date.
 */
using System;
using System.Linq;
using System.Windows;
using ComponentArt.Win.DataVisualization.Data;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.CalcEngine;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Maps the X axis of microchart data coordinates to screen
    /// pixels.
    /// </summary>
    public class XAxisMapping
    {
        object xDataMinimum;
        object xDataMaximum;
        double xMinimum;

        /// <summary>
        /// Minimum 0 and maximum 1 give Pixel a non-empty range before any data is set; SetMaximum
        /// restores 1 when given null.
        /// </summary>
        double xMaximum = 1;

        //visible logical range - redefined with xMaximumVisible and xMinimumVisible
        object xDataMinimumVisible;
        object xDataMaximumVisible;

        double xMinimumVisible;
        double xMaximumVisible = 1;

        /// <summary>
        /// Reference point of the logical scale; every DateTime is measured in days from here.
        /// </summary>
        DateTime date0 = new DateTime(2000, 1, 1);

        /// <summary>
        /// Every object that has called ReportRange, in first-report order and without duplicates;
        /// none are ever removed.
        /// </summary>
        Collection<Object> senders = new Collection<object>();

        DateTimeCoordinateHelper dateTimeCoordinateHelper = new DateTimeCoordinateHelper();
        TimeContext timeContext;
        TimeUnit timeUnit;

        internal XAxisMapping()
        {
            IsAxisHorizontal = true;
        }
        internal object DataMinimum
        {
            get
            {
                return xDataMinimum;
            }
            set
            {
                SetMinimum(value);  
            }
        }


        internal object DataMaximum
        {
            get
            {
                return xDataMaximum;
            }
            set
            {
                SetMaximum(value);
            }
        }



        internal object DataMinimumVisible
        {
            get { return xDataMinimumVisible; }
            set { xDataMinimumVisible = value; ComputeLogicalVisibleRange(); }
        }
        internal object DataMaximumVisible
        {
            get { return xDataMaximumVisible; }
            set { xDataMaximumVisible = value; ComputeLogicalVisibleRange(); }

        }
        void ComputeLogicalVisibleRange()
        {
            // A null visible bound leaves its stored logical value unchanged; the Actual getters
            // below then fall back to the full range instead.
            if (DataMinimumVisible != null) xMinimumVisible = Logical(DataMinimumVisible);
            if (DataMaximumVisible != null) xMaximumVisible = Logical(DataMaximumVisible);
        }



        double ActualXMinimumVisible
        {
            get { return DataMinimumVisible == null ? xMinimum : xMinimumVisible; }
        }

        double ActualXMaximumVisible
        {
            get { return DataMaximumVisible == null ? xMaximum : xMaximumVisible; }
        }



        /// <summary>
        /// A null minimum gives logical 0, while a null maximum gives 1 in SetMaximum.
        /// </summary>
        void SetMinimum(object x)
        {
            xDataMinimum = x;
            xMinimum = Logical(x);
        }

        void SetMaximum(object x)
        {
            xDataMaximum = x;
            if (x == null) xMaximum = 1;
            else { xMaximum = Logical(x); }
        }



       internal double Logical(object xData)
        {
            try
            {
                if (xData == null) return (0);
                if (xData is DateTime)
                {
                    return ((((DateTime)xData) - date0).TotalDays);
                }
                return (Convert.ToDouble(xData));
            }
            catch { return (0); }
        }


        internal double Padding0 { get; set; }
        internal double Padding1 { get; set; }

        public double AxisLength { get; set; }
        public bool IsAxisHorizontal { get; set; }


        internal double Pixel(object xCoordinate)
        {
            // A visible bound still held as a string is an expression. It is evaluated on the
            // first call whose coordinate is not itself a string, and then replaced by its result,
            // so later calls skip this step.
            if (xDataMinimumVisible is string && ! (xCoordinate is string))
            {
                xDataMinimumVisible = TryCalc((string)xDataMinimumVisible);
                xMinimumVisible = Logical(xDataMinimumVisible);
            }
            if (xDataMaximumVisible is string && !(xCoordinate is string))
            {
               xDataMaximumVisible = TryCalc((string) xDataMaximumVisible); 
               xMaximumVisible = Logical(xDataMaximumVisible);
            }
            // Example: AxisLength 100, both paddings 5, range 0 to 10, x=4. Then eff is 90 and x
            // is 36, so a horizontal axis returns 41. A vertical axis flips this to 54 and returns
            // 59, which puts larger values nearer the top.
            double eff = AxisLength - Padding0 - Padding1;
            double range = ActualXMaximumVisible - ActualXMinimumVisible;
            double x = range == 0 ? eff / 2 : (Logical(xCoordinate) - ActualXMinimumVisible) / range * eff;

            if (!IsAxisHorizontal) x = eff - x;
            return (x + Padding0);
        }

        /// <summary>
        /// Any evaluation error is rethrown as a plain Exception that quotes the expression text.
        /// </summary>
        object TryCalc(string sValue)
        {
            try
            {
                return (new ExpressionEvaluator().Evaluate(sValue, new ExpressionEvaluationContext(null)));
            }
            catch
            {
                throw new Exception("Cannot evaluate '" + sValue + "' used in microchart x-range.");
            }
        }

        /// <summary>
        /// Setting the minimum to MaxValue and the maximum to MinValue means the next reported
        /// extents replace them rather than merge with old ones. The senders list and the raw data
        /// bounds are left as they are.
        /// </summary>
        internal void InitializeDataXCoordinateRange()
        {
            xMinimum = Double.MaxValue;
            xMaximum = Double.MinValue;
        }

        /// <summary>
        /// Only widens the range: a bound moves when the reported logical value extends it, or when
        /// no raw data bound is stored yet. Example: range 0 to 10, report 2 to 12, so the maximum
        /// becomes 12 and the minimum stays 0. Any move notifies every registered handler, the
        /// reporting sender included, with both the raw and logical bounds.
        /// </summary>
        internal void ReportRange(object sender, object xDataMinimum, object xDataMaximum, double xLogMinimum, double xLogMaximum)
        {
            bool change = false;
            if (!senders.Contains(sender)) senders.Add(sender);

            if (xLogMinimum < xMinimum || this.xDataMinimum == null)
            {
                change = true;
                xMinimum = xLogMinimum;
                this.xDataMinimum = xDataMinimum;
            }
            if (xLogMaximum > xMaximum || this.xDataMaximum == null)
            {
                change = true;
                xMaximum = xLogMaximum;
                this.xDataMaximum = xDataMaximum;
            }
            if (change)
                foreach (var s in senders)
                {
                    if (s is IHandlesXRangeChange)
                        (s as IHandlesXRangeChange).HandleXRangeChange(this.xDataMinimum,this.xDataMaximum,
                            xMinimum,  xMaximum);
                }
        }



        public TimeContext TimeContext
        {
            get { return timeContext; }
            set
            {
                // Compared by reference; a new context is passed to the helper, which drops its
                // cached periods.
                if ((object)timeContext != (object)value)
                {
                    timeContext = value;
                    dateTimeCoordinateHelper.TimeContext = this.timeContext;
                }
            }
        }


        public ComponentArt.Win.DataVisualization.Common.TimeUnit TimeUnit
        {
            get { return timeUnit; }
            set {
                if (timeUnit != value)
                {
                    timeUnit = value;
                    dateTimeCoordinateHelper.TimeUnit = this.timeUnit;
                }
            }
        }



        /// <summary>
        /// Works when the data bounds are DateTime values or TimeRange values. For TimeRange, the
        /// minimum's Start and the maximum's End bound the span. Any other type returns null.
        /// </summary>
        public DateTime[] DateLevelRange(DateTime date)
        {
            if (DataMaximum is DateTime)
            {
                dateTimeCoordinateHelper.DateRangeStart = (DateTime)DataMinimum;
                dateTimeCoordinateHelper.DateRangeEnd = (DateTime)DataMaximum;
                return (dateTimeCoordinateHelper.DateLevelRange(date));

            }
            else
                if (DataMaximum is TimeRange)
                {
                    dateTimeCoordinateHelper.DateRangeStart = (DataMinimum as TimeRange).Start;
                    dateTimeCoordinateHelper.DateRangeEnd = (DataMaximum as TimeRange).End;
                    return (dateTimeCoordinateHelper.DateLevelRange(date));
                }
                else return (null);
        }
    }
}
