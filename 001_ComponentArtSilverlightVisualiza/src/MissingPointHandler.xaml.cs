/*
 * Fills in data points flagged missing, in place, from the points that are present. The linear and
 * cubic handlers first list the present indices, do nothing when there are none, copy the single
 * present point when only one exists, and otherwise interpolate by X. The constant handler writes
 * one fixed value. Every handler writes From and To for range series, Open, High, Low and Close
 * for financial series, and otherwise Y.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class LinearMissingPointHandler : MissingPointHandler
    {
        public LinearMissingPointHandler() : base() { }

        public override void ComputeMissingPoints()
        {
            // Present indices are packed at the front in ascending order, and only the first nav
            // entries are meaningful.
            int[] available = new int[NPoints];
            int nav = 0;
            for (int i = 0; i < NPoints; i++)
            {
                if (!IsMissing(i))
                {
                    available[nav] = i;
                    nav++;
                }
            }
            if (nav == 0)
                return;
            for (int i = 0; i < NPoints; i++)
            {
                if (IsMissing(i))
                {
                    if (nav == 1)
                    {
                        int only = available[0];
                        if (IsRange)
                            SetLogicalRange(Point(i), From(only), To(only));
                        else if (IsFinancial)
                            SetFinancial(Point(i), Open(only), High(only), Low(only), Close(only));
                        else
                            SetLogicalValue(Point(i), Y(only));
                    }
                    else
                    {
                        double x = X(i);
                        // Stops at the first present point at or past x, with j held within
                        // 1..nav-1 so the pair always exists; the search assumes X grows with
                        // index. A missing point before the first or after the last present point
                        // is extrapolated from the two nearest end points.
                        int j = 1;
                        for (; j < nav - 1; j++)
                            if (X(available[j]) >= x)
                                break;
                        int iav = available[j - 1];
                        int iav2 = available[j];
                        // Example: x 3 between present X values 2 and 6 gives ratio 0.25, so the
                        // result is 0.25 of the right value plus 0.75 of the left.
                        double ratio = (x - X(iav)) / (X(iav2) - X(iav));
                        if (IsRange)
                            SetLogicalRange(Point(i), ratio * From(iav2) + (1 - ratio) * From(iav), ratio * To(iav2) + (1 - ratio) * To(iav));
                        else if (IsFinancial)
                            SetFinancial(Point(i), ratio * Open(iav2) + (1 - ratio) * Open(iav), ratio * High(iav2) + (1 - ratio) * High(iav),
                                ratio * Low(iav2) + (1 - ratio) * Low(iav), ratio * Close(iav2) + (1 - ratio) * Close(iav));
                        else
                            SetLogicalValue(Point(i), ratio * Y(iav2) + (1 - ratio) * Y(iav));
                    }
                }
            }
        }
    }

    public class CubicMissingPointHandler : MissingPointHandler
    {
        public CubicMissingPointHandler() : base() { }

        public override void ComputeMissingPoints()
        {
            int[] available = new int[NPoints];
            int nav = 0;
            for (int i = 0; i < NPoints; i++)
            {
                if (!IsMissing(i))
                {
                    available[nav] = i;
                    nav++;
                }
            }
            if (nav == 0)
                return;
            for (int i = 0; i < NPoints; i++)
            {
                if (IsMissing(i))
                {
                    if (nav == 1)
                    {
                        int only = available[0];
                        if (IsRange)
                            SetLogicalRange(Point(i), From(only), To(only));
                        else if (IsFinancial)
                            SetFinancial(Point(i), Open(only), High(only), Low(only), Close(only));
                        else
                            SetLogicalValue(Point(i), Y(only));
                    }
                    else
                    {
                        double x = X(i);
                        // j ends at the first present point at or past x, but never below 2, and
                        // never above nav-2 when nav is at least 4.
                        int j = 2;
                        for (; j < nav - 2; j++)
                            if (X(available[j]) >= x)
                                break;
                        // The window runs from two present points before j to one after it, cut at
                        // the ends. It holds four points when nav is at least 4, three when nav is
                        // 3 and two when nav is 2, which gives a cubic, quadratic or linear fit.
                        int from = Math.Max(0, j - 2);
                        int to = Math.Min(nav - 1, from + 3);

                        double[] valueR = new double[4];
                        for (j = from; j <= to; j++)
                        {
                            // coef is the Lagrange weight of window point j at x: 1 at its own X
                            // and 0 at the others. Example: with window X values 0, 1, 2, 3 and x
                            // 1.5, the weight for X 1 is (1.5)(-0.5)(-1.5) / ((1)(-1)(-2)) =
                            // 0.5625.
                            double coef = 1;
                            for (int k = from; k <= to; k++)
                                if (k != j)
                                    coef = coef * (x - X(available[k])) / (X(available[j]) - X(available[k]));
                            // All four slots are summed for every series; the branch below reads
                            // only the slots its kind of point uses.
                            for (int i1 = 0; i1 < 4; i1++)
                                valueR[i1] = valueR[i1] + coef * Value(available[j], i1);
                        }
                        if (IsRange)
                            SetLogicalRange(Point(i), valueR[0], valueR[1]);
                        else if (IsFinancial)
                            SetFinancial(Point(i), valueR[0], valueR[1], valueR[2], valueR[3]);
                        else
                            SetLogicalValue(Point(i), valueR[0]);
                    }
                }
            }
        }
    }

    public class ConstantMissingPointHandler : MissingPointHandler
    {
        public ConstantMissingPointHandler() : base() { }
        /// <summary>
        /// The parameterless constructor leaves this at 0.
        /// </summary>
        public double ConstantValue { get; set; }

        public ConstantMissingPointHandler(double val)
            : base()
        {
            ConstantValue = val;
        }
        public override void ComputeMissingPoints()
        {
            for (int i = 0; i < NPoints; i++)
            {
                if (IsMissing(i))
                {
                    if (IsRange)
                    {
                        Point(i).From = ConstantValue;
                        Point(i).To = ConstantValue;
                    }
                    else if (IsFinancial)
                    {
                        Point(i).Open = ConstantValue;
                        Point(i).High = ConstantValue;
                        Point(i).Low = ConstantValue;
                        Point(i).Close = ConstantValue;
                    }
                    else
                        Point(i).Y = ConstantValue;
                    // This handler writes the fields directly and sets the state itself. It needs
                    // no present points, so it also fills series that have none.
                    Point(i).State = DataPointState.Interpolated;
                }
            }
        }
    }
}
