using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting {
    // Cache of all points in the data source, used when subsampling is enabled. 

    internal class DataSourceCache {

        IList items;
        string xPath;
        double[] logical;

        /// <summary>
        /// When subsampling is off, WorkingSetSize equals the item count, so GetDataPoints always
        /// creates every point.
        /// </summary>
        public DataSourceCache(DataDimension dimension, IList items, string xPath, bool subsamplingEnabled) {
            this.XDimension = dimension;
            this.xPath = xPath;
            this.SubsamplingEnabled = subsamplingEnabled;
            if (subsamplingEnabled) {
                this.WorkingSetSize = 500; // default value
            }
            else {
                // When sampling is off, we get all points out, so the cache is never used.
                this.WorkingSetSize = items == null ? 0 : items.Count;
            }

            if (items == null) {
                this.items =
                    new Collection<object>();
                this.IsPopulated = false;
            }
            else {
                // The X dimension is inferred from the first item when none is given. It must
                // exist before FinishDataSourceScan calls LogicalX.
                if (dimension == null && items.Count > 0) {
                    CreateXDimension(items[0]);
                }
                this.items = items;
                FinishDataSourceScan();
            }
        }

        internal DataDimension XDimension { get; private set; }
        internal string XPath { get; set; }
        internal bool SubsamplingEnabled { get; private set; }
        /// <summary>
        /// Culture of the X values, for the dimension made from the first item.
        /// </summary>
        internal System.Globalization.CultureInfo CultureInfo { get; set; }

        public IList Items { get { return this.items; } }

        /// <summary>
        /// The X dimension is created before the populated check, so a rejected add can still
        /// create it.
        /// </summary>
        internal void AddItem(object item){
            if (XDimension == null) {
                CreateXDimension(item);
            }

            if (IsPopulated) {
                throw new Exception("Implementation: Items cannot be added to a finished data source casche.");
            }
            items.Add(item);
        }

        // Method call to finalize, must call before the subsampling is first requested
        internal void FinishDataSourceScan() {
            if (IsPopulated) { return; }

            // The array is allocated before the empty check, so an empty source leaves IsPopulated
            // false and logical empty.
            logical = new double[System.Math.Max(0, items.Count)]; // initializes to 0.0 by default

            if (items == null || items.Count == 0) {
                return;
            }

            this.IsPopulated = true;
            logical[0] = this.LogicalX(0);
            int last = logical.Length;
            logical[last - 1] = this.LogicalX(last - 1);

            // Binary probing to depth 14 reads at most about 16K points to detect unsorted input.
            // If one probed pair is out of order, all items are read and sorted.
            bool isSorted = PopulateLogicalXBinary(0, last - 1, 14); // max 16384 points

            if (!isSorted) {
                SortInputItems();
                return;
            }

            // Next, populate up to 10K points evenly
            int stride = last / 10000;
            stride = Math.Max(1, stride);

            for (int i = 0; i < last; i++) {
                if (i % stride == 0 || i == last - 1) {
                    logical[i] = this.LogicalX(i);
                }
                else {
                    logical[i] = double.NaN;
                }
            }
        }

        internal bool IsPopulated { get; private set; }

        // The public access point of the logical x-value
        internal double Logical(int ix) {
            // NaN marks a slot that has not been read yet.
            if (double.IsNaN(logical[ix])) { logical[ix] = this.LogicalX(ix); }
            return logical[ix];
        }

        public int WorkingSetSize { get; set; }

        public int NumberOfPointsInNonReducedSubset(double log0, double log1) {
            // The result is approximate, because each lookup returns the index at or below the
            // value.
            return IndexAtLogical(log1) - IndexAtLogical(log0);
        }

        // Sub-sampling works by selecting the points which are the least distant to the sample points.  
        // Make sure that there are at most WorkingSetSize == 500 sample points and at least 2, including
        // the two end points.

        // Once all sample intervals have been determined, as determined by evenly spaced sample
        // points, we select one data point per interval.

        public void GetDataPoints(Series series, double log0, double log1, double minimalLogDistance) {

            // Entries in indices are stored as source index + 1, or -(i + 1) to reuse
            // dataPointsIn[i]. Zero means unfilled.
            DataPointCollection dataPointsIn = series.DataPoints;
            BP = null;
            
            // Skip all this, if the number of points hasn't changed.
            IList dataIn = this.Items;
            // The early return is keyed only on count equality, so a changed range with the same
            // count keeps the old points.
            if(dataPointsIn != null && dataPointsIn.Count == dataIn.Count){
                return;
            }

            series.OwningChart.TraceEnter(series.Id + ".GetDataPoints(...) Log Range = " + string.Format("{0:N1} -- {1:N1}", log0, log1));

            // very low sample requirements?
            int nPts = dataIn.Count;
            // Example: a range of 100 with a minimal distance of 0.5 gives 201 samples, and nPts
            // is then clamped to 2..WorkingSetSize.
            if (minimalLogDistance > 0 && SubsamplingEnabled) { nPts = (int) ((log1 - log0) / minimalLogDistance) + 1; }
            if (!SubsamplingEnabled) { WorkingSetSize = dataIn.Count; }
            nPts = Math.Min(WorkingSetSize, Math.Max(nPts, 2));

            int i;
            // List of all, regardless of subsampling
            if (dataIn.Count <= nPts) {
                if (dataPointsIn == null) {
                    dataPointsIn = new DataPointCollection();
                    series.DataPoints = dataPointsIn;
                }
                else {
                    dataPointsIn.Clear();
                }
                for (i = 0; i < dataIn.Count; i++) {
                    dataPointsIn.Add(CreateDataPoint(i, series));
                }
                return; // Sub sampling not needed yet!
            }


            double stepLogSize = (log1 - log0) / (nPts - 1); // length of subsample interval

            // Scan for effectively used data points to reuse
            int[] indices = new int[nPts]; // zero initialized

            // Find all preused points which fit into the subsampling schedule
            int n;
            if (dataPointsIn != null && dataPointsIn.Count > 0) {
                for (i = 0; i < dataPointsIn.Count; i++) {
                    n = (int)((Logical(dataPointsIn[i].DataSourceIndex) - log0) / stepLogSize);
                    // When several old points fall in the same interval, the last one wins.
                    if (0 <= n && n < nPts) { indices[n] = -(i + 1); } // reference by -(i+1)
                }
            }

            // Complete the perimiter indices, outer bounds of the the subset -- the precise values are not important
            if (indices[0] == 0) { indices[0] = this.IndexAtLogical(log0) + 1; } 
            if (indices[nPts - 1] == 0) {
                int index = this.IndexAtLogical(log1) + 1;
                indices[nPts - 1] = Math.Min(this.Items.Count - 1, index) + 1; // +1 because indices are assigned + 1
            }

            // Populate all indices, from within or by the sample schedule
            FillIndicesBinary(indices, 0, nPts - 1, log0, stepLogSize);

            // Generate new 'dataPointsOut' structuere
            series.OwningChart.Trace(series.Id + ".GetDataPoints(...) Indices Range = " + (indices[0] - 1) + " -- " + (indices[nPts - 1] - 1) + " nPts=" + nPts);
            DataPointCollection dataPointsOut = new DataPointCollection();
            
            
            for (int ix = 0; ix < nPts; ix++) {
                // Skip redundant data points if step sizes are smaller than individual data points is
                if (ix > 0) {
                    int step0 = indices[ix - 1];
                    if (step0 < 0) { step0 = dataPointsIn[-step0 - 1].DataSourceIndex + 1; } // index in dataSource1, not data point
                    int step1 = indices[ix];
                    if (step1 < 0) { step1 = dataPointsIn[-step1 - 1].DataSourceIndex + 1; }
                    // Neighbouring samples that resolve to the same source item are emitted only
                    // once.
                    if (step0 == step1) { continue; }
                }
                _totalNumberOfPoints += 1;
                if (indices[ix] < 0) {
                    _numberOfReusedPoints += 1;
                    dataPointsOut.Add(dataPointsIn[-indices[ix] - 1]);
                }
                else {
                    dataPointsOut.Add(this.CreateDataPoint(indices[ix] - 1, series));
                }
                
            }

            // The counters are never reset, so this is a cumulative reuse rate over all calls.
            _reusedPercentage = 100.0 * _numberOfReusedPoints / _totalNumberOfPoints;
            series.DataPoints = dataPointsOut;
            series.OwningChart.Trace(series.Id + ".GetDataPoints - Selected points x-range = " + dataPointsOut[0].X + " -- " + dataPointsOut[dataPointsOut.Count - 1].X);
            series.OwningChart.Trace(series.Id + ".GetDataPoints(...) Selected points log-range = " + string.Format("{0:N1} -- {1:N1}", XDimension.Logical(dataPointsOut[0].X), XDimension.Logical(dataPointsOut[dataPointsOut.Count - 1].X)));
            series.OwningChart.TraceExit(series.Id + ".GetDataPoints - reusage = " + string.Format("{0:N1}",_reusedPercentage) + " Number of points = " + dataPointsOut.Count);
            
        }

        long _totalNumberOfPoints, _numberOfReusedPoints;
        double _reusedPercentage; // (_numberOfReusedPoints / _totalNumberOfPoints) * 100%;

        private void FillIndicesBinary(int[] indices, int i0, int i1, double log0, double logStep) {

            // Equal ends mean every slot between them resolves to that same entry.
            if (indices[i0] == indices[i1]) {
                // Nothing between i0 and i1
                for (int i = i0 + 1; i < i1; i++) { indices[i] = indices[i0]; }
                return;
            }
            int im = (i0 + i1) / 2;
            if (indices[im] == 0) {
                double log = log0 + im * logStep;
                // The +1 keeps source index 0 distinct from the empty marker 0.
                indices[im] = this.IndexAtLogical(log) + 1; // indices are usually smaller than 0, so 0 can indicate empty
            }

            if (im > i0 + 1) { FillIndicesBinary(indices, i0, im, log0, logStep); }
            if (i1 > im + 1) { FillIndicesBinary(indices, im, i1, log0, logStep); }
        }

        internal DataPoint CreateDataPoint(int xItem, Series series) {
            bool hasY = !string.IsNullOrEmpty(series.YPathInternal);
            bool hasFrom = !string.IsNullOrEmpty(series.FromPathInternal);
            bool hasHigh = !string.IsNullOrEmpty(series.HighPathInternal);
            DataPoint dp = new DataPoint();
            dp.Series = series;
            dp.BindToData(this.items[xItem]);
            // missing bindings results if properties get bound to the correct data object (not null), but the path is wrong (null)
            if ((hasY && dp.Y == null)
                || (hasFrom && (dp.From == null || dp.To == null))
                || (hasHigh && (dp.Open == null || dp.Close == null || dp.Low == null || dp.High == null))
               ) {
                dp.State = DataPointState.Missing;
            }
            dp.DataSourceIndex = xItem;
            return dp;
        }

        public object this[int ix] {
            get {
                return items[ix];
            }
        }

        // The data source must be sorted so that the data values are increasing

        public int IndexAtLogical(double logValue) {
            return IndexAtLogical(logValue, 0, logical.Length - 1);
        }

        internal bool PopulateLogicalXBinary(int x0, int x1, int depth) {
            // The early return assumes the data is sorted in ascending order, which it is after
            // SortInputItems.
            if (logical[x0] > logical[x1]) { return false; } // the data set not sorted
            if (depth == 0) { return true; }
            if (x1 == x0 + 1) { return true; }
            int xm = (x0 + x1) / 2; logical[xm] = this.LogicalX(xm);
            return PopulateLogicalXBinary(x0, xm, depth - 1) && PopulateLogicalXBinary(xm, x1, depth - 1);
        }

        internal int IndexAtLogical(double logValue, int x0, int x1) {

            // Bisects down to a window of 5 or fewer, then scans it. Returns the last index whose
            // value is at or below logValue, or x0 if none is.
            if (x1 - x0 > 4) { // assuming 5 is a good break even point 
                int xm = (x1 + x0) / 2;
                if (Logical(xm) >= logValue) {
                    return IndexAtLogical(logValue, x0, xm);
                }
                else {
                    return IndexAtLogical(logValue, xm, x1);
                }
            }
            else {
                for (int i = x0 + 1; i <= x1; i++) {
                    if (Logical(i) > logValue) { return i - 1; }
                }
                return x1;
            }

        }

        PropertyBinding BP;
        internal double LogicalX(int i) {
            // One binding is reused by re-pointing its DataContext, which avoids building a new
            // binding for every item read.
            if (BP == null) { BP = new PropertyBinding(xPath, items[i]); }
            else { BP.DataContext = items[i]; }
            return XDimension.Logical(BP.Value);
        }

        private void CreateXDimension(object item) {
            if (XDimension == null) {
                if (BP == null) { BP = new PropertyBinding(xPath, item); }
                else { BP.DataContext = item; }
                XDimension = DataDimension.CreateDimension(BP.Value, true, CultureInfo);
            }
        }

        // Sets the 'items' and 'logical' properties, sorted by the logical x-value.

        private void SortInputItems() {

            // Every value is recomputed, because the earlier probe filled only part of the array.
            // Array.Sort reorders the keys and the index map together.
            int[] index = new int[logical.Length];
            for (int i = 0; i < logical.Length; i++) {
                logical[i] = LogicalX(i); // Cache is reset
                index[i] = i;
            }
            Array.Sort(logical, index);

            Collection<object> sortedItems = new Collection<object>();
            for (int i = 0; i < logical.Length; i++) {
                sortedItems.Add(this.Items[index[i]]);
            }
            items = sortedItems;

        }

    }

}
