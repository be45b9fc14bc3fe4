/*
 * Places calendar-hierarchy nodes whose labels are TimeNode values on a continuous axis measured
 * in days from an origin date. RegisterValue copies each node's TimeNode start and end into its
 * XMinimum and XMaximum, widens MinValue and MaxValue, fixes date0 from the first node, tracks the
 * largest and smallest time unit seen and appends the node to XCoordinates. Logical, LogicalMin
 * and LogicalMax turn a node into its midpoint, start or end in days, and Logical2Data searches
 * XCoordinates for the node that covers a position. GetDinstictIncreasingCoordinates sorts the
 * nodes once by start and drops repeats. GetAnnotationList picks label formats from the unit of
 * the first node or one of its ancestors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;
using DT = System.DateTime;
using ComponentArt.Win.DataVisualization.Data;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class DataDimensionTimeHierarchy : DataDimension
    {
        /// <summary>
        /// Origin for logical values, in days. It is set once, from the first registered node's
        /// start.
        /// </summary>
        private DT date0 = DT.MinValue;
        
        internal DataDimensionTimeHierarchy()
            : base()
        {
            MinValue = DT.MaxValue;
            MaxValue = DT.MinValue;
        }

        /// <summary>
        /// Running maximum and minimum of the registered nodes' units, compared by their integer
        /// values.
        /// </summary>
        private TimeUnit maxTimeUnit;
        private TimeUnit minTimeUnit = TimeUnit.Millennium;

        internal override bool IsContinuous
        {
            get { return true; }
        }
        internal override bool Equal(object x1, object x2)
        {
            if (object.Equals(x1, x2))
            {
                return true;
            }

            DataHierarchyNode rx1 = x1 as DataHierarchyNode;
            DataHierarchyNode rx2 = x2 as DataHierarchyNode;

            return (rx1 != null && rx1 == rx2);
        }

        internal AxisAnnotationSchemeCollection GetAnnotationList(Axis axis, int parentOrder, bool isLastLevel)
        {
            AxisAnnotationSchemeCollection schemes = new AxisAnnotationSchemeCollection();

            // Needs at least one registered coordinate, because both the time context and the
            // starting node come from XCoordinates[0].
            TimeContext timeCtx = this.XCoordinates[0].Hierarchy.TimeContext;
            TimeUnit tuni = this.maxTimeUnit;

            TimeNode node = this.XCoordinates[0].Label as TimeNode;
            Dictionary<TimeUnit, TimeLevel> dmap = timeCtx.LevelMap;
            Collection<TimeUnit> us = new Collection<TimeUnit>();
            foreach (TimeUnit u in dmap.Keys)
            {
                if ((u & timeCtx.Levels) != 0)
                {
                    us.Add(u);

                    if (u == node.TimeUnit)
                    {
                        break;
                    }
                }
            }
            int ix = us.Count - 1 - parentOrder;
            if (ix >= 0)
            {
                tuni = us[ix];
            }
            // Walks up parentOrder + 1 nodes from the first coordinate's label. The unit comes
            // from that node itself for parentOrder 0, from its parent for 1, and so on. If the
            // chain of parents ends early, the last unit reached is kept.
            tuni = this.maxTimeUnit;
            for (; parentOrder >= 0 && node != null; parentOrder--, node = node.GetParentNode())
            {
                tuni = node.TimeUnit;
            }
            // Builds one scheme per schema returned for the chosen unit, with ids numbered from
            // 00. Each level merges neighbouring cells whose Text is equal.
            TimeFormattingSchemaCollection fmtScfList = TimeNodeFormatter.GetSchemas(tuni, isLastLevel);
            for (int i = 0; i < fmtScfList.Count; i++)
            {
                AxisAnnotationScheme scheme = new AxisAnnotationScheme() { Id = "DynamicTimeHierarchySchema." + i.ToString("00") };
                scheme.LabelCoordinates = new DateTimeHierarchyCoordinates()
                {
                    TimeFormattingSchema = fmtScfList[i]
                };
                scheme.Levels.Add(new AxisAnnotationLevel()
                {
                    MergeCellsOnEqualProperty = "Text"
                });
                schemes.Add(scheme);
            }

            return schemes;
        }

        internal Collection<DataHierarchyNode> GetDinstictIncreasingCoordinates()
        {
            // Sorts XCoordinates by start first, then keeps a node only when its start, in days,
            // is strictly later than the last kept one. Starts at 0, 0 and 31 keep the first and
            // third nodes, so nodes sharing a start collapse to the earliest in sorted order.
            this.OrderCoordinates();

            Collection<DataHierarchyNode> dstct = new Collection<DataHierarchyNode>();
            double lastMin = double.MinValue;
            for (int i = 0; i < this.XCoordinates.Count; i++)
            {
                double logMin = this.LogicalMin(this.XCoordinates[i]);
                if (logMin > lastMin)
                {
                    dstct.Add(this.XCoordinates[i]);
                    lastMin = logMin;
                }
            }

            return dstct;
        }

        /// <summary>
        /// Sorts the nodes by the day offset of each node's XMinimum, using parallel key and node
        /// arrays, then replaces XCoordinates with a new collection in that order. Once the
        /// coordinatesAreOrdered flag is set, later calls return at once; zero or one coordinate
        /// needs no sorting.
        /// </summary>
        private void OrderCoordinates()
        {
            if (this.coordinatesAreOrdered || this.XCoordinates.Count <= 1)
            {
                return;
            }

            int len = this.XCoordinates.Count;
            double[] vals = new double[len];
            DataHierarchyNode[] cds = new DataHierarchyNode[len];
            for (int i = 0; i < len; i++)
            {
                cds[i] = this.XCoordinates[i];
                vals[i] = this.Logical(cds[i].XMinimum);
            }

            ArrayExt.SortAsc<DataHierarchyNode>(vals, cds);

            this.XCoordinates = new Collection<DataHierarchyNode>(cds);
            this.coordinatesAreOrdered = true;
        }

        internal override DataDimensionKind Kind
        {
            get { return DataDimensionKind.HierarchyNode; }
        }

        internal override double Logical(object coordinate)
        {
            if (coordinate is DT)
            {
                return ((DT)coordinate - date0).TotalDays;
            }

            if (coordinate is DataHierarchyNode)
            {

                DataHierarchyNode time = coordinate as DataHierarchyNode;
                // A node sits midway between XMinimum and XMaximum, which RegisterValue copied
                // from its TimeNode. A node from 10 to 12 days after date0 maps to 11.
                return 0.5 * (((DT)time.XMinimum - date0).TotalDays + ((DT)time.XMaximum - date0).TotalDays);
            }

            // Other types are reported through the exception handler and are then placed at 0.
            Utils.ExceptionHandler(this, new Exception("Cannot use coordinate '" + coordinate.ToString() + "' type '" + coordinate.GetType().Name + "' on a DateTime type axis"));
            return 0;
        }

        internal override double LogicalMax(object coordinate)
        {
            DT end = new DT();

            bool strt = false;

            if (coordinate is DataHierarchyNode)
            {
                // The TimeNode label is read directly here, so a node coordinate must carry a
                // TimeNode label.
                end = ((coordinate as DataHierarchyNode).Label as TimeNode).End;
                strt = true;
            }
            else if (coordinate is DT)
            {
                // A date is resolved through ConvertValue to the node that covers it and is
                // measured at that node's end. Logical2Data throws, rather than returning null,
                // when its search finds no covering node.
                DataHierarchyNode time = (DataHierarchyNode)this.ConvertValue(coordinate);
                if (time != null)
                {
                    end = (time.Label as TimeNode).End;
                }
                else
                {
                    end = (DT)coordinate;
                }
                strt = true;
            }
            else if (coordinate != null)
            {
                // Other values are parsed with Convert.ToDateTime. A failed parse ends in the
                // ArgumentException below.
                try
                {
                    end = Convert.ToDateTime(coordinate);
                    strt = true;
                }
                catch { }
            }

            if (strt)
            {
                return (end - this.date0).TotalDays;
            }

            throw new ArgumentException("Wrong arg type or value for 'LogMax'", "coordinate");
        }

        /// <summary>
        /// Resolves the coordinate the same way as LogicalMax, but measures at the start of the
        /// node's TimeNode label instead of its end.
        /// </summary>
        internal override double LogicalMin(object coordinate)
        {
            DT strt = new DT();

            bool fll = false;

            if (coordinate is DataHierarchyNode)
            {
                
                strt = ((coordinate as DataHierarchyNode).Label as TimeNode).Start;
                fll = true;
            }
            else if (coordinate is DT)
            {
                DataHierarchyNode time = (DataHierarchyNode)this.ConvertValue(coordinate);
                if (time!=null)
                {
                    strt = (time.Label as TimeNode).Start;
                }
                else
                {
                    strt = (DT)coordinate;
                }
                fll = true;
            }
            else if (coordinate != null)
            {
                try
                {
                    strt = Convert.ToDateTime(coordinate);
                    fll = true;
                }
                catch { }
            }


            if (fll)
            {
                return (strt - this.date0).TotalDays;
            }

            throw new ArgumentException("Wrong arg type or value for 'LogMin'", "coordinate");
        }
        internal override object Logical2Data(double logical)
        {
            // With no coordinates the window is empty and the search throws.
            return this.BinaryLogical2Data(logical, 0, this.XCoordinates.Count - 1);
        }

        private object BinaryLogical2Data(double logical, int ix0, int ix1)
        {
            // Short windows are scanned for the node whose start and end enclose the position. If
            // none does, an exception is thrown, where the range dimension returns null.
            if (ix1 - ix0 < 5)
            {
                for (int i = ix0; i <= ix1; i++)
                {
                    if (this.LogicalMin(this.XCoordinates[i]) <= logical && logical <= this.LogicalMax(this.XCoordinates[i]))
                    {
                        return this.XCoordinates[i];
                    }
                }

                throw new Exception("Something in implementation wrong here!");
            }
            else
            {
                // Halves the window as the range dimension does: the midpoint stays in both
                // halves, and the first and last starts decide whether the list runs ascending or
                // descending.
                int ix = (ix0 + ix1) / 2;
                if (this.LogicalMin(this.XCoordinates[ix0]) < this.LogicalMin(this.XCoordinates[ix1]))
                {
                    if (this.LogicalMin(this.XCoordinates[ix]) <= logical)
                    {
                        return this.BinaryLogical2Data(logical, ix, ix1);
                    }
                    else
                    {
                        return this.BinaryLogical2Data(logical, ix0, ix);
                    }
                }
                else
                {
                    if (this.LogicalMin(this.XCoordinates[ix]) >= logical)
                    {
                        return this.BinaryLogical2Data(logical, ix, ix1);
                    }
                    else
                    {
                        return this.BinaryLogical2Data(logical, ix0, ix);
                    }
                }
            }
        }

        internal override object Logical2UnderlyingDimension(double logicalCoordinate)
        {
            // Inverse of Logical for dates: adds the logical day count to date0.
            return this.date0.AddDays(logicalCoordinate);
        }

        internal override object ConvertValue(object source)
        {
            // A node passes through unchanged. Dates and date strings resolve to the node that
            // covers them; other types give null.
            if (source is DataHierarchyNode)
            {
                return source as DataHierarchyNode;
            }
            else if (source is DT)
            {
                return this.Logical2Data(((DT)source - this.date0).TotalDays);
            }
            else if (source is String)
            {
                return this.Logical2Data((Convert.ToDateTime(source) - this.date0).TotalDays);
            }

            return null;
        }

        internal override object ConvertValueToUnderlyingDimension(object source)
        {
            // There is no node-specific handling here: every value goes straight to
            // Convert.ToDateTime.
            return Convert.ToDateTime(source);
        }

        internal override string Format(object val, string formatString)
        {
            DT dt = DT.MinValue;

            if (val is DT)
            {
                dt = (DT)val;
            }
            else if (val is DataHierarchyNode)
            {
                // A node is formatted by the end of its span, XMaximum, not by its midpoint.
                dt = (DT)(val as DataHierarchyNode).XMaximum;
            }
            else
            {
                return "";
            }

            // An empty format gives the default date string. For 'y' and 'm', the culture's
            // year-month and month-day patterns are used with abbreviated month names, and the
            // year-month pattern loses its commas.
            if (formatString == "")
                return dt.ToString(formatString);

            DateTimeFormatInfo info = this.CultureInfo.DateTimeFormat;
            if (formatString == "y")
            {
                formatString = info.YearMonthPattern.Replace("MMMM", "MMM").Replace(",", "");
            }
            else if (formatString == "m")
            {
                formatString = info.MonthDayPattern.Replace("MMMM", "MMM");
            }

            // The pattern comes from this dimension's culture, and DateTime.ToString(string,
            // IFormatProvider) fills it in with the same culture.
            return dt.ToString(formatString, info);
        }

        internal override void RegisterValue(object value)
        {
            DataHierarchyNode r = value as DataHierarchyNode;
            if (r == null)
            {
                return;
            }

            // Copying the TimeNode's start and end into XMinimum and XMaximum lets the bounds, the
            // origin and Logical read the node's span without touching its label.
            if (r.Label is TimeNode)
            {
                r.XMinimum = (r.Label as TimeNode).Start;
                r.XMaximum = (r.Label as TimeNode).End;
            }

            // Widens the dimension's bounds. The inverted values set at construction make the
            // first node replace both.
            if ((DT)MinValue > (DT)r.XMinimum)
            {
                MinValue = r.XMinimum;
            }

            if ((DT)MaxValue < (DT)r.XMaximum)
            {
                MaxValue = r.XMaximum;
            }

            if (this.date0 == DT.MinValue)
            {
                this.date0 = (DT)r.XMinimum;
            }

            TimeNode node = r.Label as TimeNode;
            if (node != null)
            {
                // Units are compared by their integer values to track the widest and narrowest
                // level seen.
                this.maxTimeUnit = (TimeUnit)Math.Max((int)node.TimeUnit, (int)this.maxTimeUnit);
                
                this.minTimeUnit = (TimeUnit)Math.Min((int)node.TimeUnit, (int)this.minTimeUnit);
                // When the running minimum is None, the node is not added to XCoordinates, even
                // though the bounds, date0 and units have already been updated.
                if (this.minTimeUnit == TimeUnit.None)
                {
                    return;
                }
            }

          // Appends the node unless it is the same as the last one appended, so consecutive
          // repeats are stored once.
          if (this.XCoordinates.Count == 0 || this.XCoordinates[this.XCoordinates.Count - 1] != r)
            {
                this.XCoordinates.Add(r);
          }
        }

        internal override void InitializeComputedMinMaxValues()
        {
        }

        /// <summary>
        /// Resets the bounds, the unit tracking and the coordinate list before a new registration
        /// pass.
        /// </summary>
        internal override void InitializeValuesRegistration()
        {
            MinValue = DT.MaxValue;
            MaxValue = DT.MinValue;
            this.maxTimeUnit = TimeUnit.None;
            this.minTimeUnit = TimeUnit.Millennium;
            this.XCoordinates.Clear();
            this.coordinatesAreOrdered = false;
        }

        internal Collection<DataHierarchyNode> XCoordinates = new Collection<DataHierarchyNode>();
        /// <summary>
        /// Set after OrderCoordinates sorts XCoordinates; while it is true, later calls skip the
        /// sort.
        /// </summary>
        private bool coordinatesAreOrdered;
    }
}
