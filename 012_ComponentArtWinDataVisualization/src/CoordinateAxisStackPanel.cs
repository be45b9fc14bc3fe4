/*
 * Holds the axis elements for one side of a chart's plot area in a StackPanel and builds their
 * visuals. PopulateAndTakePosition first copies the visible members for a side, in the order that
 * side needs, and places the panel in its parent. CreateVisual then builds each member's visual
 * and adds it as a child. It runs only after AvailableSize and a default axis are set, and it also
 * runs when the panel first gets a real size. UpdateVisual later refreshes the members in place.
 * The Members collection, the VisualCreated flag and the contentsValid flag link these steps. Any
 * change to Members clears both flags. XValuesStrip is one such member: it passes its settings and
 * the X axis range to a ValuesStrip control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Elements declared in XAML inside this panel go into Members, not into Children. Children
    /// holds only the visuals that CreateVisual and UpdateVisual build from those members.
    /// Implements IDisposable so the two event subscriptions made in the constructor can be
    /// removed.
    /// </summary>
    [ContentProperty("Members")]
    public class CoordinateAxisStackPanel : StackPanel, IDisposable
    {
        #region Fields
        /// <summary>
        /// Set to true once PopulateAndTakePosition has laid out the panel, so a later call returns
        /// early. Set back to false when the chart has no data points or when Members changes.
        /// </summary>
        private bool contentsValid;       
        /// <summary>
        /// Horizontal shift applied through RenderTransform by UpdateOffsets; see MembersXOffset.
        /// </summary>
        private double membersXOffset;
        private double membersYOffset;
        /// <summary>
        /// Elements queued by InsertMember until the single dispatcher callback that
        /// DoInsertElements runs adds them to Children.
        /// </summary>
        private Collection<FrameworkElement> elementsToInsert = new Collection<FrameworkElement>(); 
        private int nSizeChanges;
        #endregion

        #region constructor and image/xy offsets
        public CoordinateAxisStackPanel(ChartBase chart)
        {
            Chart = chart;
            // Size.Empty makes CreateVisual return false until the owner assigns a real
            // AvailableSize, so no visual is built before the plot area has been measured.
            AvailableSize = Size.Empty;
            Members = new AxisChartAreaMembers(chart);
            // A resize to a real size (both sides over one pixel) triggers CreateVisual. See
            // CoordinateAxis_SizeChanged.
            this.SizeChanged += new SizeChangedEventHandler(CoordinateAxis_SizeChanged);
            // Every change to Members clears VisualCreated and contentsValid, so the next
            // CreateVisual or PopulateAndTakePosition call rebuilds from scratch.
            Members.CollectionChanged += new NotifyCollectionChangedEventHandler(Members_CollectionChanged);
        }

        internal ChartBase Chart { get; private set; }

        /// <summary>
        /// Setting this moves the whole panel sideways by the given amount without a new layout
        /// pass.
        /// </summary>
        internal double MembersXOffset
        {
            get { return membersXOffset; }
            set
            {
                membersXOffset = value;
                UpdateOffsets();
            }
        }

        internal double MembersYOffset
        {
            get { return membersYOffset; }
            set
            {
                membersYOffset = value;
                UpdateOffsets();
            }
        }

        /// <summary>
        /// A RenderTransform moves the panel only at render time. WPF does not include it in
        /// measure or arrange, so ActualSize and the parent's layout stay unchanged. Both offsets
        /// are rebuilt together on every set.
        /// </summary>
        private void UpdateOffsets()
        {
            RenderTransform = new TranslateTransform() { X = membersXOffset, Y = membersYOffset };
        }


        #endregion

        #region public API

        public void Dispose()
        {   
            // Removing with a newly built delegate still detaches the handler, because .NET
            // delegates are equal when their target and method match.
            this.SizeChanged -= new SizeChangedEventHandler(CoordinateAxis_SizeChanged);            
            Members.CollectionChanged -= new NotifyCollectionChangedEventHandler(Members_CollectionChanged);
        }

        public AxisAnnotation AxisAnnotation { get; set; }

        #endregion

        #region Internal used for chart and layout members
        
        // invoked when chart loads a chart data source ...
        internal  void PopulateAndTakePosition(StackPanel parentPanel, AxisPosition position, AxisChartAreaMembers members)
        {
            // Without data points the panel takes itself out of the parent and clears its
            // children. It also clears contentsValid, so the next call with data rebuilds it.
            if (!Chart.RootSeries.HasDataPoints())
            {
                parentPanel.Children.Remove(this);
                Utils.Detach(this);
                this.Children.Clear(); 
                this.contentsValid = false;
                return;
            }
            // don't build members if they are already valid
            if (this.contentsValid)
            {
                return;          
            }
            this.contentsValid = true;
            // Removed and detached before being added again, so the branch below can put the panel
            // at the start or end of the parent without adding it twice.
            parentPanel.Children.Remove(this);
            Utils.Detach(this);
            this.Children.Clear();
            Position = position;
            // The Left and Top branches set this to true, so the members are copied last to first.
            // The Right and Bottom branches keep the given order.
            bool reveresOrderReq = true;
            switch (position)
            {
                // On the left the panel is appended after the plot in the parent and aligned
                // right, so it sits against the plot's left edge. Its members stack vertically.
                case AxisPosition.Left:
                    Orientation = System.Windows.Controls.Orientation.Vertical;
                    reveresOrderReq = true;
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right; // stick it to the right
                    VerticalAlignment = System.Windows.VerticalAlignment.Top; // top of chart area                    
                    if (parentPanel != null)
                        parentPanel.Children.Add(this);
                    break;

                // On the right the panel is inserted at index 0 and aligned left. This keeps its
                // children at the left edge, next to the plot.
                case AxisPosition.Right:
                    Orientation = System.Windows.Controls.Orientation.Vertical;
                    reveresOrderReq = false;
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left; // stick it to the left
                    VerticalAlignment = System.Windows.VerticalAlignment.Top; // top of chart area                    
                    if (parentPanel != null)
                        parentPanel.Children.Insert(0, this);
                    break;

                case AxisPosition.Top:
                    Orientation = System.Windows.Controls.Orientation.Horizontal;
                    reveresOrderReq = true;
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left; // stick it to the left
                    VerticalAlignment = System.Windows.VerticalAlignment.Bottom; // bottom of chart area                    
                    if (parentPanel != null)
                        parentPanel.Children.Add(this);
                    break;

                // The Bottom and Right branches insert at index 0, while Left and Top append with
                // Add. The parent's orientation decides where that places the panel in relation to
                // the plot.
                case AxisPosition.Bottom:
                    Orientation = System.Windows.Controls.Orientation.Horizontal;
                    reveresOrderReq = false;
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left; // stick it to the left
                    VerticalAlignment = System.Windows.VerticalAlignment.Top; // top of chart area                    
                    if (parentPanel != null)
                        parentPanel.Children.Insert(0, this);
                    break;
            }

            // copy
            Members.Clear();
            // Only visible members are copied. Example for Left with members [A, B, C]: i = 0
            // takes idx 2, so Members becomes C, B, A. For Bottom the order stays A, B, C.
            for (int i = 0; i < members.Count; i++)
            {                
                int idx = reveresOrderReq ? (members.Count - 1 - i): i;
                if (members[idx].Visible)
                    Members.Add(members[idx]);
            }
        }
        #endregion

        #region Internal Properties
        /// <summary>
        /// AvailableSize allowed to visual as a whole (this ste externally, and not a public API)     
        /// </summary>
        internal Size AvailableSize { get; set; }

        /// <summary>
        /// Actual size occupied by the axis visual (Set internally here, and not a public API)     
        /// </summary>
        internal Size ActualSize { get; private set; }

        
        #endregion

        #region Member items handling
        // detect member change and flush content for redo when we have a new member in this coordinate axis panel
        private void Members_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clearing VisualCreated makes the next CreateVisual call rebuild instead of returning
            // early, and UpdateVisual calls CreateVisual instead of refreshing.
            contentsValid = false;
            VisualCreated = false;
            // Only Add events give the new members a back-reference to this panel. Remove, Replace
            // and Reset events only clear the two flags.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                System.Collections.IEnumerator itms = e.NewItems.GetEnumerator();               
                while (itms.MoveNext())
                {
                    AxisChartAreaMember member = itms.Current as AxisChartAreaMember;
                    member.AxisStackPanel = this;
                }
            }
        }
        #endregion

        #region internal properties
        /// <summary>
        /// May hold a string set from XAML. TryToConvertMinMax turns such a string into a double or
        /// a DateTime when CreateVisual runs.
        /// </summary>
        public object MinValue { get; set; }
        public object MaxValue { get; set; }

        /// <summary>
        /// Return the default axis if defined (via value axis member or via min/max set on cooordinate panel
        /// </summary>
        internal Axis DefaultAxis { get; set; }

        /// <summary>
        /// True from the point CreateVisual gets past its preconditions. Later calls return early
        /// until Members changes.
        /// </summary>
        internal bool VisualCreated { get; private set;}
        #endregion

        #region public properties
        public AxisChartAreaMembers Members { get; private set; }

        public AxisPosition Position
        {
            get { return (AxisPosition)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Position.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(AxisPosition), typeof(CoordinateAxisStackPanel),
            new PropertyMetadata(AxisPosition.Bottom, OnPositionChanged));

        private static void OnPositionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateAxisStackPanel item = (CoordinateAxisStackPanel)o;
        }
        #endregion

        /// <summary>
        /// Sizes of one pixel or less are ignored, so zero-sized layout passes (for example 0 x 0
        /// before the panel is arranged) do not start a build.
        /// </summary>
        private void CoordinateAxis_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size size = e.NewSize;
            if (size.Width > 1)
            {
                if (e.NewSize.Height > 1)                
                    CreateVisual();                
            }
        }

        // in specific visaul cases we can layout axis annotation + values.
        internal AxisCoordinatesMapping DefaultAxisMapping
        {
            get
            {
                // Null whenever no default axis is set.
                return DefaultAxis == null ? null : DefaultAxis.AxisMapping;
            }
        }
        
        #region Single time and Linked time frame code for value strip     

        /// <summary>
        /// Get help to corect min/max if we have a stip that extends beyond value on axis (and Not linked) - get ernernal layout data
        /// </summary>
        internal void AdjustYAxisRangeUsingAnnotationValues(Collection<Axis> axesCorrected)
        {
            // Only visible AxisCoordinates members take part. A member's axis is appended to the
            // caller's collection when its own adjustment reports true. If two members share an
            // axis, that axis appears twice. Other member types are skipped.
            foreach (AxisChartAreaMember a in Members)
            {
                if (a.Visible)
                {
                    AxisCoordinates s = a as AxisCoordinates; // get help correcting AMXIS REANGE                 
                    if ( s != null && s.AdjustYAxisRangeUsingAnnotationValues())
                    {
                        axesCorrected.Add(s.Axis);
                    }
                }
            }
        }
                            
        #endregion

     
        #region Visual Creation

        
        /// <summary>
        /// Returns true when the visual exists or was built, including when Members is empty.
        /// Returns false when AvailableSize is empty or no default axis is known. Failures are
        /// rethrown as ExceptionWithContext with this panel's properties and the element being
        /// processed.
        /// </summary>
        internal bool CreateVisual()
        {
            FrameworkElement member = null;
            try
            {
                if (VisualCreated)
                {
                    return true;
                }
                if (AvailableSize.IsEmpty )
                {
                    return false;
                }
                    
                // For Axis we only try to convert on here as we have to map the axis to a known facet via value to fit underlying dimensions
                TryToConvertMinMax();

                if (DefaultAxis == null)
                    return false;

                // The flag is set before the members are built, so a nested call (for example
                // through SizeChanged during UpdateLayout) returns at once.
                VisualCreated = true;

                // Configure coord parameters
                Orientation = (Position == AxisPosition.Bottom || Position == AxisPosition.Top) ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical;    
                if (Members.Count == 0)
                    return true;

                // debug
                if (Chart != null)
                    Chart.TraceEnter("CoordinateAxisStackPanel["+Position+"].CreateVisual()");

                // prepare the  Scroll Bar
                int scrollBarIdx = -1, i;               
                // This branch runs only when there is one child per member, as after an earlier
                // full build. A scroll bar whose visual has content is kept and its index is
                // recorded. The other members' visuals are taken out so they can be rebuilt.
                if (this.Children.Count == Members.Count)
                {
                    for (i = 0; i < Members.Count; i++)
                    {
                        if (Members[i].Visual != null)
                        {   // is it a scrool bar, else get to mapping                    
                            if (Members[i] is AxisScrollBar && Members[i].Visual.Children.Count > 0)                        
                            {
                                scrollBarIdx = i;
                            }
                            else if (this.Children.Contains(Members[i].Visual))
                            {
                                this.Children.Remove(Members[i].Visual);
                            }
                        }
                    }
                }

                Collection<FrameworkElement> inserted = new Collection<FrameworkElement>();
                for (i = 0; i < Members.Count; i++)
                {   // create helpers and work on vosual                                                       
                    if (Members[i].Visible )
                    {
                        AxisCoordinatesMapping mapping = Members[i].AxisMapping;
                        if (mapping != null)                        
                        {
                            // A scroll bar that was kept is not rebuilt. Its index still decides
                            // where the other members are placed below.
                            if (i == scrollBarIdx)
                            {
                                inserted.Add(Members[i].Visual);
                                continue;
                            }
                            // Sizes the member's axis mapping to the chart's current coordinates
                            // before the member builds, so its ticks and labels match the plot
                            // length.
                            Chart.CoordinatesMapping.AdjustAxisLenght(Members[i].AxisMapping);

                            // create visual 
                            Members[i].InternalySetChart = Chart;
                            
                            Members[i].CreateVisual(this);
                            member = Members[i].Visual;
                            if (!(Members[i] is AxisScrollBar))   
                            {
                                // Non-scroll-bar members get a new empty Grid as their Visual. The
                                // one they just built is detached so this panel can own it as a
                                // child. A scroll bar keeps its visual.
                                Members[i].Visual = new Grid();
                                Utils.Detach(member);                                
                            }
                            member.HorizontalAlignment = this.HorizontalAlignment;
                            member.VerticalAlignment = this.VerticalAlignment;

                            // The visual is added only if it has no parent, so an element that is
                            // still attached elsewhere is never added twice. An add that fails is
                            // rethrown with the child and its current visual parent for context.
                            if (!this.Children.Contains(member) && member.Parent == null)
                            {                                
                                try
                                {
                                    // When scrollBarIdx is -1 every member is appended. Example
                                    // with Members [coords, scroll bar, strip] and scrollBarIdx 1:
                                    // coords is inserted at Count - 1, before the scroll bar
                                    // child, and the strip (i = 2) is appended after it.
                                    if (i >= scrollBarIdx)
                                        this.Children.Add(member); // scroll bar at bottom
                                    else
                                        this.Children.Insert(this.Children.Count - 1, member); // scroll bar bt userd above everything on axis base
                                    inserted.Add(member);
                                }
                                catch (Exception ee)
                                {
                                    throw new ExceptionWithContext("Cannot add child", ee, this, "Child Involved", member, "Parent from visual tree", VisualTreeHelper.GetParent(member));
                                }
                            }
                        }
                        Chart.Trace("   Member[" + i + "] Type '" + Members[i].GetType().Name + "' - Created visual '" + (member == null ? "null" : member.GetType().Name) + "'");
                    }
                }
                if (Chart != null)
                    Chart.TraceExit("CoordinateAxisStackPanel["+Position+"].CreateVisual(): Children.Count = " + this.Children.Count);

                // last minute dirt?
                Collection<UIElement> garbage = new Collection<UIElement>();
                // Any child not added in this pass is removed. Children then hold only what this
                // build produced.
                foreach (UIElement item in this.Children)
                {
                    if (!inserted.Contains(item as FrameworkElement))
                    {
                        garbage.Add(item);
                    }
                }
                foreach (var item in garbage)
                {
                    this.Children.Remove(item);
                }

                // Update actual size
                GetActualSize();

                return true;
            }
            catch (Exception ex)
            {
                Exception inner = ex.InnerException;
                throw new ExceptionWithContext("Coordinate stack panel 'CreateVisual()' failed", ex, ObjectViewBuilder.ViewProperties(this, this.GetType()), "Framewotk Element", member);
            }
        }

        /// <summary>
        /// The first queued element schedules one DoInsertElements call on the dispatcher. Later
        /// calls before it runs only add to the queue, so a batch is inserted in one go, in call
        /// order.
        /// </summary>
        private void InsertMember(FrameworkElement member)
        {
            Utils.Detach(member);
            if (elementsToInsert.Count == 0)
            {                
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DoInsertElements();
                    }));
            }                
            elementsToInsert.Add(member);            
        }

        private void DoInsertElements()
        {
            // Each element is added on its own, and a failure on one does not stop the rest. The
            // queue is cleared afterwards so the next InsertMember schedules a new callback.
            foreach(var item in elementsToInsert)
            {
                try
                {
                    this.Children.Add(item);
                }
                catch
                {

                }
            }
            elementsToInsert.Clear();
        }
        #endregion


        #region Update code

        /// <summary>
        /// Before the first build this does the same as CreateVisual. After that it keeps the
        /// existing children and refreshes each member. The scroll bar child stays in place, and
        /// the other children are removed and added back after their members update.
        /// </summary>
        internal void UpdateVisual()
        {
            // debug
            if (Chart != null)
                Chart.TraceEnter("CoordinateAxisStackPanel[" + Position + "].UpdateVisual() Count=" + Members.Count);

            // if we are not yet created, just call create
            if (!VisualCreated)
            {
                CreateVisual();
            }
            else
            {
                // prepare the  Scroll Bar
                int scrollBarIdx = -1;            
                Collection<UIElement> todelete = new Collection<UIElement>();
                // Every child that is not a scroll bar member's visual is marked for removal, and
                // the last scroll bar index found is kept for placement.
                for (int i = 0; i < Members.Count; i++)
                {   // is it a scrool bar, else get to mapping                    
                    if (Members[i] is AxisScrollBar)
                    {
                        scrollBarIdx = i;
                    }
                }
                foreach (UIElement child in this.Children)
                    if (!IsScrollBarVisual(child))
                        todelete.Add(child);
                foreach (UIElement item in todelete)            
                    this.Children.Remove(item);



                for (int i = 0; i < Members.Count; i++)
                {   
                    if (Members[i].Visible)
                    {
                        AxisCoordinatesMapping mapping = Members[i].AxisMapping;
                        if (mapping != null)
                        {
                            Chart.CoordinatesMapping.AdjustAxisLenght(mapping);

                            // update a member visual, injsert back if null (we deleted it)
                            FrameworkElement member;
                            bool isScrollBar = Members[i] is AxisScrollBar;
                        
                                if (!isScrollBar)
                                {
                                    member = Members[i].Visual;
                                    // A visual whose parent is not this panel is detached from its
                                    // old parent. Members before the scroll bar go back at their
                                    // own index; the rest are appended at the end.
                                    if (!Object.Equals(member.Parent, this))
                                    {   // parent to this if required
                                        if (member.Parent != null)
                                            Utils.Detach(member);
                                        if (i < scrollBarIdx)
                                            this.Children.Insert(Math.Min(i, this.Children.Count), member);
                                        else
                                            this.Children.Add((UIElement)member);
                                    }
                                    // update visual into our parent
                                    Members[i].UpdateVisual();
                                
                                    // If the member's UpdateVisual swapped in a new visual, that
                                    // one is added too, using the same before-or-after-scroll-bar
                                    // rule.
                                    var newTarget = Members[i].Visual; // new target may be created
                                    if (newTarget != member)
                                    {
                                        member = newTarget;
                                        if (i < scrollBarIdx)
                                            this.Children.Insert(Math.Min(i, this.Children.Count), member);
                                        else
                                            this.Children.Add(member);
                                    }
                                    member.HorizontalAlignment = this.HorizontalAlignment;
                                    // The first AxisCoordinates member that has an annotation
                                    // gives it to the default axis. Later members do not replace
                                    // it.
                                    if (Members[i] is AxisCoordinates && DefaultAxis != null && DefaultAxis.ActualAnnotation == null)
                                    {                                                            
                                        DefaultAxis.ActualAnnotation = (Members[i] as AxisCoordinates).ActualAxisAnnotation;
                                    }
                                }
                                else
                                {
                                    // The scroll bar is refreshed in place because it was never
                                    // removed above.
                                    Members[i].UpdateVisual();
                                    // scroll bar is not in visaul tree
                                }
                        

                        }
                        Chart.Trace("   Member["+i+"] Type '"+Members[i].GetType().Name+"'");
                    }
                }

                // Update actual size
                GetActualSize();
            }

            // debug
            if (Chart != null)
                Chart.TraceExit("CoordinateAxisStackPanel[" + Position + "].UpdateVisual(): Children.Count = " + this.Children.Count);


        }  
        
        
        #endregion

        private bool IsScrollBarVisual(UIElement child)
        {
            for (int i = 0; i < Members.Count; i++)
                if (Members[i] is AxisScrollBar && Object.ReferenceEquals(Members[i].Visual, child))
                    return true;
            return false;
        }

        /// <summary>
        /// UpdateLayout runs measure and arrange at once, so ActualWidth and ActualHeight already
        /// include the new children when they are read.
        /// </summary>
        private void GetActualSize()
        {
            // Update actual size
            UpdateLayout();
            ActualSize = new Size(this.ActualWidth, this.ActualHeight);

            // debug
            Chart.Trace("CoordinateAxisStackPanel Actual Size [" + Position + "] = " + ActualSize );
        }

        /// <summary>
        /// Only string values are converted. Each is tried as a double, then as a DateTime, both
        /// using the invariant culture. Example: "12.5" becomes the double 12.5, and "abc" fails both
        /// and stays a string. MaxValue is looked at unless MinValue is a string that fails both.
        /// </summary>
        private void TryToConvertMinMax()
        { 
            // is double
            if (MinValue != null && MinValue is string)
            {
                try
                {
                    double d = Convert.ToDouble(MinValue, CultureInfo.InvariantCulture);
                    MinValue = d;
                }
                catch
                {
                    try
                    {
                        DateTime dt = Convert.ToDateTime(MinValue, CultureInfo.InvariantCulture);
                        MinValue = dt;
                    }
                    catch
                    {   return;
                    }
                }
            }
            if (MaxValue != null && MaxValue is string)
            {
                try
                {
                    double d = Convert.ToDouble(MaxValue, CultureInfo.InvariantCulture);
                    MaxValue = d;
                }
                catch
                {
                    try
                    {
                        DateTime dt = Convert.ToDateTime(MaxValue, CultureInfo.InvariantCulture);
                        MaxValue = dt;
                    }
                    catch
                    {   return;
                    }
                }                   
            }
        }

        /// <summary>
        /// The first non-null axis passed in is kept, and later calls leave it unchanged.
        /// </summary>
        internal void SetDefaultAxis(Axis axis)
        {   
            if (DefaultAxis == null)
                DefaultAxis = axis;
        }

        /// <summary>
        /// A horizontal axis takes the plot width and sizes its own height; a vertical axis does
        /// the opposite. Example: Bottom with a 400 x 300 plot gives Width 400 and Height NaN,
        /// which WPF treats as auto.
        /// </summary>
        internal void SetLength(double mainAreaWidth, double mainAreaHeight)
        {
            if (Position == AxisPosition.Bottom || Position == AxisPosition.Top)
            {   // top or right
                Width = mainAreaWidth;
                Height = double.NaN;
            }
            else
            {
                Height = mainAreaHeight;
                Width = double.NaN;
            }
        }
    }

    /// <summary>
    /// An axis member that shows data-bound cells along the X axis. Its properties are copied to a
    /// new ValuesStrip control each time it builds. Only a DataSource change asks the chart to
    /// redraw.
    /// </summary>
    public class XValuesStrip : AxisChartAreaMember
    {
        #region constructor

        public XValuesStrip()
        {
        }

        #endregion

        #region dependency properties


        // controls where the value comes from
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Value.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(String), typeof(XValuesStrip),
            new PropertyMetadata(null, OnValueChanged));

        /// <summary>
        /// Like the other change callbacks here, except DataSource's, this one takes no action. New
        /// values reach the strip control only when BuildVisual runs again.
        /// </summary>
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XValuesStrip item = (XValuesStrip)o;            
        }
        


        public string Target
        {
            get { return (string)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Target.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(String), typeof(XValuesStrip),
            new PropertyMetadata(null, OnTargetChanged));

        private static void OnTargetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XValuesStrip item = (XValuesStrip)o;
        }
        



        public string Background
        {
            get { return (string)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Background.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(String), typeof(XValuesStrip),
            new PropertyMetadata(null, OnBackgroundChanged));

        private static void OnBackgroundChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XValuesStrip item = (XValuesStrip)o;
        }
        





        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        // Using a DependencyProperty as the backing store for FormatString.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof(String), typeof(XValuesStrip),
            new PropertyMetadata(null, OnFormatStringChanged));

        private static void OnFormatStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XValuesStrip item = (XValuesStrip)o;
        }





        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CellTemplate.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(XValuesStrip),
            new PropertyMetadata(null, OnCellTemplateChanged));

        private static void OnCellTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XValuesStrip item = (XValuesStrip)o;
        }




        public Object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DataSource.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(Object), typeof(XValuesStrip),
            new PropertyMetadata(null, OnDataSourceChanged));

        /// <summary>
        /// A new data source invalidates the whole chart visual so the strip is rebuilt with the
        /// new cells. Nothing happens while the strip has no chart.
        /// </summary>
        private static void OnDataSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XValuesStrip strp = (XValuesStrip)o;
            if (strp.Chart != null)
                strp.Chart.InvalidateChartVisual("XValueStrip data source");
        }
        


        public TimeUnit TimeUnit
        {
            get { return (TimeUnit)GetValue(TimeUnitProperty); }
            set { SetValue(TimeUnitProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TimeUnit.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimeUnitProperty =
            DependencyProperty.Register("TimeUnit", typeof(TimeUnit), typeof(XValuesStrip),
            new PropertyMetadata(TimeUnit.Millisecond, OnTimeUnitChanged));

        private static void OnTimeUnitChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XValuesStrip item = (XValuesStrip)o;
        }
        

        // Using a DependencyProperty as the backing store for ValueKind.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueKindProperty =
            DependencyProperty.Register("ValueKind", typeof(StripValueKind), typeof(XValuesStrip),
            new PropertyMetadata(StripValueKind.Value, OnValueKindChanged));
        public StripValueKind ValueKind
        {
            get { return (StripValueKind )GetValue(ValueKindProperty); }
            set { SetValue(ValueKindProperty, value); }
        }
     
        private static void OnValueKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XValuesStrip item = (XValuesStrip)o;
        }

        public string X0Path
        {
            get { return (string)GetValue(X0PathProperty); }
            set { SetValue(X0PathProperty, value); }
        }

        // Using a DependencyProperty as the backing store for X0Path.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty X0PathProperty =
            DependencyProperty.Register("X0Path", typeof(String), typeof(XValuesStrip),
            new PropertyMetadata(null, OnX0PathChanged));

        private static void OnX0PathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XValuesStrip item = (XValuesStrip)o;
        }



        public string X1Path
        {
            get { return (string)GetValue(X1PathProperty); }
            set { SetValue(X1PathProperty, value); }
        }

        // Using a DependencyProperty as the backing store for X1Path.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty X1PathProperty =
            DependencyProperty.Register("X1Path", typeof(String), typeof(XValuesStrip),
            new PropertyMetadata(null, OnX1PathChanged));

        private static void OnX1PathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XValuesStrip item = (XValuesStrip)o;
        }







        #endregion

        /// <summary>
        /// Builds only when the context is a CoordinateAxisStackPanel. That context is also kept as
        /// AxisStackPanel.
        /// </summary>
        public override void CreateVisual(object context)
        {
            AxisStackPanel = context as CoordinateAxisStackPanel;
            if (AxisStackPanel != null)
            {
                BuildVisual();
            }
        }

        /// <summary>
        /// Each build clears Visual and adds a fresh ValuesStrip, so only the newest control is
        /// shown. The chart is treated as an XYChart, and its X axis mapping supplies the range.
        /// </summary>
        internal override void BuildVisual()
        {
            // Get a values strip custom control and pass in key values to put on it
            ValuesStrip valuesStrip = new ValuesStrip();
            valuesStrip.AxisMapping = (Chart as ComponentArt.Win.DataVisualization.Charting.XYChart).XAxis.AxisMapping;
            this.Visual.Children.Clear();
            this.Visual.Children.Add(valuesStrip);

            valuesStrip.Value = this.Value;
            valuesStrip.Target = this.Target;
            valuesStrip.BackgroundPath = this.Background;
            valuesStrip.FormatString = this.FormatString;
            valuesStrip.CellTemplate = this.CellTemplate;

            valuesStrip.X0Path = this.X0Path;
            valuesStrip.X1Path = this.X1Path;

            DataDimension dim = (Chart as ComponentArt.Win.DataVisualization.Charting.XYChart).XAxis.AxisMapping.Dimension;
            // The X axis's current logical minimum and maximum are converted to underlying data
            // values. This gives the range of cells the strip should cover.
            valuesStrip.XStart = dim.Logical2UnderlyingDimension((Chart as ComponentArt.Win.DataVisualization.Charting.XYChart).XAxis.AxisMapping.ActualLogicalMinValue);
            valuesStrip.XEnd = dim.Logical2UnderlyingDimension((Chart as ComponentArt.Win.DataVisualization.Charting.XYChart).XAxis.AxisMapping.ActualLogicalMaxValue);
            // The width comes from this member's own axis mapping, which gives the axis length set
            // through AdjustAxisLenght.
            valuesStrip.Width = this.Axis.AxisMapping.TargetLength;
            // The member's height is passed on only when it is known and no more than 50. Example:
            // 30 gives the strip Height 30, while 80 or NaN leaves the strip's height unset.
            if (!Double.IsNaN(ActualHeight) && ActualHeight <= 50)
                valuesStrip.Height = ActualHeight;
            valuesStrip.TimeUnit = TimeUnit;
            valuesStrip.ValueKind = ValueKind;
            // DataSource is assigned last, after the paths, template and range above are in place.
            valuesStrip.DataSource = DataSource;
        }

    }

}
