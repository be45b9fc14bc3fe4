/*
 * Lays out a chart's axis-side members as a stacked strip on one side of the plot area.
 * PopulateAndTakePosition picks the side, sets orientation and alignment, places the panel in a
 * parent panel and copies the visible members in a side-dependent order. Each member added is
 * pointed back at this panel and clears the built state. CreateVisual builds every member's visual
 * once the panel has an available size and a default axis. It runs when the panel first gets a
 * size above one pixel each way, or from UpdateVisual. Later UpdateVisual calls rearrange and
 * refresh the existing visuals, and the X/Y offsets are applied as one translation to every child.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting {
    /// <summary>
    /// Content written inside this element in XAML is assigned to Members.
    /// </summary>
    [ContentProperty("Members")]
    public class CoordinateAxisStackPanel : StackPanel, IDisposable {
        /// <summary>
        /// Side of the plot area, defaulting to Bottom; CreateVisual reads it to choose orientation
        /// and SetLength to choose which dimension is fixed.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register(
                "Position",
                typeof(AxisPosition),
                typeof(CoordinateAxisStackPanel),
                new PropertyMetadata(AxisPosition.Bottom, OnPositionChanged));

        /// <summary>
        /// Set once PopulateAndTakePosition has filled the panel so a repeat call returns early;
        /// cleared when Members changes or the root series has no data points.
        /// </summary>
        private bool contentsValid;
        /// <summary>
        /// Translation shared by all children, kept in fields so visuals built later by
        /// CreateVisual receive the same offset.
        /// </summary>
        private double membersXOffset;
        private double membersYOffset;
        private int nSizeChanges;

        /// <summary>
        /// AvailableSize starts Empty, so CreateVisual returns false until it is set; the two
        /// handlers hooked here are the ones Dispose removes.
        /// </summary>
        public CoordinateAxisStackPanel(ChartBase chart) {
            Chart = chart;
            AvailableSize = Size.Empty;
            Members = new AxisChartAreaMembers(chart);
            SizeChanged += CoordinateAxis_SizeChanged;
            Members.CollectionChanged += Members_CollectionChanged;
        }

        internal ChartBase Chart { get; private set; }

        /// <summary>
        /// Setting either offset at once replaces the RenderTransform of every current child,
        /// carrying the other axis's stored offset along.
        /// </summary>
        internal double MembersXOffset {
            get { return membersXOffset; }
            set {
                membersXOffset = value;
                UpdateOffsets();
            }
        }

        internal double MembersYOffset {
            get { return membersYOffset; }
            set {
                membersYOffset = value;
                UpdateOffsets();
            }
        }

        /// <summary>
        /// Overwrites any existing RenderTransform on each child with a fresh translation built
        /// from both stored offsets.
        /// </summary>
        private void UpdateOffsets() {
            foreach (UIElement ae in Children) {
                ae.RenderTransform = new TranslateTransform() { X = membersXOffset, Y = membersYOffset };
            }
        }

        /// <summary>
        /// Only unhooks the constructor's handlers; the children and the panel's place in its
        /// parent stay as they are.
        /// </summary>
        public void Dispose() {
            SizeChanged -= CoordinateAxis_SizeChanged;
            Members.CollectionChanged -= Members_CollectionChanged;
        }

        public AxisAnnotation AxisAnnotation { get; set; }

        /// <summary>
        /// With no data points in the root series the panel is removed from its parent, emptied and
        /// marked stale so a later call rebuilds it. Otherwise it detaches, takes the given side
        /// and refills Members from the supplied collection.
        /// </summary>
        internal void PopulateAndTakePosition(StackPanel parentPanel, AxisPosition position, AxisChartAreaMembers members) {
            if (!Chart.RootSeries.HasDataPoints()) {
                Utils.Detach(this);
                Children.Clear();
                contentsValid = false;
                return;
            }

            if (contentsValid)
                return;
            contentsValid = true;

            Utils.Detach(this);
            Children.Clear();
            Position = position;

            // Left and Top copy members back to front, Right and Bottom in source order; with
            // members A, B, C a Left panel holds C, B, A.
            bool reverseChildren = true;

            // Left and Top are appended to the parent panel while Right and Bottom are inserted at
            // its front. A value outside these four cases leaves orientation, alignment and parent
            // unchanged, and copies in reverse because reverseChildren starts true.
            switch (position) {
                case AxisPosition.Left:
                    Orientation = System.Windows.Controls.Orientation.Vertical;
                    reverseChildren = true;
                    HorizontalAlignment = HorizontalAlignment.Right;
                    VerticalAlignment = VerticalAlignment.Top;
                    if (null != parentPanel)
                        parentPanel.Children.Add(this);
                    break;
                case AxisPosition.Right:
                    Orientation = System.Windows.Controls.Orientation.Vertical;
                    reverseChildren = false;
                    HorizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment = VerticalAlignment.Top;
                    if (null != parentPanel)
                        parentPanel.Children.Insert(0, this);
                    break;
                case AxisPosition.Top:
                    Orientation = System.Windows.Controls.Orientation.Horizontal;
                    reverseChildren = true;
                    HorizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment = VerticalAlignment.Bottom;
                    if (null != parentPanel)
                        parentPanel.Children.Add(this);
                    break;
                case AxisPosition.Bottom:
                    Orientation = System.Windows.Controls.Orientation.Horizontal;
                    reverseChildren = false;
                    HorizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment = VerticalAlignment.Top;
                    if (null != parentPanel)
                        parentPanel.Children.Insert(0, this);
                    break;
            }

            // Each Add below raises CollectionChanged, which attaches the member to this panel and
            // clears VisualCreated so the next CreateVisual rebuilds.
            Members.Clear();

            for (int i = 0; i < members.Count; i++) {
                int index = reverseChildren ? members.Count - 1 - i : i;
                // Hidden members are skipped, so only those visible at population time are
                // stacked.
                if (members[index].Visible) {
                    Members.Add(members[index]);
                }
            }
        }

        /// <summary>
        /// Must be non-empty before CreateVisual will build anything; ActualSize holds the measured
        /// size after the last build or update.
        /// </summary>
        internal Size AvailableSize { get; set; }
        internal Size ActualSize { get; private set; }

        /// <summary>
        /// Any change invalidates both the populated contents and the built visuals; for additions
        /// each new item gets this panel as its AxisStackPanel.
        /// </summary>
        private void Members_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            contentsValid = false;
            VisualCreated = false;
            if (System.Collections.Specialized.NotifyCollectionChangedAction.Add == e.Action) {
                System.Collections.IEnumerator senderList = e.NewItems.GetEnumerator();
                while (senderList.MoveNext())
                    (senderList.Current as AxisChartAreaMember).AxisStackPanel = this;
            }
        }

        /// <summary>
        /// May be given as strings; CreateVisual converts them through TryToConvertMinMax before
        /// building.
        /// </summary>
        public object MinValue { get; set; }
        public object MaxValue { get; set; }
        /// <summary>
        /// Set only by the first SetDefaultAxis call; CreateVisual will not build without it.
        /// </summary>
        internal Axis DefaultAxis { get; set; }

        internal bool VisualCreated { get; private set; }

        public AxisChartAreaMembers Members { get; private set; }

        public AxisPosition Position {
            get { return (AxisPosition)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        private static void OnPositionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            var These = (CoordinateAxisStackPanel)o;
        }

        /// <summary>
        /// Builds only once both dimensions exceed one pixel, so collapsed layout passes do
        /// nothing; after the first success CreateVisual returns immediately.
        /// </summary>
        private void CoordinateAxis_SizeChanged(object sender, SizeChangedEventArgs e) {
            Size newSize = e.NewSize;
            if (newSize.Width > 1) {
                if (e.NewSize.Height > 1) {
                    CreateVisual();
                }
            }
        }

        internal AxisCoordinatesMapping DefaultAxisMapping {
            get {
                if (null != DefaultAxis)
                    return DefaultAxis.AxisMapping;
                return null;
            }
        }

        /// <summary>
        /// Asks each visible AxisCoordinates member to fit its range to annotation values and
        /// collects each axis it reports as changed; other member types are ignored.
        /// </summary>
        internal void AdjustYAxisRangeUsingAnnotationValues(System.Collections.ObjectModel.Collection<Axis> axesCorrected) {
            foreach (var member in Members) {
                if (member.Visible) {
                    var axisCoords = member as AxisCoordinates;
                    if (null != axisCoords) {
                        if (axisCoords.AdjustYAxisRangeUsingAnnotationValues())                                            
                            axesCorrected.Add(axisCoords.Axis);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the visual already exists or Members is empty, false when it cannot
        /// build yet because AvailableSize is empty or DefaultAxis is null. VisualCreated is set
        /// before building, so later calls return at once until Members changes.
        /// </summary>
        internal bool CreateVisual() {
            if (VisualCreated)
                return true;

            if (AvailableSize.IsEmpty)
                return false;

            TryToConvertMinMax();

            if (null == DefaultAxis)
                return false;

            VisualCreated = true;

            // Orientation is derived again from Position, matching the choice made in
            // PopulateAndTakePosition.
            Orientation = (Position == AxisPosition.Top || Position == AxisPosition.Bottom ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical);

            Children.Clear();

            if (0 == Members.Count)
                return true;

            if (null != Chart)
                Chart.TraceEnter("CoordinateAxisStackPanel[" + Position + "].CreateVisual()");

            // For each visible member with an axis mapping, the chart fixes the mapping length,
            // the member builds its visual against this panel, and the visual is detached before
            // being added, since a WPF element can have only one parent. The visual takes this
            // panel's alignment and the current offsets; members without a mapping are traced as
            // 'null'.
            for (int i = 0; i < Members.Count; i++) {
                if (Members[i].Visible) {
                    AxisCoordinatesMapping axisMapping = Members[i].AxisMapping;
                    FrameworkElement visual = null;
                    if (null != axisMapping) {
                        Chart.CoordinatesMapping.AdjustAxisLenght(Members[i].AxisMapping);
                        Members[i].InternalySetChart = Chart;
                        Members[i].CreateVisual(this);
                        visual = Members[i].Visual;
                        Utils.Detach(visual);
                        Children.Add(visual);
                        visual.HorizontalAlignment = HorizontalAlignment;
                        visual.VerticalAlignment = VerticalAlignment;
                        visual.RenderTransform = new TranslateTransform() {X = membersXOffset, Y = membersYOffset};
                    }
                    Chart.Trace("   Member[" + i + "] Type '" + Members[i].GetType().Name + "' - Created visual '" + (null == visual ? "null" : visual.GetType().Name) + "'");
                }
            }

            if (null != Chart)
                Chart.TraceExit("CoordinateAxisStackPanel[" + Position + "].CreateVisual(): Children.Count = " + Children.Count);

            GetActualSize();

            return true;
        }

        /// <summary>
        /// Before the first build this just calls CreateVisual. Afterwards it removes every
        /// non-scroll-bar visual, then re-adds and refreshes the visible ones; scroll-bar visuals
        /// stay in place and are only updated.
        /// </summary>
        internal void UpdateVisual() {
            if (null != Chart)
                Chart.TraceEnter("CoordinateAxisStackPanel[" + Position + "].UpdateVisual() Count=" + Members.Count);

            if (!VisualCreated) {
                CreateVisual();
            } else {
                // Each AxisScrollBar overwrites this, so it ends as the index of the last one in
                // Members, or -1 when there is none.
                int indexOfFirstScrollBar = -1;

                for (int i = 0; i < Members.Count; i++) {
                    if (Members[i] is AxisScrollBar) {
                        indexOfFirstScrollBar = i;
                    } else {
                        FrameworkElement visual = Members[i].Visual;
                        if (null != visual) {
                            Children.Remove(visual);
                        }

                    }
                }

                for (int i = 0; i < Members.Count; i++) {
                    if (Members[i].Visible) {
                        var axisMapping = Members[i].AxisMapping;
                        if (null != axisMapping) {
                            Chart.CoordinatesMapping.AdjustAxisLenght(axisMapping);

                            if (!(Members[i] is AxisScrollBar)) {
                                FrameworkElement visual = Members[i].Visual;
                                if (!object.Equals(visual.Parent, this)) {
                                    if(null != visual.Parent )
                                        Utils.Detach(visual);
                                    // Members before that index are inserted at their own index,
                                    // clamped to the child count, so they precede the scroll-bar
                                    // visuals that stayed; later ones are appended. With Members
                                    // [A, Scroll, B] the index is 1, A goes to 0 ahead of the
                                    // scroll bar, and B is appended after it.
                                    if(i < indexOfFirstScrollBar)
                                        Children.Insert(Math.Min(i, Children.Count), visual);
                                    else
                                        Children.Add(visual);                                    
                                }
                                Members[i].UpdateVisual();

                                // The first AxisCoordinates member reached supplies the default
                                // axis's annotation while the axis has none.
                                if (Members[i] is AxisCoordinates && null != DefaultAxis && null == DefaultAxis.ActualAnnotation)
                                    DefaultAxis.ActualAnnotation = (Members[i] as AxisCoordinates).ActualAxisAnnotation;
                            } else {
                                Members[i].UpdateVisual();
                            }
                        }
                        Chart.Trace("   Member[" + i + "] Type '" + Members[i].GetType().Name + "'");
                    }
                }

                GetActualSize();
            }

            if (null != Chart)
                Chart.TraceExit("CoordinateAxisStackPanel[" + Position + "].UpdateVisual(): Children.Count = " + Children.Count);
        }

        /// <summary>
        /// UpdateLayout forces a synchronous measure and arrange so ActualWidth and ActualHeight
        /// include the children just added.
        /// </summary>
        private void GetActualSize() {
            UpdateLayout();
            ActualSize = new Size(ActualWidth, ActualHeight);

            Chart.Trace("CoordinateAxisStackPanel Actual Size [" + Position + "] = " + ActualSize);
        }

        /// <summary>
        /// Converts string bounds to double, or to DateTime if that fails. An unconvertible
        /// MinValue returns early, so MaxValue is then left unconverted. A non-string MinValue is
        /// left as it is and MaxValue is still converted.
        /// </summary>
        private void TryToConvertMinMax() {
            // The invariant culture is used, so "1.5" parses as 1.5 under any UI culture, and a
            // double is tried before a DateTime, so "12" becomes the number 12.
            if (null != MinValue && MinValue is string) {
                try {
                    double min = Convert.ToDouble(MinValue, CultureInfo.InvariantCulture);
                    MinValue = min;
                } catch {
                    try {
                        DateTime dateMin = Convert.ToDateTime(MinValue, CultureInfo.InvariantCulture);
                        MinValue = dateMin;
                    } catch {
                        return;
                    }
                }
            }

            if (null != MaxValue) {
                if (MaxValue is string) {
                    try {
                        double max = Convert.ToDouble(MaxValue, CultureInfo.InvariantCulture);
                        MaxValue = max;
                    } catch {
                        try {
                            DateTime dateMax = Convert.ToDateTime(MaxValue, CultureInfo.InvariantCulture);
                            MaxValue = dateMax;
                        } catch {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first axis given is kept; later calls are ignored.
        /// </summary>
        internal void SetDefaultAxis(Axis axis) {
            if (null == DefaultAxis)
                DefaultAxis = axis;
        }

        /// <summary>
        /// Fixes the length along the axis to the main area and sets the other dimension to NaN so
        /// it sizes to content; for an 800x400 area a Left panel gets Height 400 and automatic
        /// Width.
        /// </summary>
        internal void SetLength(double mainAreaWidth, double mainAreaHeight) {
            if (Position == AxisPosition.Bottom || Position == AxisPosition.Top) {
                Width = mainAreaWidth;
                Height = double.NaN;
            } else {
                Height = mainAreaHeight;
                Width = double.NaN;
            }
        }
    }
}
