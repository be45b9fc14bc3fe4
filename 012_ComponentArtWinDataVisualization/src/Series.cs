/*
 * Holds the data points of one chart series and carries them from the data source scan through to
 * rendering and mouse hit testing. During a scan, each input item goes through
 * PreprocessInputItem. That method either sends the item to a per-group child series, created on
 * demand, or records its X and Y extremes in parallel lists and registers them with the axis
 * mappings. MinMaxSegmentInfo splits those lists into square-root sized segments, so the Y range
 * inside the visible X window can be found without rescanning every item. CreateDataPoints then
 * builds points from the data source cache, and the visible index window Ix0Visible..Ix1Visible
 * drives visual building, bar collection, legend entries and annotations.
 */
using System;using System.Collections;using System.Collections.Generic;using System.Collections.ObjectModel;using System.Collections.Specialized;using System.Reflection;
using System.Windows;using System.Windows.Controls;using System.Windows.Shapes;using System.Windows.Media;using System.Windows.Input;using System.Windows.Markup;
using Util=ComponentArt.Win.DataVisualization.Charting;using DVU=ComponentArt.Win.DataVisualization;using ComponentArt.Win.DataVisualization;using ComponentArt.Win.DataVisualization.Common;using ComponentArt.Win.DataVisualization.Charting;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// Series
	/// </summary>
	[ContentProperty("DataPoints")]
	public class Series : SeriesBase, IDisposable
	{
		#region Fields
		DataPointCollection dataPoints;
		object oldDataSource;
		Brush defaultMarkerFill;
		Series stackedOn, topOfSeriesStack;
		bool isRangeValue;
		bool isFinancial;
		SeriesAnnotationAnimator actualAnnotationAnimator;
		SeriesAnnotationAnimator annotationAnimator;
		Collection<Series.PointSection> sections;
		Type previousBindingType;
		#endregion Fields

		#region Construction
		#region Series ()
		/// <summary>
		/// Series
		/// </summary>
		public Series()
		{
			dataPoints = new DataPointCollection();
			// Subscribed here so points added from markup or code get their Series and object
			// model parent set; Dispose removes this handler again.
			dataPoints.CollectionChanged += new NotifyCollectionChangedEventHandler(dataPoints_CollectionChanged);
			EnableAnimation = true;
			ShowPointAnnotations = false;
			FinancialDataPointWidth = 6;
			// Created here so the lists exist before the first scan;
			// InitializeDataSourcePreprocessing replaces them at the start of every scan.
			minYValues = new Collection<double>();
			maxYValues = new Collection<double>();
		}
		#endregion Series()

		#region void Dispose()
		/// <summary>
		///  Dispose
		/// </summary>
		public void Dispose() // a la https://www.safaribooksonline.com/library/view/learning-c-4/9780596805548/ch17s15.html
		{   // Remove the event handler, to ensure this.dataPoints will be garbage collected.
			// A new delegate works for removal because delegates to the same instance method on
			// the same target compare equal.
			dataPoints.CollectionChanged -= new NotifyCollectionChangedEventHandler(dataPoints_CollectionChanged);
		}
		#endregion void Dispose()

		#region Series Clone()
		/// <summary>
		/// Clone
		/// </summary>
		internal Series Clone()
		{
			// Utils.Clone produces the copy. The clone then gets its own empty point collection
			// and handler, so points added to the clone are parented to the clone and not to this
			// series.
			Series s = Utils.Clone(this) as Series;
			s.objectModelNode = new ObjectModelNode(s);
			s.DataPoints = new DataPointCollection();
			return s;
		}
		#endregion Series Clone()
		#region internal override double PopulateCrossSectionAtXCoordinate (SeriesCrossSectionContext dict, object xCoordinate)
		internal override double PopulateCrossSectionAtXCoordinate (SeriesCrossSectionContext dict, object xCoordinate)
		{
			double result = 0.0;
			// GetPointAtX returns null when no point lies near the X coordinate; the dictionary is
			// then left untouched and 0 is returned.
			DataPoint dp = GetPointAtX (xCoordinate);
			// The Id check keeps the first entry for this series; a second call with the same
			// dictionary adds nothing and returns 0.
			if (dp != null && dp.Y != null && !dict.ContainsKey(Id)) {
				dict.Add(Id, new DataPointContext(dp));
				result = (double)(dp.Y);
			}
			return result;
		}
		#endregion internal override double PopulateCrossSectionAtXCoordinate (SeriesCrossSectionContext dict, object xCoordinate)
		#endregion Construction

		#region XCrossSectionVisible
		#region IsXCrossSectionVisible
		/// <summary>
		/// IsXCrossSectionVisible Dependency Property
		/// </summary>
		public static readonly DependencyProperty IsXCrossSectionVisibleProperty =
			DependencyProperty.Register("IsXCrossSectionVisible", typeof(bool?),
				typeof(Series),
				new PropertyMetadata(OnIsXCrossSectionVisibleChanged));
		#endregion IsXCrossSectionVisible

		/// <summary>
		/// Gets or sets whether the series takes part in the X cross section.
		/// </summary>
		public bool? IsXCrossSectionVisible {
			get { return (bool?)GetValue(IsXCrossSectionVisibleProperty); }
			set { SetValue(IsXCrossSectionVisibleProperty, value); }
		}
		static void OnIsXCrossSectionVisibleChanged (DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
		}
		/// <summary>
		/// Uses IsXCrossSectionVisible when it is set explicitly; otherwise follows the series
		/// visibility, so hidden series drop out of cross sections by default.
		/// </summary>
		internal bool ActualIsCrossSectionMember {
			get {
				if (IsXCrossSectionVisible != null)
					return IsXCrossSectionVisible.Value;
				return Visible;
			}
		}
		#endregion XCrossSectionVisible

		internal double FinancialDataPointWidth {
			get;
			set;
		}

		internal bool UseDifferentBarColors {
			get {
				// Pie charts always colour each point separately; bar series do so only when the
				// owning XYChart asks for it, so a BarSeriesBase subclass must be owned by an
				// XYChart here or the cast throws.
				return OwningChart is PieChart ||
					(this.GetType().IsSubclassOf(typeof(BarSeriesBase)) && ((XYChart)OwningChart).UseDifferentBarColors);
			}
		}

		#region Values related to line visualization
		/// <summary>
		/// The Internal line values below are null until set; the matching Actual properties supply
		/// the defaults: series colour, thickness 2, no dashes and a single line.
		/// </summary>
		internal Color? InternalLineColor {
			get;set;
		}

		internal double? InternalLineThickness {
			get; set;
		}

		internal DoubleCollection InternalLineStrokeDashArray {
			get; set;
		}

		internal bool? InternalDoubleLineStyle {
			get; set;
		}

		/// <summary>
		/// Cached answer of ToShowLineMarkersByDefault; null means not yet computed, and
		/// CreateDataPoints and InitializeDataSourcePreprocessing reset it.
		/// </summary>
		bool? toShowDefaultLineMarkers = null;
		internal bool ToShowLineMarkersByDefault () {
			if (toShowDefaultLineMarkers != null)
				return toShowDefaultLineMarkers.Value;
			double size;
			// Size is the pixel extent along the X axis: the width normally, the height when the
			// chart is horizontal.
			if (!Chart.IsHorizontal)
				size = Chart.ChartControlSize.Width;
			else
				size = Chart.ChartControlSize.Height;
			// Markers are turned off when consecutive points would be closer than two marker
			// sizes.
			double limit = 2.0 * this.ActualMarkerSize;

			object xRangeStart = null;
			object xRangeEnd = null;
			XYChart chart = Chart as XYChart;
			if (chart != null) {
				xRangeStart = chart.ActualXRangeStart;
				xRangeEnd = chart.ActualXRangeEnd;
				if (chart != null && xRangeEnd != null) {
					double length = Math.Abs(this.XAxisMapping.Data2Logical(xRangeEnd) - this.XAxisMapping.Data2Logical(xRangeStart));
					// Converts the pixel limit into logical X units. Example: marker size 5 gives
					// a limit of 10 px; with a 500 px chart and a visible X range 100 logical
					// units long, halfdistance is 10 * 100 / 500 = 2, so any neighbours closer
					// than 2 logical units turn markers off.
					double halfdistance = limit * length / size;
					double limit2 = halfdistance * halfdistance;
					if (DataPoints.Count > 1)
						for (int i = 1; i < DataPoints.Count; i++) {
						double x0 = this.XAxisMapping.Data2Logical(DataPoints[i - 1].X);
						double y0 = this.YAxisMapping.Data2Logical(DataPoints[i - 1].Y);
						double x1 = this.XAxisMapping.Data2Logical(DataPoints[i].X);
						double y1 = this.YAxisMapping.Data2Logical(DataPoints[i].Y);
						// Squared distance in logical units, compared with limit2 to avoid a
						// square root; the first pair that is too close stores and returns false
						// at once.
						double distance2 = (x0 - x1) * (x0 - x1) + (y0 - y1) * (y0 - y1);
						if (distance2 < limit2)
							return (bool)(toShowDefaultLineMarkers = false);
					}
					toShowDefaultLineMarkers = true;
				} else {
					return size / Math.Max(DataPoints.Count - 1, 1) > limit;
				}
			} else {
				// Without an XYChart, points are treated as evenly spread. Example: 400 px and 9
				// points give 400 / 8 = 50 px per gap, above a 10 px limit, so markers are shown.
				// Math.Max keeps a single point from dividing by zero.
				toShowDefaultLineMarkers = size / Math.Max(DataPoints.Count - 1, 1) > limit;
			}
			return toShowDefaultLineMarkers.Value;
		}
		
		internal Color ActualLineColor {
			get {
				if (InternalLineColor != null)
					return InternalLineColor.Value;
				// Falls back to ActualColor, which also refreshes ActualBrush as a side effect.
				return this.ActualColor;
			}
		}

		internal double ActualLineThickness {
			get {
				if (InternalLineThickness != null)
					return InternalLineThickness.Value;
				return 2;
			}
		}

		internal DoubleCollection ActualLineStrokeDashArray {
			get {
				if (this.InternalLineStrokeDashArray != null) {
					// Returns a new copy on each call, so a caller that modifies or freezes the
					// result leaves InternalLineStrokeDashArray unchanged; null means a solid
					// line.
					DoubleCollection dc = new DoubleCollection();
					foreach (double d in this.InternalLineStrokeDashArray) {
						double dd = (double)d;
						dc.Add(dd);
					}
					return dc;
				}
				return null;
			}
		}

		internal bool ActualDoubleLineStyle {
			get {
				if (this.InternalDoubleLineStyle != null)
					return this.InternalDoubleLineStyle.Value;
				return false;
			}
		}

		internal void SetDashes (LineDashStyle style)
		{
			// Cleared first so Solid and any style not listed leave the line solid.
			this.InternalLineStrokeDashArray = null;
			double[] ds = null;
			switch (style) {
				case LineDashStyle.Dash:
					// WPF dash arrays are measured in multiples of the stroke thickness: a dash
					// three thicknesses long, then a gap of one and a half.
					ds = new double[] { 3, 1.5 };
					break;
				case LineDashStyle.Dot:
					ds = new double[] { 0, 1.5 };
					break;
				case LineDashStyle.DashDot:
					ds = new double[] { 3, 1.5, 0, 1.5 };
					break;
				case LineDashStyle.DashDotDot:
					ds = new double[] { 3, 1.5, 0, 1.5, 0, 1.5 };
					break;
				default:
					ds = null;
					break;
			}
			if (ds != null) {
				// Copied value by value into a fresh DoubleCollection rather than wrapping the
				// array.
				this.InternalLineStrokeDashArray = new DoubleCollection();
				foreach (double d in ds) {
					double dd = (double)d;
					this.InternalLineStrokeDashArray.Add(dd);
				}
			}
		}
		#endregion Values related to line visualization

		#region DataPointAt
		public DataPoint DataPointAt (object X) 
		{ 
			// Maps X to logical units and asks the data source cache for the item index at that
			// position. An existing point with that source index is reused after a linear search;
			// otherwise the cache builds a point for the index.
			int ix = ActualDataSourceCasche.IndexAtLogical (this.XAxisMapping.Data2Logical (X));
			for (int i = 0; i < DataPoints.Count; i++)
				if (DataPoints[i].DataSourceIndex == ix)
					return DataPoints[i];

			return ActualDataSourceCasche.CreateDataPoint(ix, this);
		}

		public DataPoint DataPointBefore(object X) {
			int ix = ActualDataSourceCasche.IndexAtLogical (this.XAxisMapping.Data2Logical (X));
			// When X falls exactly on the found item, steps back one index so the result lies
			// before X; Math.Max keeps index 0 at the start.
			if (ActualDataSourceCasche.Logical(ix) == this.XAxisMapping.Data2Logical(X)) 
				ix = Math.Max(0, ix - 1);

			for (int i = 0; i < DataPoints.Count; i++)
				if (DataPoints[i].DataSourceIndex == ix)
					return DataPoints[i];

			return ActualDataSourceCasche.CreateDataPoint(ix, this);
		}

		public DataPoint DataPointAtOrAfter(object X) {
			int ix = ActualDataSourceCasche.IndexAtLogical (this.XAxisMapping.Data2Logical (X));
			// When the found item lies below X, moves to the next index, clamped at the last cache
			// item; an exact match is kept.
			if (ActualDataSourceCasche.Logical(ix) < this.XAxisMapping.Data2Logical(X)) 
				ix = Math.Min(ActualDataSourceCasche.Items.Count - 1, ix + 1);

			for (int i = 0; i < DataPoints.Count; i++)
				if (DataPoints[i].DataSourceIndex == ix)
					return DataPoints[i];

			return ActualDataSourceCasche.CreateDataPoint(ix, this);
		}

		public DataPoint DataPointAfter(object X) {
			int ix = ActualDataSourceCasche.IndexAtLogical (this.XAxisMapping.Data2Logical (X));
			// Like DataPointAtOrAfter, but an exact match also moves forward, so the result lies
			// after X unless X is at or past the last item.
			if (ActualDataSourceCasche.Logical(ix) <= this.XAxisMapping.Data2Logical(X)) 
				ix = Math.Min(ActualDataSourceCasche.Items.Count - 1, ix + 1);

			for (int i = 0; i < DataPoints.Count; i++)
				if (DataPoints[i].DataSourceIndex == ix)
					return DataPoints[i];

			return ActualDataSourceCasche.CreateDataPoint(ix, this);
		}
		#endregion DataPointAt

		internal bool IsRange {
			get { return isRangeValue; }
		}

		internal bool IsFinancial {
			// Decided by runtime type alone: true only for StockExchangeSeries and its subclasses.
			get { return (this as StockExchangeSeries) != null; }
		}

		#region void AddToVisualTree()
		internal override void AddToVisualTree(Grid container)
		{
			container.Children.Add(this);
		}
		#endregion void AddToVisualTree()

		#region void RemoveFromVisualTree()
		internal override void RemoveFromVisualTree(Grid container)
		{
			Utils.Detach(this);
			container.Children.Remove(this);
		}
		#endregion void RemoveFromVisualTree()

		#region bool HasDataPoints()
		internal override bool HasDataPoints()
		{
			return DataPoints.Count > 0;
		}
		#endregion bool HasDataPoints()

		#region void dataPoints_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		void dataPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only additions are handled: each new DataPoint is linked into the object model under
			// DataPoints and given this series. Removed points keep their Series reference, and
			// other item types are ignored.
			if (e.Action == NotifyCollectionChangedAction.Add) {
				IEnumerator ie = e.NewItems.GetEnumerator();
				while (ie.MoveNext()) {
					DataPoint item = ie.Current as DataPoint;
					if (item != null) {
						this.ObjectModelNode.AddCollectionPropertyChild(item.ObjectModelNode, "DataPoints");
						item.Series = this;
					}
				}
			}
		}
		#endregion void dataPoints_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)

		#region Z0 and Z1
		internal override double Z0 {
			get {
				// Area2D and Rectangle kinds are flat, so Z0 and Z1 both return the midpoint of
				// the base depth range. Pie and donut series use the pie thickness as Z0.
				if (ActualChartKind == Util.ChartKind.Area2D || ActualChartKind == Util.ChartKind.Rectangle) {
					return (base.Z0 + base.Z1) / 2;
				} else if (ActualChartKind == Util.ChartKind.Pie || ActualChartKind == Util.ChartKind.Donut) {
					return ActualPieThickness;
				} else {
					return base.Z0;
				}
			}
		}

		internal override double Z1 {
			get {
				if (ActualChartKind == Util.ChartKind.Area2D || ActualChartKind == Util.ChartKind.Rectangle) {
					return (base.Z0 + base.Z1) / 2;
				} else {
					return base.Z1;
				}
			}
		}
		#endregion Z0 and Z1

		#region Series DynamicParent
		/// <summary>
		/// Set by CreateAndCopyProperties on per-group child series to the series that created
		/// them; null otherwise. A child reports its visibility changes back through it.
		/// </summary>
		internal Series DynamicParent {
			get;
			set;
		}
		#endregion Series DynamicParent

		#region DataPoint DataPoints
		/// <summary>
		/// An array of <see cref="DataPoint"/> objects, which are the points for this
		/// <see cref="Series"/>.
		/// </summary>
		public DataPointCollection DataPoints {
			get { return dataPoints; }
			set {
				if (dataPoints != null)
					dataPoints.CollectionChanged -= new NotifyCollectionChangedEventHandler(dataPoints_CollectionChanged);
				dataPoints = value;
				if (dataPoints != null)
					dataPoints.CollectionChanged += new NotifyCollectionChangedEventHandler(dataPoints_CollectionChanged);
			}
		}
		#endregion DataPoint DataPoints

		#region DataPoint GetPointAtX(object xCoordinate)
		public DataPoint GetPointAtX(object xCoordinate) { 
			// Empty series return null before the search, which needs at least one point.
			if (DataPoints.Count == 0)
				return null;
			double x = this.XAxisMapping.Data2Logical(xCoordinate);
			return GetPointAtXByBinarySearch(x, 0, DataPoints.Count - 1); 
		}
		/// <summary>
		/// Set by CreateDataPoints to the smallest gap between sorted logical X values.
		/// </summary>
		internal double MinimumLogicalDataPointDistance {
			get;
			set;
		}
		int numberOfComparisons;
		int searchLength;
		double _searchEfficiency;

		/// <summary>
		/// Searches DataPoints, which must be sorted by X in either direction, for the point under
		/// logicalX. Ranges more than five indices wide are halved recursively and shorter ones are
		/// scanned. Returns null when no point is close enough.
		/// </summary>
		DataPoint GetPointAtXByBinarySearch (double logicalX, int ix0, int ix1)
		{
			// Compares the centres (0.5) of the last and first points to detect descending X
			// order, which flips the halving and the neighbour choice.
			bool isInverseOrder = this.XAxisMapping.Data2Logical (DataPoints[ix1].X, 0.5) <
							this.XAxisMapping.Data2Logical (DataPoints[ix0].X, 0.5);
			if (ix1 - ix0 <= 5) {
				if (this.XAxisMapping.Dimension is DataDimensionNumeric) {

					// For numeric X axes, the point whose centre is nearest in device units wins,
					// but only within 10 device units; otherwise null.
					double deviceX = this.XAxisMapping.Logical2Device(logicalX);
					double minDistance = double.MaxValue;
					DataPoint nearestDataPoint = null;
					for (int i = ix0; i <= ix1; i++) {
						double d = Math.Abs(deviceX - this.XAxisMapping.Data2Device(DataPoints[i].X, 0.5));
						if (d < minDistance) {
							nearestDataPoint = DataPoints[i];
							minDistance = d;
						}
					}
					if (minDistance < 10)
						return nearestDataPoint;
					else
						return null;
				}

				for (int i = ix0; i <= ix1; i++) {
					this.numberOfComparisons++;
					DataPoint now = DataPoints[i];
					DataPoint prev = null;
					DataPoint next = null;
					// Chooses next as the neighbour on the low side of the X axis and prev as the
					// one on the high side, whichever direction the points are stored in.
					if (isInverseOrder) {
						if (i > 0)
							prev = DataPoints[i - 1];
						if (i < DataPoints.Count - 1)
							next = DataPoints[i + 1];
					} else {
						if (i > 0)
							next = DataPoints[i - 1];
						if (i < DataPoints.Count - 1)
							prev = DataPoints[i + 1];
					}
					double x0;
					double x1;
					// Line and area points own the span from halfway to the low neighbour to
					// halfway to the high neighbour, so every X between points hits one of them;
					// the outermost points stop at their own slot edge. Other kinds own only their
					// own 0..1 slot.
					if (IsAreaKind || IsLineKind) {
						if (next != null) {
							x0 = (this.XAxisMapping.Data2Logical(now.X, 0) + this.XAxisMapping.Data2Logical(next.X, 1)) / 2; // midpoint 0 .. 1
						} else {
							x0 = this.XAxisMapping.Data2Logical(now.X, 0);
						}
						if (prev != null) {
							x1 = (this.XAxisMapping.Data2Logical(now.X, 1) + this.XAxisMapping.Data2Logical(prev.X, 0)) / 2; // midpoint 1 .. 0
						} else {
							x1 = this.XAxisMapping.Data2Logical(now.X, 1);
						}
					} else {
						x0 = this.XAxisMapping.Data2Logical(now.X, 0);
						x1 = this.XAxisMapping.Data2Logical(now.X, 1); 
					}
					bool insideByInterpolationOrExtrapolation = x0 <= logicalX && logicalX <= x1;
					if (insideByInterpolationOrExtrapolation) {
						// These counters feed _searchEfficiency, the ratio of comparisons to half
						// the point count, accumulated over calls.
						this.searchLength += DataPoints.Count / 2;
						this._searchEfficiency = (double)numberOfComparisons / searchLength;
						return now;
					}
				}
				return null;
			} else {
				// The midpoint stays in both halves, so the boundary point is never lost and the
				// range shrinks until at most five apart. Example: 0..100 gives mid 50 and
				// recurses into 50..100 or 0..50.
				int i_mid = ((ix0 + ix1) / 2);
				double xm = this.XAxisMapping.Data2Logical(DataPoints[i_mid].X, 0);
				this.numberOfComparisons++;
				// Goes right when the midpoint's left edge is below X in ascending order, or at or
				// above X in descending order.
				if ((xm < logicalX && !isInverseOrder) || 
					 (xm >= logicalX && isInverseOrder == true))
					return GetPointAtXByBinarySearch(logicalX, i_mid, ix1);
				else 
					return GetPointAtXByBinarySearch(logicalX, ix0, i_mid);
			}
		}
		#endregion DataPoint GetPointAtX(object xCoordinate)

		#region Collection<object> XValuesOfInputItems
		/// <summary>
		/// The set of X-values from the input values. 
		/// </summary>
		internal Collection<object> XValuesOfInputItems { get; private set; }
		#endregion Collection<object> XValuesOfInputItems

		#region string InputSeriesName
		internal string InputSeriesName {
			get;
			set;
		}
		#endregion string InputSeriesName

		#region int NumberOfInputItems
		/// <summary>
		/// Number of input items
		/// </summary>
		internal int NumberOfInputItems {
			// Counts the X values recorded during the last scan; 0 before any scan.
			get {
				if (XValuesOfInputItems != null)
					return XValuesOfInputItems.Count;
				return 0;
			}
		}
		#endregion int NumberOfInputItems
		#region void InitializeDataSourcePreprocessing()
		/// <summary>
		/// Resets all per-scan state before the items are fed one by one to PreprocessInputItem. A
		/// non-empty series path turns on grouping into child series, kept in a fresh dictionary.
		/// Cached property readers are dropped so they are rebuilt for the new item type, and
		/// minMaxSegments is cleared so Y ranges are recomputed.
		/// </summary>
		internal override void InitializeDataSourcePreprocessing()
		{
			base.InitializeDataSourcePreprocessing();
			if (String.IsNullOrEmpty (this.ActualSeriesPath))
				dynamicChildren = null;
			else
				dynamicChildren = new Dictionary<string, Series>();
			seriesNameBP = null;
			xValueBP = null;
			minValueBP = null;
			maxValueBP = null;
			toShowDefaultLineMarkers = null;
			minYValues = new Collection<double>();
			maxYValues = new Collection<double>();
			XValuesOfInputItems = new Collection<object>();
			minMaxSegments = null;
			// Registered axis values are cleared only when this series has no owning series.
			if (OwningSeries == null) {
				this.XAxisMapping.InitializeRegisteredValues(false);
				this.YAxisMapping.InitializeRegisteredValues(false);
			}
		}
		#endregion void InitializeDataSourcePreprocessing()

		GenericPropertyInfo minValueBP;
		GenericPropertyInfo maxValueBP;

		GenericPropertyInfo xValueBP;
		GenericPropertyInfo seriesNameBP;
		/// <summary>
		/// Parallel lists indexed by input order, together with XValuesOfInputItems: each item's
		/// lower and upper Y value. For single-value items both lists hold the same value.
		/// </summary>
		internal Collection<double> minYValues;
		internal Collection<double> maxYValues;
		/// <summary>
		/// Per-group child series keyed by the string value at the series path; null when no
		/// grouping applies.
		/// </summary>
		Dictionary<string, Series> dynamicChildren;
		/// <summary>
		/// Remembers the last group, so consecutive items of the same group skip the dictionary
		/// lookup.
		/// </summary>
		string oldChildName = null;
		Series oldChild = null;

		#region void PreprocessInputItem(object item)
		internal override void PreprocessInputItem(object item)
		{
			// In grouping mode the item is not recorded on this series at all. It is added to its
			// child's cache and preprocessed by the child, and the child is created the first time
			// a new group name is seen.
			if (dynamicChildren != null) {
				if (seriesNameBP == null) {
					oldChildName = null;
					oldChild = null;
					seriesNameBP = new GenericPropertyInfo (ActualSeriesPath);
					if (seriesNameBP == null) {
						Utils.ExceptionHandler(new Exception("Specified SeriesPath='" + ActualSeriesPath + "' does not exist."));
						return;
					}
				}
				// The group key is the string form of the path value; a null value here throws
				// NullReferenceException.
				string childName = seriesNameBP.GetValue(item).ToString();
				Series child;
				if (childName == oldChildName) {
					child = oldChild;
				} else {
					if (!dynamicChildren.TryGetValue(childName, out child)) {
						child = CreateAndCopyProperties(childName);
						// A child hidden earlier stays hidden, because
						// InitializeDataSourcePreprocessing does not clear invisibleChildren.
						if (invisibleChildren.Contains(child.Id))
							child.Visible = false;
					}
					oldChildName = childName;
					oldChild = child;
				}
				child.ActualDataSourceCasche.AddItem(item);
				child.PreprocessInputItem(item);
				return;
			}
			double yMin = double.NaN;
			double yMax = double.NaN;
			object x = null;
			
			string yPath = "";
			string xPath = ActualXPath;
			// Property readers are built once per scan, on the first item. The Y source is chosen
			// in this order: the Y path alone, then From/To, then Low/High; a null maxValueBP
			// means single-value items.
			if (this.minValueBP == null) {
				this.xValueBP = new GenericPropertyInfo (xPath);
				if (!String.IsNullOrEmpty(YPathInternal)) {
					yPath = YPathInternal;
					this.minValueBP = new GenericPropertyInfo (YPathInternal); 
					maxValueBP = null; 
				} else if (!String.IsNullOrEmpty(FromPathInternal)) {
					yPath = FromPathInternal;
					this.minValueBP = new GenericPropertyInfo (FromPathInternal);
					this.maxValueBP = new GenericPropertyInfo (ToPathInternal);
				} else if (!String.IsNullOrEmpty(LowPathInternal)) {
					yPath = LowPathInternal;
					this.minValueBP = new GenericPropertyInfo (LowPathInternal);
					this.maxValueBP = new GenericPropertyInfo (HighPathInternal);
				}
				if (minValueBP == null) {
					Utils.ExceptionHandler(new Exception("Cannot read value from input item type '" + item.GetType().Name + "'. Parameter '" + yPath + "' is wrong."));
					return;
				}
			}
			if (this.xValueBP != null)
				x = xValueBP.GetValue(item);
			if (this.minValueBP != null)
				yMin = Convert.ToDouble(minValueBP.GetValue(item));
			if (this.maxValueBP != null)
				yMax = Convert.ToDouble(maxValueBP.GetValue(item));

			// determine if the XValue in the inside of the range

			bool insideXRange = true;
			// Y values count as visible only when X lies inside the chart's X range, taken from
			// the shadow range or, when that is unset, from the axis extremes. Non-XY charts treat
			// every item as inside.
			if (this.OwningChart is XYChart) {
				object xRangeStart = ((XYChart)this.OwningChart).XRangeStartShadow;
				if (xRangeStart == null)
					xRangeStart = this.XAxisMapping.ActualMinValue;
				object xRangeEnd = ((XYChart)this.OwningChart).XRangeEndShadow;
				if (xRangeEnd == null)
					xRangeEnd = this.XAxisMapping.ActualMaxValue;
				if (xRangeStart != null && xRangeEnd != null) {
					DataDimension xd = this.XAxisMapping.Dimension;
					insideXRange = xd != null && (xd.Logical(xRangeStart) <= xd.Logical(x) && xd.Logical(x) <= xd.Logical(xRangeEnd));
				} else {
					insideXRange = false;
				}
			}

			// register y values as visible only if they are in the x range
			this.XAxisMapping.RegisterValue (x, false);
			// Single-value items get yMax equal to yMin, so both Y lists stay aligned with the X
			// list.
			if (double.IsNaN (yMax))
				yMax = yMin;

			// A 100% stacked composition always spans 0..100 whatever the item values are, so
			// those two bounds are registered instead.
			if (this.OwningSeries.ShadowCompositionKind == CompositionKind.Stacked100) {
				this.YAxisMapping.RegisterValue (0.0, true);
				this.YAxisMapping.RegisterValue (100.0, true);
			} else {
				this.YAxisMapping.RegisterValue (yMin, insideXRange);
				this.YAxisMapping.RegisterValue (yMax, insideXRange);
			}

			minYValues.Add(yMin);
			maxYValues.Add(yMax);
			XValuesOfInputItems.Add(x);
		}

		Series CreateAndCopyProperties (string childName)
		{
			// Series are DependencyObjects and so belong to the UI thread. When the scan runs on a
			// background worker with a synchronisation context, Send blocks until the UI thread
			// has built the copy.
			if (this.OwningChart.SynchronizationContext != null) {
				Series copy = null;
				this.OwningChart.Trace("Calling UI thread from background worker to create series");
				this.OwningChart.SynchronizationContext.Send(
					(object c) => {
						copy = Series.CreateAndCopyProperties(this, childName);
					}, null);
				this.OwningChart.Trace("Returned after calling UI thread");
				return copy;
			} else {
				return Series.CreateAndCopyProperties(this, childName);
			}
		}

		static Series CreateAndCopyProperties (Series thisSeries, string childName)
		{
			// Copying main properties...
			string theNewId;
			Series s;
			PropertyInfo[] propertyInfos;
			
			// Builds a child of the same runtime type through its parameterless constructor. It
			// then copies every readable and writable public property except identity, points,
			// data source, marker settings and series path. A property whose copy throws is
			// skipped silently.
			propertyInfos = thisSeries.GetType().GetProperties();
			ConstructorInfo ci = thisSeries.GetType().GetConstructor(new Type [] {});
			s = ci.Invoke(null) as Series;
			foreach (PropertyInfo propertyInfo in propertyInfos) {
				if (propertyInfo.Name == "Id")
					continue;
				if (propertyInfo.Name == "Identity")
					continue;
				if (propertyInfo.Name == "Resources")
					continue;
				if (propertyInfo.Name == "DataPoints")
					continue;
				if (propertyInfo.Name == "DataSource")
					continue;
				if (propertyInfo.Name == "MarkerInternal")
					continue;
				if (propertyInfo.Name == "MarkerSize")
					continue;
				if (propertyInfo.Name == "MarkerSizeInternal")
					continue;
				if (propertyInfo.Name == "MarkerFill")
					continue;
				if (propertyInfo.Name == "MarkerStrokeInternal")
					continue;
				if (propertyInfo.Name == "MarkerStrokeThicknessInternal")
					continue;
				if (propertyInfo.Name == "InternalSeriesPath")
					continue;
				if (propertyInfo.Name == "SeriesPath")
					continue;
				if (!propertyInfo.CanRead || !propertyInfo.CanWrite)
					continue;
				try {
					object o = propertyInfo.GetValue(thisSeries, null);
					propertyInfo.SetValue(s, o, null);
				} catch {};
			}

			// Example: parent Id Sales and group North East give Id Sales.North_East and label
			// Sales.North East.
			theNewId = (thisSeries.Id + "." + childName).Replace(' ', '_');
			s.Id = theNewId;
			s.Label = thisSeries.Id + "." + childName;

			// Clearing the series path keeps the child from grouping its own items again.
			s.SeriesPath = null;
			s.InternalSeriesPath = null;
			s.InputSeriesName = childName;
			s.DynamicParent = thisSeries;

			// Register the owned series to retain long-term ownership
			thisSeries.dynamicChildren.Add(childName, s);
			thisSeries.OwningSeries.SubSeries.Add(s);

			s.InitializeDataSourcePreprocessing();

			// Marker settings are copied only where the parent set them explicitly, so children
			// otherwise keep their own defaults.
			if (Utils.IsSet(MarkerInternalProperty, thisSeries))
				s.MarkerInternal = thisSeries.MarkerInternal;
			if (Utils.IsSet(MarkerSizeInternalProperty, thisSeries))
				s.MarkerSizeInternal = thisSeries.MarkerSizeInternal;
			MarkerSeries ms = thisSeries as MarkerSeries;
			if (ms != null) {
				MarkerSeries smarker = s as MarkerSeries;
				if (Utils.IsSet(MarkerSeriesBase.MarkerSizeProperty, ms)) {
					smarker.MarkerSize = ms.MarkerSize;
				}
				if (Utils.IsSet(MarkerSeriesBase.MarkerFillProperty, ms)) {
					smarker.MarkerFill = ms.MarkerFill;
				}
				if (Utils.IsSet(MarkerStrokeInternalProperty, ms)) {
					smarker.MarkerStrokeInternal = ms.MarkerStrokeInternal;
				}
				if (Utils.IsSet(MarkerStrokeThicknessInternalProperty, ms)) {
					smarker.MarkerStrokeThicknessInternal = ms.MarkerStrokeThicknessInternal;
				}
			}
			// Each child gets its own cache for the parent's X dimension and X path;
			// PreprocessInputItem fills it with the group's items.
			s.DataSourceCasche = new DataSourceCache(thisSeries.XAxisMapping.Dimension, null, thisSeries.ActualXPath, thisSeries.Chart.DataPointSubsamplingEnabledShadow);
			s.DataSourceCasche.CultureInfo = Utils.GetCulture(thisSeries.Chart.Language);
			return s;
		}

		string ActualSeriesPath {
			get {
				// A null series path means no grouping. An empty string inherits the chart's
				// series path, and an empty result there also means none.
				if (InternalSeriesPath == null)
					return null;
				string sp = InternalSeriesPath;
				if (sp == "")
					sp = OwningChart.InternalSeriesPath;
				if (String.IsNullOrEmpty(sp))
					return null;
				return sp;
			}
		}

		#endregion void PreprocessInputItem(object item)

		#region void FinishDataSourcePreprocessing()
		internal override void FinishDataSourcePreprocessing()
		{
			if (DataSourceCasche != null) {
				DataSourceCasche.FinishDataSourceScan();
			}

			// Once grouping has produced children, the parent is taken out of its owning series,
			// so only the per-group children remain.
			if (dynamicChildren != null && dynamicChildren.Count > 0) {
				OwningSeries.RemoveDynamicChild(this);
			}
		}
		#endregion void FinishDataSourcePreprocessing()

		#region bool AssignedDataSource
		internal override bool AssignedDataSource {
			get { return AssignedOwnDataSource; }
		}
		#endregion bool AssignedDataSource

		/// <summary>
		/// Backing value of VisibleShadowProperty; invisibleChildren holds the Ids of hidden
		/// per-group children, so their state survives rescans.
		/// </summary>
		bool visible = true;
		Collection<string> invisibleChildren = new Collection<string>();

		internal override bool VisibleShadowProperty {
			get { 
				return visible;
			}
			set { 
				visible = value;
				// A child reports every visibility change to its dynamic parent, which records it
				// in invisibleChildren.
				if (this.DynamicParent != null)
					this.DynamicParent.NotifyChildVisibility (Id, visible);
			}
		}

		internal void NotifyChildVisibility (string childId, bool childVisible)
		{
			// Showing removes the Id and hiding adds it once, so duplicates never accumulate.
			if (childVisible)
				invisibleChildren.Remove(childId);
			else {
				if (!invisibleChildren.Contains(childId))
					invisibleChildren.Add(childId);
			}
		}

		#region void ComputeYRangesAndAssignToAxisMappings()
		/// <summary>
		/// Calculates yMin and yMax for the whole visibel range.
		/// </summary>
		internal override void ComputeYRangesAndAssignToAxisMappings (
			out object minY, out object maxY, out object minYVisible, out object maxYVisible)
		{
			// All outputs start null and stay null for hidden series and for series with no
			// recorded items.
			minY = null;
			maxY = null;
			minYVisible = null;
			maxYVisible = null;
			// Segments are built lazily after each scan and reused for every later X range change
			// until the next InitializeDataSourcePreprocessing.
			if (minMaxSegments == null) {
				minMaxSegments = MinMaxSegmentInfo.CreateRanges (this);
			}
			if (this.Visible && minMaxSegments != null) {
				double minY0 = double.MaxValue;
				double maxY0 = double.MinValue;
				double minYVisible0 = double.MaxValue;
				double maxYVisible0 = double.MinValue;
				double minYVisiblePrev0 = double.MaxValue;
				double maxYVisiblePrev0 = double.MinValue;
				double minYVisibleNext0 = double.MaxValue;
				double maxYVisibleNext0 = double.MinValue;
				XYChart chart = this.Chart as XYChart;
				// Visible X limits in logical units; non-XY charts use the whole double range, so
				// every segment counts as visible.
				double minLogicalVisibleX = (chart == null ? double.MinValue : this.XAxisMapping.Data2Logical(chart.ActualXRangeStart, 0.0));
				double maxLogicalVisibleX = (chart == null ? double.MaxValue : this.XAxisMapping.Data2Logical(chart.ActualXRangeEnd, 0.0));
				for (int s = 0; s < minMaxSegments.Length; s++) {
					double? minYs, maxYs, minYVisibles, maxYVisibles, 
						minYVisiblePrev, maxYVisiblePrev, minYVisibleNext, maxYVisibleNext;
					minMaxSegments[s].ComputeYRanges(minLogicalVisibleX, maxLogicalVisibleX,
						out minYs, out maxYs, out minYVisibles, out maxYVisibles,
						out minYVisiblePrev, out maxYVisiblePrev, out minYVisibleNext, out maxYVisibleNext);
					if (minYs != null) {
						minY0 = Math.Min(minY0, minYs.Value);
						maxY0 = Math.Max(maxY0, maxYs.Value);
						if (minYVisibles != null) {
							minYVisible0 = Math.Min(minYVisible0, minYVisibles.Value);
							maxYVisible0 = Math.Max(maxYVisible0, maxYVisibles.Value);
						}
					}
					// Segments come in input order, so the last previous value reported is the one
					// nearest the visible window, while only the first next value found is kept.
					if (minYVisiblePrev != null) {
						minYVisiblePrev0 = minYVisiblePrev.Value;
						maxYVisiblePrev0 = maxYVisiblePrev.Value;
					}
					if (minYVisibleNext != null && minYVisibleNext0 == double.MaxValue) {
						minYVisibleNext0 = minYVisibleNext.Value;
						maxYVisibleNext0 = maxYVisibleNext.Value;
					}
				}
				// When no item lies inside the visible X window, the window range is built from
				// the nearest items on each side. A zoom between two points still gets a Y range
				// spanning them.
				if (minYVisible0 == double.MaxValue) {
					minYVisible0 = Math.Min(minYVisible0, minYVisiblePrev0);
					minYVisible0 = Math.Min(minYVisible0, minYVisibleNext0);
					maxYVisible0 = Math.Max(maxYVisible0, maxYVisiblePrev0);
					maxYVisible0 = Math.Max(maxYVisible0, maxYVisibleNext0);
				}
				if (chart != null) {
					Chart.Trace("ComputeYRangesAndAssignToAxisMappings: XRange = " + chart.ActualXRangeStart + " " + chart.ActualXRangeEnd + " Global = " + minY0 + " " + maxY0 + "  Visible = " + minYVisible0 + " " + maxYVisible0);
				}

				// TryToSetCurrentYRanges takes precedence. Only if it declines are the computed
				// values returned, and only when at least one segment held data.
				if (!TryToSetCurrentYRanges(minY0, maxY0, minYVisible0, maxYVisible0)) {
					if (minY0 <= maxY0) {
						minY = minY0;
						maxY = maxY0;
					}
					if (minY0 <= maxY0) {
						minYVisible = minYVisible0;
						maxYVisible = maxYVisible0;
					}
				}
			}
		}
		Series.MinMaxSegmentInfo[] minMaxSegments;


		/// <summary>
		/// Min and max Y over a contiguous run of the input lists, plus the logical X of its first
		/// and last items, so whole segments can be accepted or skipped against the visible X
		/// window. A run with index0 greater than index1 stays empty, with minY at MaxValue above
		/// maxY at MinValue.
		/// </summary>
		class MinMaxSegmentInfo {
			#region MinMaxSegmentInfo (Series s, int index0, int index1)
			public MinMaxSegmentInfo (Series s, int index0, int index1)
			{
				this.index0 = index0;
				this.index1 = index1;
				series = s;
				this.minY = double.MaxValue;
				this.maxY = double.MinValue;
				if (index0 <= index1) {
					for (int j = index0; j <= index1; j++) {
						this.minY = Math.Min(this.minY, s.minYValues[j]);
						this.maxY = Math.Max(this.maxY, s.maxYValues[j]);
					}
					// The first and last items' X values give the segment's X extent, which relies
					// on input items arriving sorted by X.
					this.logicalXStart = s.XAxisMapping.Data2Logical(s.XValuesOfInputItems[index0]);
					this.logicalXEnd = s.XAxisMapping.Data2Logical(s.XValuesOfInputItems[index1]);
				}
			}
			#endregion MinMaxSegmentInfo (Series s, int index0, int index1)
			#region void ComputeYRanges ...
			/// <summary>
			/// Computes the Y range of this segment, overall and within the visible X range,
			/// and the values of the nearest points before and after the visible X range.
			/// </summary>
			public void ComputeYRanges (
				double minLogicalVisibleX, double maxLogicalVisibleX,
				out double? minY, out double? maxY, 
				out double? minYVisible, out double? maxYVisible,
				out double? prevMinValue, out double? prevMaxValue, 
				out double? nextMinValue, out double? nextMaxValue)
			{
				minY = null;
				maxY = null;
				minYVisible = null;
				maxYVisible = null;
				prevMinValue = null;
				nextMinValue = null;
				prevMaxValue = null;
				nextMaxValue = null;
				// Empty segments report nothing.
				if (this.minY <= this.maxY) {
					minY = this.minY;
					maxY = this.maxY;
					// Three cases: a segment wholly inside the window uses its stored extremes;
					// one that overlaps scans each item; one wholly outside gives only its
					// boundary item as the previous or next value.
					if (minLogicalVisibleX <= this.logicalXStart &&
						this.logicalXEnd <= maxLogicalVisibleX) {
						if (this.minY <= this.maxY) {
							minYVisible = this.minY;
							maxYVisible = this.maxY;
						}
					} else if (minLogicalVisibleX < this.logicalXEnd && maxLogicalVisibleX > this.logicalXStart) {
						double minYV = double.MaxValue;
						double maxYV = double.MinValue;
						AxisCoordinatesMapping c = series.XAxisMapping;
						// Items left of the window overwrite prevMinValue, so the last one,
						// nearest the window, remains; only the first item right of the window is
						// kept as next.
						for (int j = index0; j <= index1; j++) {
							double x = c.Data2Logical(series.XValuesOfInputItems[j]);
							bool isWithinRange = minLogicalVisibleX <= x && x <= maxLogicalVisibleX;
							if (isWithinRange) {
								minYV = Math.Min(minYV, series.minYValues[j]);
								maxYV = Math.Max(maxYV, series.maxYValues[j]);
							} else 
							if (x < minLogicalVisibleX) {
								prevMinValue = series.minYValues[j];
								prevMaxValue = series.maxYValues[j];
							} else if (maxLogicalVisibleX < x && nextMinValue == null) {
								nextMinValue = series.minYValues[j];
								nextMaxValue = series.maxYValues[j];
							}
						}
						if (minYV <= maxYV) {
							minYVisible = minYV;
							maxYVisible = maxYV;
						} else {
							minYVisible = null;
							maxYVisible = null;
						}

					} else {
						if (logicalXEnd < minLogicalVisibleX) {
							if (this.minY <= this.maxY) {
								prevMinValue = series.minYValues[index1];
								prevMaxValue = series.maxYValues[index1];
							}
						} else if (maxLogicalVisibleX < this.logicalXStart) {
							if (this.minY <= this.maxY && nextMinValue == null) {
								nextMinValue = series.minYValues[index0];
								nextMaxValue = series.maxYValues[index0];
							}
						}
					}
				}
			}
			#endregion void ComputeYRanges ...

			#region CreateRanges
			// Constructor adds indices (i0 to i1 --- we compute the min and max over that range)
			public static MinMaxSegmentInfo[] CreateRanges (Series s)
			{
				int nofDataValues = s.NumberOfInputItems;
				s.Chart.Trace("ComputeYRanges NumberOfInputItems = " + nofDataValues);
				// No items returns null, and ComputeYRangesAndAssignToAxisMappings then leaves
				// every output null.
				if (nofDataValues == 0) 
					return null;
				if (nofDataValues <= 100) {
					MinMaxSegmentInfo[] result = new MinMaxSegmentInfo[1];
					result[0] = new MinMaxSegmentInfo (s, 0, nofDataValues - 1);
					return result;
				} else {
					// Segments hold floor(sqrt(n)) items. Example: 1000 items give length 31 and
					// 1000 / 31 + 1 = 33 segments, the last covering 992..999. When n divides
					// evenly, for example 121 giving 12 segments of 11, the last runs 121..120 and
					// stays empty.
					int segmentLength = (int)Math.Sqrt(nofDataValues);
					int nofRanges = nofDataValues / segmentLength + 1;
					MinMaxSegmentInfo[] result = new MinMaxSegmentInfo[nofRanges];
					for (int j = 0; j < nofRanges; j++) {
						result[j] = new MinMaxSegmentInfo (s, j * segmentLength, Math.Min(nofDataValues, (j + 1) * segmentLength) - 1);
					}
					return result;
				}
			}
			#endregion CreateRanges

			int index0, index1;
			Series series;
			double minY;
			double maxY;
			double logicalXStart, logicalXEnd;
		}

		struct PointSection {
			public int i0;
			public int i1;
			public double x0;
			public double x1;
		}
		#endregion void ComputeYRangesAndAssignToAxisMappings()

		#region Properties

		#region Series StackedOn
		/// <summary>
		/// The <see cref="Series" /> that is behind this one at the coordinate system.
		/// null if this is a regular plot.
		/// </summary>
		internal Series StackedOn {
			get { return stackedOn; }
		}
		#endregion Series StackedOn

		#region Series TopOfSeriesStack
		/// <summary>
		/// Links each point to the point at the same index in s; s must have at least as many
		/// points as this series.
		/// </summary>
		internal void TopOfSeriesStack(Series s)
		{
			topOfSeriesStack = s;
			for (int i = 0; i < DataPoints.Count; i++)
				DataPoints[i].TopOfDataPointStack = topOfSeriesStack.DataPoints[i];
		}
		#endregion Series TopOfSeriesStack

		#endregion Properties

		#region void CreateDataPoints()
		internal override void CreateDataPoints()
		{
			// Rebuilds DataPoints from the data source cache after a scan and derives per-series
			// values: the maximum Z, running sums and the smallest X gap.
			toShowDefaultLineMarkers = null;
			if (ActualDataSourceCasche != null) {
				// Invalidated first, so the next DefineBindings call rebuilds every binding
				// instead of retargeting the old ones.
				InvalidateBinding();
				// XY charts fetch only the visible logical X window, passing twice the
				// target-to-logical scale; other charts fetch everything with 0.
				if (OwningChart is XYChart && ActualDataSourceCasche.Items.Count > 0) {
					this.ActualDataSourceCasche.GetDataPoints(this, 
				    this.XAxisMapping.ActualLogicalMinValue, this.XAxisMapping.ActualLogicalMaxValue,
						this.XAxisMapping.Target2LogicalScale() * 2);
				} else
					ActualDataSourceCasche.GetDataPoints(this, double.MinValue, double.MaxValue, 0);

				// Starts at 0.01, so MaximumZValue stays positive when every Z is 0 or negative.
				MaximumZValue = 0.01;
				MinimumLogicalDataPointDistance = this.XAxisMapping.ActualLogicalMaxValue - 
					this.XAxisMapping.ActualLogicalMinValue;
				foreach (DataPoint dp in DataPoints) {
					MaximumZValue = Math.Max(MaximumZValue, dp.Z);
				}

				// Stack + prev data point.
				if (this.YAxisMapping.Dimension is DataDimensionNumeric && !String.IsNullOrEmpty(YPathInternal)) {
					Sum = 0;
					DataPoint prev = null;
					try {
						foreach (DataPoint dp in DataPoints) {
							if (dp.State == DataPointState.Regular) { 
								Sum += Convert.ToDouble (dp.Y);
								dp.AccumulatedY = Sum;
								dp.PreviousDataPoint = prev;
								prev = dp;
							} 
						}
					} catch {}
				}
				// Distance
				double[] logicalX = new double[DataPoints.Count];
				for (int i = 0; i < DataPoints.Count; i++) {
					logicalX[i] = this.XAxisMapping.Data2Logical (dataPoints[i].X);
				}
				Array.Sort (logicalX);
				this.MinimumLogicalDataPointDistance = double.MaxValue;
				for (int i = 1; i < DataPoints.Count; i++) {					
					this.MinimumLogicalDataPointDistance = Math.Min
						(this.MinimumLogicalDataPointDistance, Math.Abs (logicalX [i] - logicalX [i - 1]));
				}
				if (this.XAxisMapping.Dimension != null)
					this.XAxisMapping.Dimension.SetMinimumLogicalDataPointDistance(this.MinimumLogicalDataPointDistance); // Pie and empty charts do not have Dimensions

				// Arrange ranges
				isRangeValue = !String.IsNullOrEmpty(this.FromPathInternal);
				isFinancial = !String.IsNullOrEmpty(this.HighPathInternal);
			}
		}
		#endregion void CreateDataPoints()

		#region void PrepareDataPointsForRendering()
		internal void PrepareDataPointsForRendering()
		{
			foreach (DataPoint dp in DataPoints)
				dp.PrepareForRendering();
		}
		#endregion void PrepareDataPointsForRendering()

		#region DataPointCollection GetSubsetReducedByResolution()
		/// <summary>
		/// Thins points for drawing. It doubles a step until some pair of points that many apart is
		/// more than 2 pixels apart, then keeps every step-th point and always the last. Example:
		/// 1000 points evenly 0.5 px apart need step 8, since step 4 reaches only 2 px. If no step
		/// qualifies, only the first and last points remain.
		/// </summary>
		internal DataPointCollection GetSubsetReducedByResolution()
		{
			DataPointCollection dpc = new DataPointCollection();
			int N = this.DataPoints.Count;
			if (N > 0) {
				double[] pos = new double[N];
				for (int ix = 0; ix < N; ix++) {
					DataPoint dp = this.DataPoints[ix];
					dp.PrepareForRendering();
					// The position is the centre of the point's logical slot, in target units,
					// which is why each point is prepared first.
					pos[ix] = this.XAxisMapping.Logical2Target((dp.X0Logical + dp.X1Logical) / 2);
				}
				double minDist = 2.0; // pixels
				int step = 1;
				for (; step < N; step *= 2) {
					double prevStepDistance = 0;
					for (int ix = 0; ix < N - step; ix += step) {
						// We measure if this step size yields data points farther apart than minDist in pixels
						prevStepDistance = Math.Max(prevStepDistance, Math.Abs(pos[ix] - pos[ix + step]));
					}
					if (prevStepDistance > minDist)
						break;
				}
				for (int ix = 0; ix < N; ix += step)
					dpc.Add(this.DataPoints[ix]);
				if (!dpc.Contains(this.DataPoints[N - 1]))
					dpc.Add(this.DataPoints[N - 1]);
			}
			return dpc;
		}
		#endregion DataPointCollection GetSubsetReducedByResolution()
		
		#region void ProcessMissingPoints()
		internal override void ProcessMissingPoints()
		{
			// The handler classifies the points, and those marked Missing are then removed. They
			// are gathered into a separate list first because a collection cannot be changed while
			// it is being enumerated.
			MissingPointHandler mph = ActualMissingPointHandler;
			if (mph == null)
				return;
			mph.SetData(this.DataPoints);
			mph.ComputeMissingPoints();
			DataPointCollection dpc = new DataPointCollection();
			foreach (DataPoint dp in DataPoints) {
				if (dp.State == DataPointState.Missing) {
					dpc.Add(dp);
				}
			}
			foreach (DataPoint dp in dpc) {
				this.DataPoints.Remove(dp);
			}
		}
		#endregion void ProcessMissingPoints()

		#region void ComputeLogicalYRanges()
		internal override void ComputeLogicalYRanges()
		{
			// Scans non-missing points for logical Y extremes, overall and within the X range,
			// starting from inverted extremes so the first point sets them.
			LogicalYMinValue = double.MaxValue;
			LogicalYMaxValue = double.MinValue;
			LogicalYVisibleMinValue = double.MaxValue;
			LogicalYVisibleMaxValue = double.MinValue;

			for (int i = 0; i < this.DataPoints.Count; i++) {
				DataPoint dp = this.DataPoints[i];
				if (dp.State == DataPointState.Missing)
					continue;
				LogicalYMinValue = Math.Min(LogicalYMinValue, dp.YLogicalComputed0);
				LogicalYMaxValue = Math.Max(LogicalYMaxValue, dp.YLogicalComputed1);
				if (dp.InXRange) {
					LogicalYVisibleMinValue = Math.Min(LogicalYVisibleMinValue, dp.YLogicalComputed0);
					LogicalYVisibleMaxValue = Math.Max(LogicalYVisibleMaxValue, dp.YLogicalComputed1);
					if (OwningSeries.CompositionKind != CompositionKind.Stacked100) {
						// Registers the running visible extremes with the Y axis after each
						// in-range point; skipped for 100% stacks, whose 0..100 bounds were
						// registered during preprocessing.
						this.YAxisMapping.RegisterValue (LogicalYVisibleMinValue, true);
						this.YAxisMapping.RegisterValue (LogicalYVisibleMaxValue, true);
					}
				}
			}
			// Example: values from 10 to 60 give a new minimum of 10 - 50 * 0.1 = 5.
			if (!this.YAxis.UseReferenceValue && this.OwningSeries.SubSeries.Count == 1 && LogicalYMinValue > 0) {
				// If we use different ranges (reference values) for several series,
				// we have a problem with determining the range in absence of reference values.
				// For a single series with only positive values,
				// 10% of the data range is added below the minimum data value to increase visibility.
				double newMin = LogicalYMinValue - (LogicalYMaxValue - LogicalYMinValue) * 0.1;
				LogicalYMinValue = newMin;
			}
		}
		#endregion void ComputeLogicalYRanges()

		/// <summary>
		/// Owners that are not pie charts get a full circle, 0 to 360.
		/// </summary>
		internal double BeginPieDonutAngle {
			get {
				PieChart c = OwningChart as PieChart;
				if (c != null)
					return c.StartingAngle;
				return 0;
			}
		}
		internal double EndPieDonutAngle {
			get {
				PieChart c = OwningChart as PieChart;
				if (c != null)
					return c.EndingAngle;
				return 360;
			}
		}

		internal PropertyBinding ColorBP {
			get; set;
		}
		internal PropertyBinding LabelBP {
			get; set;
		}
		internal PropertyBinding SeriesBP {
			get; set;
		}
		internal PropertyBinding XBP {
			get; set;
		}
		internal PropertyBinding YBP {
			get; set;
		}
		internal PropertyBinding ZBP {
			get; set;
		}
		internal PropertyBinding ShiftBP {
			get; set;
		}
		internal PropertyBinding ChartKindBP {
			get; set;
		}
		internal PropertyBinding FromBP {
			get; set;
		}
		internal PropertyBinding ToBP {
			get; set;
		}
		internal PropertyBinding OpenBP {
			get; set;
		}
		internal PropertyBinding HighBP {
			get; set;
		}
		internal PropertyBinding LowBP {
			get; set;
		}
		internal PropertyBinding CloseBP {
			get; set;
		}
		internal PropertyBinding MarkerBP {
			get; set;
		}

		internal override void InvalidateBinding()
		{
			// Marks the PropertyBinding set for rebuilding and drops the preprocessing readers, so
			// both are recreated from the current paths on next use.
			BindingInvalid = true;
			xValueBP = null;
			minValueBP = null;
			maxValueBP = null;
		}

		internal void DefineBindings (object source)
		{
			// The first call after invalidation builds one binding per path for the source. Later
			// calls only retarget DataContext, so each later source must have the same shape.
			// previousBindingType records the type seen when the bindings were built.
			if (BindingInvalid) {
				BindingInvalid = false;
				previousBindingType = source.GetType();
				ColorBP = new PropertyBinding(ColorPath, source) { Chart = this.OwningChart };
				LabelBP = new PropertyBinding(LabelPath, source) { Chart = this.OwningChart };
				SeriesBP = new PropertyBinding(ActualSeriesPath, source) { Chart = this.OwningChart };
				XBP = new PropertyBinding(ActualXPath, source) { Chart = this.OwningChart };
				YBP = new PropertyBinding(YPathInternal, source) { Chart = this.OwningChart };
				ZBP = new PropertyBinding(ZPathInternal, source) { Chart = this.OwningChart };
				ShiftBP = new PropertyBinding(ShiftPathInternal, source) { Chart = this.OwningChart };
				ChartKindBP = new PropertyBinding(ChartKindPathInternal, source) { Chart = this.OwningChart };
				FromBP = new PropertyBinding(FromPathInternal, source) { Chart = this.OwningChart };
				ToBP = new PropertyBinding(ToPathInternal, source) { Chart = this.OwningChart };
				OpenBP = new PropertyBinding(OpenPathInternal, source) { Chart = this.OwningChart };
				CloseBP = new PropertyBinding(ClosePathInternal, source) { Chart = this.OwningChart };
				HighBP = new PropertyBinding(HighPathInternal, source) { Chart = this.OwningChart };
				LowBP = new PropertyBinding(LowPathInternal, source) { Chart = this.OwningChart };
				MarkerBP = new PropertyBinding(MarkerPathInternal, source) { Chart = this.OwningChart };
			} else {
				ColorBP.DataContext = source;
				LabelBP.DataContext = source;
				SeriesBP.DataContext = source;
				XBP.DataContext = source;
				YBP.DataContext = source;
				ZBP.DataContext = source;
				ShiftBP.DataContext = source;
				ChartKindBP.DataContext = source;
				FromBP.DataContext = source;
				ToBP.DataContext = source;
				OpenBP.DataContext = source;
				CloseBP.DataContext = source;
				HighBP.DataContext = source;
				LowBP.DataContext = source;
				MarkerBP.DataContext = source;
			}
		}

		internal string YPathInternal { get; set; }
		internal string ZPathInternal { get; set; }
		internal string ShiftPathInternal { get; set; }
		internal string ChartKindPathInternal { get; set; }
		internal string FromPathInternal { get; set; }
		internal string ToPathInternal { get; set; }
		internal string OpenPathInternal { get; set; }
		internal string LowPathInternal { get; set; }
		internal string HighPathInternal { get; set; }
		internal string ClosePathInternal { get; set; }
		internal string MarkerPathInternal { get; set; }

		/// <summary>
		/// Looks up a builder for this series on every read.
		/// </summary>
		internal SeriesVisualBuilder Builder {
			get { return SeriesVisualBuilder.GetBuilder(this); }
		}

		internal Color[] ColorTable { get; set; }

		#region void BuildChartVisual()
		internal override void BuildChartVisual()
		{
			Color col = ActualColor; // This one may set a default color thus changing from "Auto"
			// A series that lacks a chart, root series, mapping or cache gets an empty visual, so
			// later code reading the node's visual always finds one.
			if (this.OwningChart == null || this.OwningChart.RootSeries == null || this.CoordinatesMapping == null || this.ActualDataSourceCasche == null) {
				this.ObjectModelNode.Visual = new ChartVisual(); // To avoid further errors
				return;
			}
			this.CoordinatesMapping.YAxisMapping = this.ActualYAxis.AxisMapping;
			// The color of certain kinds of series depend on the number of data points or other things
			if (this.OwningChart is PieChart || UseDifferentBarColors) {
				this.OwningChart.ChartPalette.NumberOfColors = DataPoints.Count;
			}
			this.ObjectModelNode.Visual = BuildVisualAndHandleVisiblePoints();
		}

		/// <summary>
		/// First index whose point lies in the X range. Empty series return 1 here and 0 from
		/// Ix1Visible, so loops from Ix0Visible to Ix1Visible run zero times. Without an X
		/// dimension both return 0.
		/// </summary>
		internal int Ix0Visible {
			get {
				if (DataPoints.Count == 0)
					return 1;
				if (this.XAxisMapping.Dimension == null)
					return 0;
				for (int i = 0; i < DataPoints.Count; i++) {
					if (DataPoints[i].InXRange) {
						return i;
					}
				}
				// With no point in range this returns the last index and Ix1Visible returns 0,
				// which gives an empty window whenever there are two or more points.
				return DataPoints.Count - 1;
			}
		}
		internal int Ix1Visible {
			get {
				if (DataPoints.Count == 0)
					return 0;
				if (this.XAxisMapping.Dimension == null)
					return 0;
				for (int i = DataPoints.Count - 1; i >= 0; i--) {
					if (DataPoints[i].InXRange) {
						return i;
					}
				}
				return 0;
			}
		}
		/// <summary>
		/// Window used by the previous build; it starts empty at 0..-1.
		/// </summary>
		int ix0VisibleOld = 0;
		int ix1VisibleOld = -1;

		bool barSeriesPretendingToBeArea = false;
		/// <summary>
		/// When a bar series is drawn as an area, the per-point window is empty. Visuals of points
		/// that fell out of the window are released before the builder runs.
		/// </summary>
		ChartVisual BuildVisualAndHandleVisiblePoints()
		{
			int ix0Visible;
			int ix1Visible;
			// Determine the set of visible points.
			InitiateDPAnnotationsTargetRange();

			if (this.barSeriesPretendingToBeArea) {
				ix0Visible = 0;
				ix1Visible = -1;
			} else {
				ix0Visible = this.Ix0Visible;
				ix1Visible = this.Ix1Visible;
			}

			// Reset the ObjectModel nodes to give GC a chance to remove visual 
			// elements if there was a decrease in number of visible points
			for (int i = ix0VisibleOld; i <= ix1VisibleOld; i++) {
				if (i < ix0Visible || i > ix1Visible) {
					// The bounds check is needed because DataPoints may have shrunk since the
					// previous build.
					if (i < DataPoints.Count)
						DataPoints[i].ObjectModelNode.Visual = null;
				} 
			}
			ix0VisibleOld = ix0Visible;
			ix1VisibleOld = ix1Visible;


			// Store newly built visual in the node
			return Builder.BuildVisual();
		}

		/// <summary>
		/// Bounding box of the annotations placed during the current build, kept by the two methods
		/// below.
		/// </summary>
		internal override double DataPointAnnotationsX0 { get; set; }
		internal override double DataPointAnnotationsX1 { get; set; }
		internal override double DataPointAnnotationsY0 { get; set; }
		internal override double DataPointAnnotationsY1 { get; set; }
		double oldWidth = -1;
		double oldHeight = -1;

		internal void InitiateDPAnnotationsTargetRange()
		{
			// Starts the annotation box inverted so the first NotifyOnAnnotationTargetRange call
			// sets it. The pie radius reduction is reset only when the mapping size changes, so
			// reductions gathered while placing labels persist across rebuilds at the same size.
			DataPointAnnotationsX0 = double.MaxValue;
			DataPointAnnotationsY0 = double.MaxValue;
			DataPointAnnotationsX1 = double.MinValue;
			DataPointAnnotationsY1 = double.MinValue;
			if (this.OwningChart.CoordinatesMapping.Width != this.oldWidth ||
				this.OwningChart.CoordinatesMapping.Height != this.oldHeight) {
				this.OwningChart.CoordinatesMapping.PieRadiusReduction = 0;
				this.oldWidth = this.OwningChart.CoordinatesMapping.Width;
				this.oldHeight = this.OwningChart.CoordinatesMapping.Height;
			}

		}
		internal void NotifyOnAnnotationTargetRange(double x0, double y0, double x1, double y1)
		{
			// Grows the box to cover one annotation. For pie charts, any part beyond the pie label
			// target range is added to the radius reduction and a rebuild is requested. Example: a
			// label starting at x 5 against a range starting at 20 adds 15.
			DataPointAnnotationsX0 = Math.Min(x0, DataPointAnnotationsX0);
			DataPointAnnotationsY0 = Math.Min(y0, DataPointAnnotationsY0);
			DataPointAnnotationsX1 = Math.Max(x1, DataPointAnnotationsX1);
			DataPointAnnotationsY1 = Math.Max(y1, DataPointAnnotationsY1);
			if (this.OwningChart is PieChart) {
				// The data point annotations in pie charts are somewhat difficult to place satisfactorily
				// while retaining stability. This is an attempt to add some stability at the cost of
				// a little rendering time.
				double needExtra = 0;
				needExtra = Math.Max (needExtra, this.OwningChart.CoordinatesMapping.PieLabelTargetRangeX0 - x0);
				needExtra = Math.Max (needExtra, this.OwningChart.CoordinatesMapping.PieLabelTargetRangeY0 - y0);
				needExtra = Math.Max (needExtra, x1 - this.OwningChart.CoordinatesMapping.PieLabelTargetRangeX1);
				needExtra = Math.Max (needExtra, y1 - this.OwningChart.CoordinatesMapping.PieLabelTargetRangeY1);
				if (needExtra > 0) {
					this.OwningChart.CoordinatesMapping.PieRadiusReduction += needExtra;
					this.OwningChart.InvalidateChartVisual(String.Format("New PieRadiusReduction: {0:N)}", this.OwningChart.CoordinatesMapping.PieRadiusReduction));
				}
			}
		}

		#endregion void BuildChartVisual()

		#region void UpdateChartVisual()
		internal override void UpdateChartVisual()
		{
			// While updates are held, only holdingVisualUpdate is set and nothing is rebuilt.
			if (this.HoldVisualUpdate) {
				holdingVisualUpdate = true;
				return;
			}
			holdingVisualUpdate = false;
			if (this.OwningChart == null || this.OwningChart.RootSeries == null)
				return;
			// Pie charts invalidate the whole chart visual. Other kinds build from scratch if the
			// node has no visual elements yet, or replace its elements in place.
			if (this.OwningChart is PieChart) {
				OwningChart.InvalidateChartVisual("Series " + this.Id + ".UpdateChartVisual() invoked");
			} else {
				if (this.ObjectModelNode.Visual.Count == 0) {
					BuildChartVisual();
				} else {
					this.ObjectModelNode.Visual.ReplaceElements(BuildVisualAndHandleVisiblePoints());
				}
			}
		}
		#endregion void UpdateChartVisual ()

		#region override ActualChartKind
		internal override ChartKind ActualChartKind {
			get {
				ChartKind ck = base.ActualChartKind;
				// Each read clears barSeriesPretendingToBeArea and sets it again when bars would
				// be too narrow. Bar series switch to Area2D when the point count times the
				// minimum bar width exceeds the axis target length. Example: 300 points with a
				// minimum of 2 need 600, more than a 500 long axis, so area is used.
				this.barSeriesPretendingToBeArea = false;

				if (IsBar(ck) && ActualDataSourceCasche != null) {
					int minimumBarWidthBeforeConvertingToArea = (this as BarSeriesBase).MinimumBarWidthBeforeConvertingToArea;
					int nofDataPointsInNonReducedSubset = ActualDataSourceCasche.NumberOfPointsInNonReducedSubset(XAxisMapping.ActualLogicalMinValue, XAxisMapping.ActualLogicalMaxValue);
					if (nofDataPointsInNonReducedSubset * minimumBarWidthBeforeConvertingToArea > XAxisMapping.TargetLength) {
						this.barSeriesPretendingToBeArea = true;
						return ck = ComponentArt.Win.DataVisualization.Charting.ChartKind.Area2D;
					}
				}
				return ck;
			}
		}
		#endregion override ActualChartKind

		#region void PopulateBarDataPointCollection (Collection<DataPoint> collection)
		internal override void PopulateBarDataPointCollection (Collection<DataPoint> collection)
		{
			// Adds only visible points whose builder is a bar builder; hidden series and series
			// without a cache add nothing.
			if (Visible) {
				if (ActualDataSourceCasche == null)
					return;
				for (int i = Ix0Visible; i <= Ix1Visible; i++) {
					DataPoint dp = DataPoints[i];
					DataPointBarVisualBuilder b = dp.Builder as DataPointBarVisualBuilder;
					if (b != null) {
						collection.Add(dp);
					}
				}
			}
		}
		#endregion void PopulateBarDataPointCollection (Collection<DataPoint> collection)
		#region void PopulateMainVisualNonBars (Canvas canvas)
		internal override void PopulateMainVisualNonBars (Canvas canvas)
		{
			if (!Visible || ActualDataSourceCasche == null || this is BarSeriesBase)
				return;
			
			// For lines, the series-wide visual is added before the points, so the point visuals
			// are drawn above it.
			if (ActualChartKind == ChartKind.Line) {
				if (MainVisual != null)
				canvas.Children.Add (MainVisual);
			} 

			for (int i = Ix0Visible; i <= Ix1Visible; i++) {
				DataPoint dp = DataPoints[i];
				if (!(dp.Builder is DataPointBarVisualBuilder) && dp.MainVisual != null) {
					canvas.Children.Add (dp.MainVisual);
				}
			}
		}
		/// <summary>
		/// Adds visuals in a fixed order: bar point visuals, or else the series visual followed by
		/// the point visuals, and annotations last so they sit above everything else.
		/// </summary>
		internal void PopulateMainVisualInSpecifiedOrder (Canvas canvas)
		{
			if (!Visible || ActualDataSourceCasche == null)
				return;
			if (this is BarSeriesBase) {
				for (int i = Ix0Visible; i <= Ix1Visible; i++) {
					DataPoint dp = DataPoints[i];
					canvas.Children.Add(dp.MainVisual);
				}
			} else {
				if (MainVisual != null) {
					canvas.Children.Add (MainVisual);
				}
				for (int i = Ix0Visible; i <= Ix1Visible; i++) {
					DataPoint dp = DataPoints[i];
					if (dp.MainVisual != null)
						canvas.Children.Add(dp.MainVisual);
				}
			}
			// Annotations.
			for (int i = Ix0Visible; i <= Ix1Visible; i++) {
				DataPoint dp = DataPoints[i]; 
				if (dp.ObjectModelNode != null) {
					FrameworkElement fe = dp.ObjectModelNode.Visual["Annotation"] as FrameworkElement;
					if (fe != null) {
						// A WPF element can have only one parent, so the annotation is detached
						// from its current parent before it is added here.
						Utils.Detach(fe);
						canvas.Children.Add(fe);
					}
				}
			}
		}

		#endregion void PopulateMainVisualNonBars (Canvas canvas)
		

		#region Brush DefaultMarkerFill
		/// <summary>
		/// Computed once from the series colour on first use and reused afterwards.
		/// </summary>
		internal override Brush DefaultMarkerFill {
			get {
				if (defaultMarkerFill == null)
					defaultMarkerFill = new SolidColorBrush(Utils.Highlight(this.ActualColor, 1.30, 0.30));
				return defaultMarkerFill;
			}
		}
		#endregion Brush DefaultMarkerFill
		
		#region PaletteIndex
		internal int PaletteIndex {
			get {
				return OwningSeries.PaletteIndex(this);
			}
		}
		#endregion PaletteIndex
		#region int NumberOfSeriesSharingXRange()
		internal override int NumberOfSeriesSharingXRange()
		{
			if (!Visible)
				return 0;
			// Only visible block, cylinder, rounded block and rectangle series count, one each.
			// Auto and listed kinds give 0, and unknown kinds also go to the exception handler.
			switch (ActualChartKind) {
				case Util.ChartKind.Auto:
					return 0;
				case Util.ChartKind.Block:
				case Util.ChartKind.Cylinder:
				case Util.ChartKind.RoundedBlock:
				case Util.ChartKind.Rectangle:
					return 1;
				case Util.ChartKind.Area:
				case Util.ChartKind.Area2D:
				case Util.ChartKind.Line:
				case Util.ChartKind.Marker:
				case Util.ChartKind.Bubble:
				case Util.ChartKind.Pie:
				case Util.ChartKind.Pie2D:
				case Util.ChartKind.Donut:
				case Util.ChartKind.Donut2D:
				case Util.ChartKind.Candlestick:
				case Util.ChartKind.OpenHighLowClose:
				case Util.ChartKind.None:
					return 0;
				default:
					Utils.ExceptionHandler(this, new Exception("Implementation: Chart kind not handled here."));
					return 0;
			}
		}
		#endregion int NumberOfSeriesSharingXRange()

		#region DependencyProperty ActualBrush
		/// <summary>
		/// ActualBrush Dependency Property
		/// </summary>
		public static readonly DependencyProperty ActualBrushProperty =
			DependencyProperty.Register(
				"ActualBrush",
				typeof(Brush),
				typeof(Series),
				new PropertyMetadata(null, OnActualBrushChanged));
		/// <summary>
		/// An explicit Color wins over the palette entry for PaletteIndex, and selection with the
		/// InvertedColor hint inverts it. ActualBrush is replaced only when the colour differs from
		/// the cached brush, so repeated reads do not raise property changes.
		/// </summary>
		internal Color ActualColor {
			get {
				Color c;
				if (IsColorSet)
					c = this.Color;
				else
					c = OwningChart.ChartPalette.PrimaryColor(this.PaletteIndex);
				if (Selected && ActualSelectionVisualHint == SelectionVisualHint.InvertedColor)
					c = Utils.Invert(c);
				if (actualBrush == null || actualBrush.Color != c)
					ActualBrush = new SolidColorBrush(c);
				return c;
			}
		}
		#endregion

		#region public Brush ActualBrush
		/// <summary>
		/// Gets or sets the ActualBrush content.
		/// </summary>
		public Brush ActualBrush {
			get { return (Brush)GetValue(ActualBrushProperty); }
			set { SetValue(ActualBrushProperty, value); }
		}
		#endregion public Brush ActualBrush

		private SolidColorBrush actualBrush = null;
		#region static void OnActualBrushChanged (DependencyObject o, DependencyPropertyChangedEventArgs e)
		/// <summary>
		/// ActualBrushProperty property changed handler.
		/// </summary>
		/// <param name="o">Series that changed its ActualBrush.</param>
		/// <param name="e">DependencyPropertyChangedEventArgs.</param>
		static void OnActualBrushChanged (DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Series s = (Series)o;
			// Keeps a typed copy of the brush, so ActualColor can compare colours without reading
			// the dependency property.
			s.actualBrush = (SolidColorBrush)e.NewValue;
		}
		#endregion static void OnActualBrushChanged (DependencyObject o, DependencyPropertyChangedEventArgs e)

		#region Brush ActualMarkerFill
		internal override Brush ActualMarkerFill {
			get {
				// Marker series fill markers with the series colour; other kinds use the base
				// rule.
				if (this.ActualChartKind == ChartKind.Marker) {
					return new SolidColorBrush(this.ActualColor);
				} else {
					return base.ActualMarkerFill;
				}
			}
		}
		#endregion Brush ActualMarkerFill

		#region ChartCategory GetChartCategory()
		internal override ChartCategory GetChartCategory()
		{
			switch (ActualChartKind)
			{
				case Util.ChartKind.Block:
				case Util.ChartKind.Cylinder:
				case Util.ChartKind.RoundedBlock:
				case Util.ChartKind.Rectangle:
				case Util.ChartKind.Area:
				case Util.ChartKind.Area2D:
				case Util.ChartKind.Line:
				case Util.ChartKind.Marker:
				case Util.ChartKind.Bubble:
				case Util.ChartKind.Candlestick:
				case Util.ChartKind.OpenHighLowClose:
					return ChartCategory.XYChart;
				case Util.ChartKind.Pie:
				case Util.ChartKind.Pie2D:
					return ChartCategory.Pie;
				case Util.ChartKind.Donut:
				case Util.ChartKind.Donut2D:
					return ChartCategory.Donut;
				case Util.ChartKind.None:
				default:
					// Kinds with no category, including None, report Unknown through the exception
					// handler.
					Utils.ExceptionHandler(this, new Exception("Implementation: ChartKind '" + ActualChartKind + "' not handled in Series.GetChartCategory()."));
					return ChartCategory.Unknown;
			}
		}
		#endregion ChartCategory GetChartCategory()

		#region virtual Brush SeriesBrush()
		internal virtual Brush SeriesBrush()
		{
			return SeriesBrushHandlingHighlightedPoint();
		}
		
		/// <summary>
		/// Builds a gradient along the X axis in absolute device coordinates that changes colour
		/// wherever consecutive point colours differ. Positions use X plus Y, so the same code
		/// serves axes running horizontally or vertically. At least one point is required.
		/// </summary>
		internal LinearGradientBrush SeriesBrushHandlingHighlightedPoint()
		{
			int nofgs = DataPoints.Count;
			GradientStopCollection gradientStops = new GradientStopCollection();
			
			DataDimension dimension = XAxisMapping.Dimension;
			Point p0 = CoordinateSystem.Logical2Device(dimension.LogicalMin(DataPoints[0].X), 0, Z0);
			Point p1 = CoordinateSystem.Logical2Device(dimension.LogicalMax(DataPoints[nofgs - 1].X), 0, Z0);
			double coord0 = p0.X + p0.Y;
			double coord1 = p1.X + p1.Y;
			// softee is half a device unit as a fraction of the span. Each colour change gets a
			// stop that much earlier holding the previous colour, giving a near-sharp edge.
			// Example: a span from 0 to 200 gives 0.0025.
			double softee = Math.Abs (0.5 / (coord1 - coord0));
			Color prevColor = Color.FromArgb (0, 0, 0, 0);
			double minCoord = 0;
			for (int i = 0; i < nofgs; i++) {
				Color col = DataPoints[i].ActualColor;
				// Runs of equal colour add no stops.
				if (i > 0 && col == prevColor)
					continue;
				Point p = CoordinateSystem.Logical2Device(dimension.LogicalMin(DataPoints[i].X), 0, Z0);
				minCoord = p.X + p.Y;
				if (i > 0) {
					GradientStop gs0 = new GradientStop();
					gs0.Offset = (minCoord - coord0) / (coord1 - coord0) - softee;
					gs0.Color = prevColor;
					gradientStops.Add(gs0);
				}
				GradientStop gs1 = new GradientStop();
				gs1.Offset = (minCoord - coord0) / (coord1 - coord0);
				gs1.Color = col;
				gradientStops.Add(gs1);

				prevColor = col;
			}
			// A final stop at 1 holds the last point's colour to the end.
			GradientStop gs2 = new GradientStop();
			gs2.Color = DataPoints[nofgs - 1].ActualColor;
			gs2.Offset = 1;
			gradientStops.Add(gs2);
			
			return new LinearGradientBrush(gradientStops, 0){
				StartPoint = p0, 
				EndPoint = p1, 
				MappingMode = BrushMappingMode.Absolute
			};
		}
		#endregion virtual Brush SeriesBrush()

		#region double Sum
		/// <summary>
		///  Double result from sum function
		/// </summary>
		internal double Sum {
			get; set;
		}
		#endregion double Sum

		#region internal override void HandleMouseLeftButtonDown (UIElement sender, MouseButtonEventArgs e)
		internal override void HandleMouseLeftButtonDown (UIElement sender, MouseButtonEventArgs e)
		{
			Point p = e.GetPosition (sender);
			
		}
		#endregion internal override void HandleMouseLeftButtonDown (UIElement sender, MouseButtonEventArgs e)	

		#region void GetActiveObjects (Point position, ref Series activeSeries, ref DataPoint activePoint)
		internal override void GetActiveObjects(Point position, ref Series activeSeries, ref DataPoint activePoint)
		{
			// Without a coordinate mapping both outputs are cleared; otherwise they are set only
			// on a hit and left as they were when nothing is hit.
			if (this.CoordinatesMapping == null) {
				activeSeries = null;
				activePoint = null;
				return;
			}
			// XY charts look up the single candidate point by X and then hit test it; other charts
			// hit test every point and take the first match.
			if (this.Chart is XYChart) {
				object x = CoordinatesMapping.XCoordinate(position);
				if (x != null) {
					DataPoint dp = this.GetPointAtX(x);
					if (dp != null && dp.Builder.IsAt(position)) {
						activePoint = dp;
						activeSeries = this;
						return;
					}
				}
			} else {
				foreach (DataPoint dp in this.DataPoints) {
					if (dp.Builder.IsAt(position)) {
						activePoint = dp;
						activeSeries = this;
						return;
					}
				}
			}
		}
		#endregion void GetActiveObjects (Point position, ref Series activeSeries, ref DataPoint activePoint)

		#region FrameworkElement LegendItemSymbol
		public FrameworkElement LegendItemSymbol {
			get {
				// Kinds not listed, such as pie and financial, get an empty legend item with no
				// symbol.
				LegendItem li = new LegendItem();
				switch (this.ActualChartKind) {
					case ChartKind.Block:
					case ChartKind.Cylinder:
					case ChartKind.RoundedBlock:
					case ChartKind.Rectangle:
						li.ItemSymbolFillType = LegendItemFillType.Full;
						break;
					case ChartKind.Area:
					case ChartKind.Area2D:
						li.ItemSymbolFillType = LegendItemFillType.Half;
						break;
					case ChartKind.Line:
						li.ItemSymbolFillType = LegendItemFillType.CenterLine;
						break;
					case ChartKind.Marker:
						li.ItemSymbolFillType = LegendItemFillType.None;
						break;
					case ChartKind.Bubble:
						li.ItemSymbolFillType = LegendItemFillType.None;
						break;
					default:
						return li;
				}
				if (this.ActualMarker != null && this.ActualMarkerVisible == true)
					li.Marker = new Marker(this.ActualMarker);
				li.ItemSymbolColor = this.ActualColor;
				li.Data = "";
				// Symbol markers use the series brush as stroke on a white fill; line series get a
				// thicker stroke of 2.
				if (li.Marker != null) {
					((Marker)li.Marker).Stroke = this.ActualBrush;
					((Marker)li.Marker).Fill = new SolidColorBrush(Colors.White);
					if (this is LineSeries)
						((Marker)li.Marker).StrokeThickness = 2;
				}
				li.HorizontalAlignment = HorizontalAlignment.Stretch;
				li.VerticalAlignment = VerticalAlignment.Stretch;
				li.Width = 12;
				li.Height = 12;
				return li.GetItemSymbolVisual(new Size (10, 10), new Size (7, 7), new SolidColorBrush (Colors.Transparent), new Thickness (0), new CornerRadius (0));
			}
		}

		#endregion FrameworkElement LegendItemSymbol

		#region void PopulateLegendItemCollection (LegendItemCollection itemCollection)
		internal override void PopulateLegendItemCollection (LegendItemCollection itemCollection, Legend legend)
		{
			// Series with no points add nothing.
			if (DataPoints.Count == 0) return;
			LegendItem li = new LegendItem();
			// Per-point colours get one legend entry per point, the same way as pies.
			if (UseDifferentBarColors)
			{
				PopulatePieLegendItemCollection(itemCollection, legend);
				return;
			}
			switch (ActualChartKind)
			{
				default:
					return;
				case ChartKind.Block:
				case ChartKind.Cylinder:
				case ChartKind.RoundedBlock:
				case ChartKind.Rectangle:
					li.ItemSymbolFillType = LegendItemFillType.Full;
					break;
				case ChartKind.Area:
				case ChartKind.Area2D:
					li.ItemSymbolFillType = LegendItemFillType.Half;
					break;
				case ChartKind.Line:
					li.ItemSymbolFillType = LegendItemFillType.CenterLine;
					break;
				case ChartKind.Marker:
					li.ItemSymbolFillType = LegendItemFillType.None;
					break;
				case ChartKind.Bubble:
					li.ItemSymbolFillType = LegendItemFillType.None;
					break;
				case ChartKind.Pie:
				case ChartKind.Pie2D:
				case ChartKind.Donut:
				case ChartKind.Donut2D:
					PopulatePieLegendItemCollection(itemCollection, legend);
					return;
			}
			if (ActualMarker != null && ActualMarkerVisible == true)
				li.Marker = new Marker(ActualMarker);
			if (legend.ItemDescriptionTemplate != null) {
				DefaultLegendItemDataContext data = new DefaultLegendItemDataContext();
				data.Series = this;
				data.DataPoint = null;
				li.Data = data;
			} else
				li.Data = ActualLabel;
			li.ItemSymbolColor = ActualColor;
			if (li.Marker != null) {
				((Marker)li.Marker).Stroke = ActualBrush;
				// Without an explicit marker fill, a highlighted form of the series colour is
				// used.
				if (ActualMarkerFill == null) 
					((Marker)li.Marker).Fill = new SolidColorBrush(Utils.Highlight(this.ActualColor, 1.30, 128));
				else 
					((Marker)li.Marker).Fill = ActualMarkerFill;
			}
			itemCollection.Add(li);
		}

		internal void PopulatePieLegendItemCollection (LegendItemCollection itemCollection, Legend legend)
		{
			if (dataPoints.Count == 0)
				return;
			// The palette is sized to the number of points, so each point gets its own colour.
			this.OwningChart.ChartPalette.NumberOfColors = dataPoints.Count;
			for (int i = 0; i < dataPoints.Count; i++) {
				bool matchFound = false;
				for (int j = 0; j < itemCollection.Count; j++) {
					// Entries are matched by X through InternalTag, so a point whose X already has
					// an entry in the collection, for example from another series, adds no second
					// one.
					if (object.Equals(itemCollection[j].InternalTag, dataPoints[i].X)) {
						matchFound = true;
						break;
					}
				}
				if (!matchFound) {
					LegendItem li = new LegendItem();
					if (legend.ItemDescriptionTemplate != null)
						li.Data = new DefaultLegendItemDataContext{DataPoint = dataPoints[i], Series = this};
					else
						li.Data = dataPoints[i].ActualLabel;
					li.ItemSymbolColor = dataPoints[i].ActualColor;
					li.ItemSymbolFillType = LegendItemFillType.Full;
					li.InternalTag = dataPoints[i].X;
					itemCollection.Add(li);
				}
			}
		}
		#endregion void PopulateLegendItemCollection (LegendItemCollection itemCollection)
		#region Implementation
		#region Animation

		#region Animator DefaultAnimator()
		public override DVU.Utils.Animator DefaultAnimator()
		{
			return null;
		}
		#endregion Animator DefaultAnimator()

		#region AnimationProgress

		#region AnimationProgressProperty
		/// <summary>
		/// AnimationProgress Dependency Property
		/// </summary>
		public static readonly DependencyProperty AnimationProgressProperty =
			DependencyProperty.Register(
				"AnimationProgress",
				typeof(double),
				typeof(Series),
				new PropertyMetadata(0.0, OnAnimationProgressChanged));
		#endregion AnimationProgressProperty

		/// <summary>
		/// Gets or sets the AnimationProgress.
		/// </summary>
		public double AnimationProgress {
			get { return (double)GetValue(AnimationProgressProperty); }
			set { SetValue(AnimationProgressProperty, value); }
		}


		/// <summary>
		/// Paint entire chart while animating.
		/// </summary>
		static void OnAnimationProgressChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Series s = (Series)o;

			s.HandleAnimationProgress();
		}

		void HandleAnimationProgress()
		{
			if (this.OwningChart == null)
				return;
			// Only pie and donut kinds react: 2D kinds push the progress to each point and redraw
			// it, and 3D kinds only set the progress.
			switch (ActualChartKind) {
				default:
					break;
				case Util.ChartKind.Pie2D:
				case Util.ChartKind.Donut2D:
					HandlePie2DAnimationProgress();
					break;
				case Util.ChartKind.Pie:
				case Util.ChartKind.Donut:
					HandlePieAnimationProgress();
					break;
			}
		}

		void HandlePie2DAnimationProgress()
		{
			foreach (DataPoint dp in DataPoints) {
				dp.AnimationProgress = this.AnimationProgress;
				dp.UpdateVisual();
			}
		}

		void HandlePieAnimationProgress()
		{
			foreach (DataPoint dp in DataPoints) {
				dp.AnimationProgress = this.AnimationProgress;
			}
		}

		#endregion AnimationProgress

		#region DataPointAnnotationAnimator
		public SeriesAnnotationAnimator AnnotationAnimator {
			get { 
				// Each read re-attaches the user-supplied animator to this series.
				if (this.annotationAnimator != null) {
					this.annotationAnimator.Series = this;
				}
				return annotationAnimator; 
			}
			set { annotationAnimator = value; }
		}
		internal virtual SeriesAnnotationAnimator ActualAnnotationAnimator {
			get { 
				// No animator is used when annotations are off and none are defined. Otherwise a
				// user-supplied animator wins, and failing that a fresh default animator is
				// created on every read.
				if (!ShowPointAnnotations) {
					if (DataPointAnnotations == null || DataPointAnnotations.Count == 0)
						return null; 
				}
				if (AnnotationAnimator != null) {
					return AnnotationAnimator;
				}
				actualAnnotationAnimator = new SeriesAnnotationAnimator();
				actualAnnotationAnimator.Series = this;
				return actualAnnotationAnimator; 
			}
		}
		#endregion DataPointAnnotationAnimator
		#endregion Animation

		#region DataPointPopup ActualDataPointPopup
		internal DataPointPopup ActualDataPointPopup {
			get { 
				SeriesBase s;
				// The nearest series up the owning chain that sets a popup supplies it. Otherwise
				// a new popup gets a default template chosen by data shape, checking financial
				// first, then range, then plain.
				for (s = this; s != null; s = s.OwningSeries) {
					if (s.DataPointPopup != null)
						return s.DataPointPopup; 
				}
				DataTemplate vt;
				if (IsFinancial)
					vt = ChartBase.GetDefaultDataTemplates()["DataPointPopupFinancial"] as DataTemplate;
				else if (IsRange)
					vt = ChartBase.GetDefaultDataTemplates()["DataPointPopupRange"] as DataTemplate;
				else
					vt = ChartBase.GetDefaultDataTemplates()["DataPointPopup"] as DataTemplate;
				return new DataPointPopup{ValueTemplate = vt}; 
			}
		}

		internal DataTemplate DefaultDataTemplate {
			get { 
				// Same template choice as ActualDataPointPopup, without the popup wrapper.
				if (IsFinancial)
					return ChartBase.GetDefaultDataTemplates()["DataPointPopupFinancial"] as DataTemplate;
				if (IsRange)
					return ChartBase.GetDefaultDataTemplates()["DataPointPopupRange"] as DataTemplate;
				return ChartBase.GetDefaultDataTemplates()["DataPointPopup"] as DataTemplate;
			}
		}
		internal DataTemplate DefaultIndexTemplate {
			get { 
				return ChartBase.GetDefaultDataTemplates()["DataPointPopupIndex"] as DataTemplate;
			}
		}
		#endregion DataPointPopup ActualDataPointPopup

		#region DataPointPopup DefaultDataPointPopup()
		internal virtual DataPointPopup DefaultDataPointPopup()
		{
			return null;
		}
		#endregion DataPointPopup DefaultDataPointPopup()
		#region void SelectAllPoints (bool select)
		public override void SelectAllPoints (bool select)
		{
			foreach (DataPoint dp in DataPoints)
				dp.Selected = select;
		}
		#endregion void SelectAllPoints (bool select)
		#region void NotifyPointChanged (DataPoint thisDataPoint)
		internal void NotifyPointChanged (DataPoint thisDataPoint)
		{
			// Data point changed -> series visuals that span several points have to be rebuilt.
			if (IsPieKind || IsAreaKind || ActualChartKind == ChartKind.Line)
				UpdateChartVisual();
		}
		#endregion void NotifyPointChanged (DataPoint thisDataPoint)
		#endregion Implementation
	}
}
