/*
 * Base of the handlers that fill missing data points of a series (part 001's Linear, Cubic and
 * Constant handlers derive from it). The series hands over its points with SetData and then calls
 * ComputeMissingPoints; points still marked Missing afterwards are removed from the series.
 * Subclasses read the points through index-based accessors: X is the logical X coordinate and the
 * values are the numeric Y, range (From, To) or financial (Open, High, Low, Close) values. The
 * Set methods store new values on a point and mark it Interpolated.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public abstract class MissingPointHandler
    {
        private DataPointCollection dataPoints;

        internal void SetData(DataPointCollection dataPoints)
        {
            this.dataPoints = dataPoints;
        }

        public abstract void ComputeMissingPoints();

        protected int NPoints
        {
            get { return dataPoints == null ? 0 : dataPoints.Count; }
        }

        protected DataPoint Point(int i)
        {
            return dataPoints[i];
        }

        protected bool IsMissing(int i)
        {
            return Point(i).State == DataPointState.Missing;
        }

        /// <summary>
        /// True when the series binds From and To; the points then carry ranges.
        /// </summary>
        protected bool IsRange
        {
            get { return NPoints > 0 && Point(0).Series.IsRange; }
        }

        /// <summary>
        /// True when the series binds financial values (Open, High, Low, Close).
        /// </summary>
        protected bool IsFinancial
        {
            get { return NPoints > 0 && Point(0).Series.IsFinancial; }
        }

        protected double X(int i)
        {
            return Point(i).XAxisMapping.Data2Logical(Point(i).X);
        }

        protected double Y(int i) { return Convert.ToDouble(Point(i).Y); }
        protected double From(int i) { return Convert.ToDouble(Point(i).From); }
        protected double To(int i) { return Convert.ToDouble(Point(i).To); }
        protected double Open(int i) { return Convert.ToDouble(Point(i).Open); }
        protected double High(int i) { return Convert.ToDouble(Point(i).High); }
        protected double Low(int i) { return Convert.ToDouble(Point(i).Low); }
        protected double Close(int i) { return Convert.ToDouble(Point(i).Close); }

        /// <summary>
        /// Component k of point i: From and To for ranges, Open, High, Low and Close for financial
        /// points, Y alone otherwise; components a point does not have read as 0.
        /// </summary>
        protected double Value(int i, int k)
        {
            if (IsRange)
                return k == 0 ? From(i) : k == 1 ? To(i) : 0;
            if (IsFinancial)
                return k == 0 ? Open(i) : k == 1 ? High(i) : k == 2 ? Low(i) : k == 3 ? Close(i) : 0;
            return k == 0 ? Y(i) : 0;
        }

        protected void SetLogicalValue(DataPoint point, double y)
        {
            point.Y = y;
            point.State = DataPointState.Interpolated;
        }

        protected void SetLogicalRange(DataPoint point, double from, double to)
        {
            point.From = from;
            point.To = to;
            point.State = DataPointState.Interpolated;
        }

        protected void SetFinancial(DataPoint point, double open, double high, double low, double close)
        {
            point.Open = open;
            point.High = high;
            point.Low = low;
            point.Close = close;
            point.State = DataPointState.Interpolated;
        }
    }
}
