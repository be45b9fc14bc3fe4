/*
 * Builds composite chart series: a node that holds plain or nested composite series and passes
 * most chart stages to its children in list order, plus a collection that finds a series by Id.
 * Adding a child registers it under "SubSeries" in the object model and makes this node its Owner.
 * For stacked kinds, CreateDataPoints chains each point to the earlier point at the same index on
 * the same side of zero. BuildTree builds the composite visual and places it into the owning
 * chart's canvases. Hit-testing checks children from last to first.
 */
using System.Windows;
using System.Collections;
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	/// <summary>
	/// Used to form complex chart objects out of series of other kinds.
	/// </summary>
	public class CompositeSeries : SeriesBase
	{
		/// <summary>
		/// Stacked and Stacked100 make CreateDataPoints chain the points of the sub-series; other
		/// values leave the points unchained.
		/// </summary>
		public static readonly DependencyProperty CompositionKindProperty = DependencyProperty.Register(
			"CompositionKind", typeof(CompositionKind), typeof(CompositeSeries), new PropertyMetadata(new PropertyChangedCallback(OnCompositionKindChanged)));

		public CompositionKind CompositionKind
		{
			get { return (CompositionKind)GetValue(CompositionKindProperty); }
			set { SetValue(CompositionKindProperty, value); }
		}

		private static void OnCompositionKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
      CompositeSeries compositeSeries = (CompositeSeries)o;
    }

		public CompositeSeries()
		{
			// The change handler is attached here, so every series added to this collection
			// afterwards gets its Owner and object model entry.
			SubSeries = new SeriesCollection();
			SubSeries.CollectionChanged += new NotifyCollectionChangedEventHandler(SubSeries_CollectionChanged);
			RelativePointSpace = 0;
		}

    /// <summary>
    /// This name will be used in the legend if it is non-null.
    /// </summary>
    public string SeriesName { get; set; }

    /// <summary>
    /// Only the Add action is handled; Remove, Replace and Reset change nothing here. Items that
    /// are not SeriesBase are skipped.
    /// </summary>
    private void SubSeries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          IEnumerator enumerator = e.NewItems.GetEnumerator();
          while (enumerator.MoveNext())
          {
            SeriesBase series = enumerator.Current as SeriesBase;
            if (series != null)
            {
              ObjectModelNode.AddCollectionPropertyChild(series.ObjectModelNode, "SubSeries");
              series.Owner = this;
            }
          }
          break;
      }
    }

		public SeriesCollection SubSeries
		{
			get;
			set;
		}

    internal Point PieCenter { get; set; }

    internal override void PopulateYAxisCollection(AxisCollection collection)
    {
      // The composite's own axis is collected before those of its children, in child order.
      base.PopulateYAxisCollection(collection);

      foreach (SeriesBase series in SubSeries)
        series.PopulateYAxisCollection(collection);
    }

    internal override void ProcessDataSource()
    {
      // The assignments run over a snapshot of the children, so they follow the list as it was
      // when the call began, even if SubSeries changes meanwhile.
      Collection<SeriesBase> list = new Collection<SeriesBase>();

      foreach (SeriesBase series in SubSeries)
        list.Add(series);

      foreach (SeriesBase series in list)
        series.DataSource = DataSource;
    }

    /// <summary>
    /// Puts back the series that generated dynamic children. Each child with a DynamicParent is
    /// replaced by that parent, at the position of the first such child, and duplicates are
    /// dropped. For example, children A1, A2 (both from A) and B become A, B. Nested composites are
    /// restored in place, recursively.
    /// </summary>
    internal void RestoreDynamicParents()
    {
      Collection<SeriesBase> newSubSeries = new Collection<SeriesBase>();
      for (int i = 0; i < SubSeries.Count; i++)
      {
        if (SubSeries[i] is CompositeSeries)
        {
          (SubSeries[i] as CompositeSeries).RestoreDynamicParents();
          newSubSeries.Add(SubSeries[i]);
        }
        else
        {
          Series iSeries = SubSeries[i] as Series;
          Series iDynamicParent = iSeries.DynamicParent;
          if (iDynamicParent == null)
            newSubSeries.Add(iSeries);
          else if (!newSubSeries.Contains(iDynamicParent))
            newSubSeries.Add(iDynamicParent);
        }
      }
      // Clearing and re-adding raises Add for each kept series, so Owner and object model
      // registration are set again.
      SubSeries.Clear();
      for (int i = 0; i < newSubSeries.Count; i++)
        SubSeries.Add(newSubSeries[i]);
    }

		internal override void CreateDataPoints()
		{
		if (CompositionKind == ComponentArt.Silverlight.Visualization.Charting.CompositionKind.Stacked100 && SubSeries.Count > 0)
    {
      SeriesBase lastSeries = SubSeries[SubSeries.Count-1];
    }

		// create data points for series in the composite series
		foreach (SeriesBase series in SubSeries)
		{
			series.CreateDataPoints();
		}

      // pair up data points from stacked series if this composite series is a stacked one
      if (CompositionKind == CompositionKind.Stacked || CompositionKind == CompositionKind.Stacked100)
      {
        // Per point index, these arrays hold the latest negative point and the latest non-negative
        // point seen so far. They are sized from the first child, so later children must not have
        // more points than it.
        DataPoint[] bottomPoints=null, topPoints=null;

        foreach (SeriesBase s in SubSeries)
        {
          Series series = s as Series;
          // Only plain Series can be stacked; a nested composite throws, naming its Id.
          if (series == null)
            throw new Exception("Composite series '"+s.Id+"' cannot be stacked.");

          int numPoints = series.DataPoints.Count;
          if (bottomPoints == null)
          {
            bottomPoints = new DataPoint[numPoints];
            topPoints = new DataPoint[numPoints];
          }

          for (int i=0; i<numPoints; i++)
          {
            DataPoint thisPoint = series.DataPoints[i];
            // Points with a null Y neither get a link nor replace the last point at that index.
            if (thisPoint.Y == null)
              continue;

            double yValue = Convert.ToDouble(thisPoint.Y);

            // Example with three stacked series whose values at index 0 are 2, -1 and 3. The 2
            // point links to none, the -1 point links to none because it starts the negative side,
            // and the 3 point links to the 2 point.
            if (yValue < 0)
            {
              thisPoint.StackingDataPoint = bottomPoints[i];
              bottomPoints[i] = thisPoint;
            }
            else
            {
              thisPoint.StackingDataPoint = topPoints[i];
              topPoints[i] = thisPoint;
            }
          }
        }
    }
  }

		internal override void ProcessMissingPoints()
		{
			foreach (SeriesBase series in SubSeries)
				series.ProcessMissingPoints();
		}

		internal override void RegisterXValues()
		{
			// now traverse all series and collect X values.
			foreach (SeriesBase series in SubSeries)
				series.RegisterXValues();
		}

		internal override void RegisterYValues()
		{
			// now traverse all series and collect Y values.
			foreach (SeriesBase series in SubSeries)
				series.RegisterYValues();
		}

		/// <summary>
		/// The range is passed by reference, so each child can only widen the same min and max that
		/// the earlier children left.
		/// </summary>
		internal override void GetValueRangeInVisiblePoints(Axis valueAxis, ref double minValue, ref double maxValue)
		{
      // go through all series and combine the value ranges
      foreach (SeriesBase series in SubSeries)
      {
        series.GetValueRangeInVisiblePoints(valueAxis, ref minValue, ref maxValue);
      }
    }

    /// <summary>
    /// The builder is fetched through GetBuilder on every access.
    /// </summary>
    internal CompositeSeriesVisualBuilder Builder { get { return CompositeSeriesVisualBuilder.GetBuilder(this); } }

		/// <summary>
		/// Prepares the root visual for the entire series collection in the series.
		/// </summary>
		internal override void BuildVisual()
		{
			// An empty composite builds no visual and leaves ObjectModelNode.Visual as it was.
			if (SubSeries.Count > 0)
			{
				ObjectModelNode.Visual = Builder.BuildVisual();
      }
    }

		/// <summary>
		/// Updates the visuals for a collection of CompositeSeries visuals.
		/// </summary>
		internal override void UpdateVisual()
		{
      // While updates are held, the skipped update is recorded in holdingVisualUpdate; a later
      // unheld call clears that flag and rebuilds.
      if (this.HoldVisualUpdate)
      {
        holdingVisualUpdate = true;
        return;
      }
      else
        holdingVisualUpdate = false;

      // ReplaceElements needs an existing visual, so BuildVisual must have run before the first
      // update of a non-empty composite.
      if (SubSeries.Count > 0)
        ObjectModelNode.Visual.ReplaceElements(Builder.BuildVisual());
    }

		/// <summary>
		/// Populates this.Visual along with SubHierarchy.Visuals in series objects
		/// </summary>
		internal void BuildTree()
		{
			BuildVisual();

			// For pie and doughnut, the composite's "Main" canvas is moved into the center canvas
			// and centered there. With a center canvas 400 wide and a pie canvas 300 wide, Left
			// becomes 0.5 * (400 - 300) = 50. The Contains check keeps a repeated BuildTree from
			// moving and re-adding it.
			if (ActualChartKind == ChartKind.Pie || ActualChartKind == ChartKind.Doughnut)
      {
        Canvas compositePieVisual = ObjectModelNode.Visual["Main"] as Canvas;

        if (compositePieVisual != null && !OwningChart.CenterCanvas.Children.Contains(compositePieVisual))
        {
          Utils.Detach(compositePieVisual);
          OwningChart.CenterCanvas.Children.Add(compositePieVisual);
          double pieCanvasCenterX = 0.5 * (OwningChart.Coordinates.CenterCanvasWidth - compositePieVisual.Width);
          double pieCanvasCenterY = 0.5 * (OwningChart.Coordinates.CenterCanvasHeight - compositePieVisual.Height);
          compositePieVisual.SetValue(Canvas.LeftProperty, pieCanvasCenterX);
          compositePieVisual.SetValue(Canvas.TopProperty, pieCanvasCenterY);
        }
      }
			else
			{
				// On this path each call creates a fresh main canvas and adds it to the center
				// canvas; shadows go to the chart's ShadowCanvas.
				Canvas mainCanvas = new Canvas();
        Canvas shadowCanvas = new Canvas();
        OwningChart.CenterCanvas.Children.Add(shadowCanvas);
				OwningChart.CenterCanvas.Children.Add(mainCanvas);
      
				// populate main canvas by fetching visuals for all series
				PopulateMainVisual(mainCanvas);

				// populate shadow canvas
				PopulateCanvasByVisualName("Shadow", OwningChart.ShadowCanvas);
			}

			// Annotations are gathered for every chart kind, after the main visuals.
			PopulateCanvasByVisualName("Annotation", OwningChart.DataPointAnnotationCanvas);
		}

		void PopulateMainVisual(Canvas mainCanvas)
		{
			// populate mainCanvas for area visuals.
			PopulateAreas(mainCanvas, true);
			// Area walls of all series are added before any area body, then bars, then the
			// remaining visuals. Later children of a canvas draw over earlier ones at equal
			// ZIndex, so this order sets the layering.
			PopulateAreas(mainCanvas, false);

			// bars need to be sorted, so make them into a separate canvas and sort them in 3D; in 2D, then add them to mainCanvas normally
			Collection<DataPoint> barPoints = new Collection<DataPoint>();
			PopulateBarDataPointCollection(barPoints);
			SortBarsAndPopulateMainVisual(mainCanvas, barPoints);

			// we now have the bars added. Populate the rest
			PopulateMainVisualNonBars(mainCanvas);
		}

    /// <summary>
    /// addingWals picks each area series' "AreaWall" or its "Main" element. Only Area and Area2D
    /// children contribute, and any child that is not a Series is treated as a composite and
    /// searched recursively.
    /// </summary>
    internal void PopulateAreas(Canvas mainCanvas, bool addingWals)
    {
      for (int i = 0; i < SubSeries.Count; i++)
      {
        Series series = SubSeries[i] as Series;
        if (series != null)
        {

          // if areaChart add areas
          if (series.ActualChartKind == ChartKind.Area || series.ActualChartKind == ChartKind.Area2D)
          {
            FrameworkElement visual = series.ObjectModelNode.Visual[addingWals ? "AreaWall" : "Main"] as FrameworkElement;
            if (visual != null)
            {
              mainCanvas.Children.Add(visual);
            }
          }
        }
        else
          (SubSeries[i] as CompositeSeries).PopulateAreas(mainCanvas, addingWals);
      }
    }

    /// <summary>
    /// Populates bar data point collection outside of main canvas
    /// </summary>
    internal override void PopulateBarDataPointCollection(Collection<DataPoint> collection)
    {
      // Children append in list order, and nested composites recurse, so the bars come out in
      // depth-first series order.
      foreach (SeriesBase s in SubSeries)
        s.PopulateBarDataPointCollection(collection);
    }

		/// <summary>
		/// Populates the non-bars into the main canvas
		/// </summary>
		internal override void PopulateMainVisualNonBars(Canvas canvas)
		{
			foreach (SeriesBase s in SubSeries)
				s.PopulateMainVisualNonBars(canvas);
    }

    /// <summary>
    /// Populates the main visuals while separating and collecting bar visuals.
    /// </summary>
    void PopulateMainVisualAndCollectBars(Canvas canvas, Collection<ChartVisual> collection)
		{
			// Splits every leaf point. Points whose builder type derives from
			// DataPointBarVisualBuilder (not the exact type, because IsSubclassOf is used) go
			// whole into collection. For all other points, only the "Main" element is placed on
			// the canvas.
			foreach (SeriesBase s in SubSeries)
			{
				if (s is CompositeSeries)
					(s as CompositeSeries).PopulateMainVisualAndCollectBars(canvas, collection);
				else
				{
					Series series = s as Series;
					for (int i=0; i<series.DataPoints.Count; i++)
					{
						ChartVisual v = series.DataPoints[i].ObjectModelNode.Visual;
						if (series.DataPoints[i].Builder.GetType().IsSubclassOf(typeof(DataPointBarVisualBuilder)))
							collection.Add(v);
						else
							canvas.Children.Add(v["Main"] as FrameworkElement);
					}
				}
			}
		}

		/// <summary>
		/// Sorts the Bars and adds to canvas.
		/// </summary>
		void SortBarsAndPopulateMainVisual(Canvas barCanvas, Collection<DataPoint> barPoints)
		{
			int count = barPoints.Count;
			if (count == 0)
				return;

			// In 3D, the distances are sorted ascending, with index moving along as the companion
			// array, and the nearest bar gets the highest ZIndex. Example: distances 5, 2, 9 sort
			// to 2, 5, 9 with index 1, 0, 2. Bar 1 gets ZIndex 3, bar 0 gets 2 and bar 2 gets 1.
			if (this.CoordinateSystem.Mapping.Is3D)
			{
				// 3d bars require sorting by depth first.
				// -- populate index array.
				int[] index = new int[count];
				double[] distance = new double[count];
				for (int i=0; i<count; i++)
				{
					index[i] = i;
					distance[i] = barPoints[i].DistanceFromViewPoint();
				}

				Array.Sort(distance, index);
					
				for (int i=0; i<count; i++)
				{
					int j = index[i];
					// A bar with no MainVisual is skipped, but it still uses up its ZIndex value.
					if (barPoints[j].MainVisual != null)
					{
						barPoints[j].MainVisual.SetValue(Canvas.ZIndexProperty, count - i);
						barCanvas.Children.Add(barPoints[j].MainVisual);
					}
				}
			}
			else
			{
				// 2d: no need to sort. Just add them.
				for (int i=0; i<count; i++)
				{
					if (barPoints[i].MainVisual != null)
						barCanvas.Children.Add(barPoints[i].MainVisual);
				}
			}
		}

		/// <summary>
		/// Populates the specified visual over the provided canvas
		/// </summary>
		void PopulateCanvasByVisualName(string visualName, Canvas canvas)
		{
			// A missing target canvas makes the whole call a no-op.
			if (canvas == null)
				return;

            foreach (SeriesBase s in SubSeries)
            {
                if (s is CompositeSeries)
                    (s as CompositeSeries).PopulateCanvasByVisualName(visualName, canvas);
                else
                {
                    Series series = s as Series;
                    for (int i = 0; i < series.DataPoints.Count; i++)
                    {
                        ChartVisual v = series.DataPoints[i].ObjectModelNode.Visual;
                        if (v != null)
                        {
                            FrameworkElement el = v[visualName] as FrameworkElement;
                            if (el != null)
                                canvas.Children.Add(el);
                        }
                    }

                    // The series-level element is looked up in this composite's visual under the
                    // child's Id. It is added only when it has no parent yet; the point-level
                    // elements above are added without that check.
                    ChartVisual seriesVisual = ObjectModelNode.Visual[s.Id] as ChartVisual;
                    if (seriesVisual != null)
                    {
                        FrameworkElement el = seriesVisual[visualName] as FrameworkElement;
                        if (el != null && el.Parent == null)
                            canvas.Children.Add(el);
                    }
                }
            }
        }

        /// <summary>
        /// Counts direct children that report a positive count, so a nested composite adds at most
        /// one, however many series it holds.
        /// </summary>
        internal override int NumberOfSeriesSharingXRange()
        {
            int c = 0;
            foreach (SeriesBase s in SubSeries)
                c += (s.NumberOfSeriesSharingXRange() > 0) ? 1 : 0;

            return c;
        }

        internal override ChartCategory GetChartCategory()
        {
            // Categories combine as follows: children reporting Unknown, A, A give A; A followed
            // by B gives Conflicting; all Unknown gives Unknown. Conflicting from any child
            // returns at once.
            ChartCategory cat = ChartCategory.Unknown;
            foreach (SeriesBase s in SubSeries)
            {
                ChartCategory c = s.GetChartCategory();
                if (c == ChartCategory.Conflicting)
                    return ChartCategory.Conflicting;

                if (c != ChartCategory.Unknown)
                {
                    if (cat == ChartCategory.Unknown)
                        cat = c;
                    else if (cat != c)
                        return ChartCategory.Conflicting;
                }
            }

            // if all the subseries were Unknown, cat == ChartCategory.Unknown here; otherwise, cat is the category of the subseries
            return cat;
        }

        internal override void HandleMouseLeftButtonDown(UIElement sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Children get the click in order; the loop stops at the first child that marks it
            // Handled.
            foreach (SeriesBase s in SubSeries)
            {
                s.HandleMouseLeftButtonDown(sender, e);
                if (e.Handled)
                    return;
            }
        }

        internal override void GetActiveObjects(Point position, ref Series activeSeries, ref DataPoint activePoint)
        {
            ChartCategory index = GetChartCategory();

            // Later children are tested first, and the search stops once activeSeries is non-null.
            // If activeSeries is already set on entry, the loop returns after the last child.
            for (int i = SubSeries.Count - 1; i >= 0; i--)
            {
                SeriesBase s = SubSeries[i];
                s.GetActiveObjects(position, ref activeSeries, ref activePoint);
                if (activeSeries != null)
                    return;
            }
        }
        /// <summary>
        /// Checks each series view to see if global y-axis is needed.
        /// </summary>
        internal bool NeedsGlobalYAxis()
        {
            // check if self loaded with axis; none needed the common shared one
            if (this.OwnYAxis != null)
                return false;

            // Now we know that 'this' composite series does not have axis. See if any of the children require axis.
            foreach (SeriesBase s in SubSeries)
            {
                // An own axis on this composite means false for its whole subtree. Otherwise the
                // first leaf without an own axis, found depth-first, makes the result true.
                if (!(s is Series))
                {
                    if ((s as CompositeSeries).NeedsGlobalYAxis())
                        return true;
                }
                else
                {
                    if (s.OwnYAxis == null)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives the depth-first position of s among all leaf series, with offset carrying the
        /// count through nested composites. For children [A, [B, C], D], D gets 3. When s is not
        /// found the result is -1, and offset ends at the number of leaves passed.
        /// </summary>
        internal int SeriesIndex(ref int offset, Series s)
        {
            for (int i = 0; i < SubSeries.Count; i++)
            {
                Series series = SubSeries[i] as Series;
                if (series != null)
                {
                    if (s == series)
                        return offset;
                    else
                        offset++;
                }
                else
                {
                    CompositeSeries compositeSeries = SubSeries[i] as CompositeSeries;
                    int j = compositeSeries.SeriesIndex(ref offset, s);
                    if (j >= 0)
                        return j;
                }
            }
            return -1;
        }

        /// <summary>
        /// Works only when the sole child is a plain Series; otherwise nothing changes. That child
        /// is replaced by one clone per name, with Id set to the name. Each value the parent had
        /// bound is rebound to a path made of the name plus a suffix, for example "North" gets
        /// YValue "NorthYValuePath". Every clone shares the same X path.
        /// </summary>
        internal void CreateDynamicSeries(List<string> seriesNames)
        {
            if (SubSeries.Count != 1)
                return;

            var parentSeries = SubSeries[0] as Series;
            if (parentSeries == null)
                return;

            // Clear raises Reset, which the change handler ignores; each clone added below gets
            // Owner and registration through the Add case.
            SubSeries.Clear();
            int count = 0;
            foreach (var seriesName in seriesNames)
            {
                Series series = parentSeries.Clone();
                series.Id = seriesName;

                // Every clone loses SeriesValue and its binding, whether or not the parent had
                // them.
                series.SeriesValue = null;
                series.SeriesValueBinding = null;

                if (parentSeries.XValueBinding != null)
                {
                    series.XValueBinding = null;
                    series.XValue = "XValuePath";
                }

                if (parentSeries.YValueBinding != null)
                {
                    series.YValueBinding = null;
                    series.YValue = seriesName + "YValuePath";
                }

                if (parentSeries.ZValueBinding != null)
                {
                    series.ZValueBinding = null;
                    series.ZValue = seriesName + "ZValuePath";
                }

                if (parentSeries.ShiftValueBinding != null)
                {
                    series.ShiftValueBinding = null;
                    series.ShiftValue = seriesName + "ShiftValuePath";
                }

                if (parentSeries.ColorValueBinding != null)
                {
                    series.ColorValueBinding = null;
                    series.ColorValue = seriesName + "ColorValuePath";
                }

                if (parentSeries.LabelValueBinding != null)
                {
                    series.LabelValueBinding = null;
                    series.LabelValue = seriesName + "LabelValuePath";
                }

                if (parentSeries.ChartKindValueBinding != null)
                {
                    series.ChartKindValueBinding = null;
                    series.ChartKindValue = seriesName + "ChartKindValuePath";
                }

                if (parentSeries.FromValueBinding != null)
                {
                    series.FromValueBinding = null;
                    series.FromValue = seriesName + "FromValuePath";
                }
                if (parentSeries.ToValueBinding != null)
                {
                    series.ToValueBinding = null;
                    series.ToValue = seriesName + "ToValuePath";
                }

                if (parentSeries.OpenValueBinding != null)
                {
                    series.OpenValueBinding = null;
                    series.OpenValue = seriesName + "OpenValuePath";
                }

                if (parentSeries.LowValueBinding != null)
                {
                    series.LowValueBinding = null;
                    series.LowValue = seriesName + "LowValuePath";
                }

                if (parentSeries.HighValueBinding != null)
                {
                    series.HighValueBinding = null;
                    series.HighValue = seriesName + "HighValuePath";
                }

                if (parentSeries.CloseValueBinding != null)
                {
                    series.CloseValueBinding = null;
                    series.CloseValue = seriesName + "CloseValuePath";
                }

                SubSeries.Add(series);
                count++;
            }
        }

        internal override void PopulateLegendItemCollection(LegendItemCollection itemCollection)
        {
            foreach (var subseries in SubSeries)
                subseries.PopulateLegendItemCollection(itemCollection);
        }

        /// <summary>
        /// Passes the selection to every child, so nested composites reach all their points.
        /// </summary>
        public override void SelectAllPoints(bool select)
        {
            foreach (var subseries in SubSeries)
                subseries.SelectAllPoints(select);
        }

        public void SelectAllSeries(bool select)
        {
            // Selection is set on each leaf series at any depth; the point-level selection is left
            // untouched.
            foreach (var subseries in SubSeries)
                if (subseries is CompositeSeries)
                    (subseries as CompositeSeries).SelectAllSeries(select);
                else
                    (subseries as Series).Selected = select;
        }

        public override ComponentArt.Silverlight.UI.Utils.Animator DefaultAnimator()
        {
            return CompositeSeriesAnimator.GetDefaultAnimator(this);
        }
    }

    public class SeriesCollection : ObservableCollection<SeriesBase>
    {
        /// <summary>
        /// Returns the first series in list order whose Id equals seriesId, or null when none
        /// matches. Only direct members are searched.
        /// </summary>
        public SeriesBase this[string seriesId]
        {
            get
            {
                foreach (SeriesBase s in this)
                    if (s.Id == seriesId)
                        return s;

                return null;
            }
        }
    }
}
