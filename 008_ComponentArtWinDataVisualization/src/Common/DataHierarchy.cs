/*
 * Builds a tree of nodes from an enumerable data source, with one tree depth per entry in Levels:
 * each input item walks down by the label its level returns, and the deepest node reached keeps
 * the item. Changes to the source or time context queue a refresh on the dispatcher. The refresh
 * merges implied and explicit aggregation rules, builds a result type from the first input item,
 * and collects the frontier of collapsed or childless nodes. It turns each frontier node into one
 * aggregated object and publishes OutputDataSet. Two flags keep at most one refresh queued and
 * ignore new requests while a refresh runs. Subclasses hook in through PrepareLevels,
 * InvalidateLevels, GetImpliedAggregationRules and OnFrontierCreated.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    /// <summary>
    /// Defines the base class for a data hierarchy. Data hierarchies are responsible for
    /// organizing the input data, aggregating it (if needed) and populating the output
    /// data set.
    /// </summary>
    [ContentProperty("Levels")]
    public class DataHierarchy : Control
    {
        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataHierarchy"/> class.
        /// </summary>
        public DataHierarchy()
            : base()
        {
            // Assigning TimeContext raises OnTimeContextChanged, so InvalidateLevels and
            // InvalidateDataSet already run here, before Root and Levels are assigned below; the
            // refresh this queues returns early because the control is not loaded yet.
            this.TimeContext = new TimeContext();

            // Root has no input item and no label; every descent in ProcessInputItem and every
            // frontier walk starts from it, and GetData uses it when no parent is given.
            this.Root = this.CreateNode(null);
            this.Root.Hierarchy = this;

            // Any level collection built by an InvalidateLevels override during the TimeContext
            // assignment above is replaced here; date/time levels are built again when
            // PopulateFromInputData calls InvalidateLevels.
            this.Levels = new DataHierarchyLevelCollection();
            this.AggregationRules = new Collection<DataHierarchyAggregationRule>();

            // RefreshOutputDataSet does nothing until isLoaded is true, so the first real refresh
            // is queued from the Loaded handler.
            this.Loaded += this.DataHierarchy_Loaded;
        }

        /// <summary>
        /// Handles the Loaded event of the DataHierarchy control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DataHierarchy_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is set before InvalidateDataSet so the refresh queued below is not skipped
            // as "not loaded".
            this.isLoaded = true;

            // Detaching makes the handler run once; later reloads do not queue further refreshes
            // through it.
            this.Loaded -= this.DataHierarchy_Loaded;

            this.InvalidateDataSet("Loaded");
        }

        #endregion Public constructors

        #region Public properties (30)

        /// <summary>
        /// DependencyProperty DataSource
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
                              DependencyProperty.Register("DataSource",
                              typeof(object),
                              typeof(DataHierarchy),
                              new PropertyMetadata(null,
                                                   new PropertyChangedCallback(OnDataSourceChanged)));

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>The data source.</value>
        public object DataSource
        {
            get
            {
                return this.GetValue(DataSourceProperty);
            }
            set
            {
                this.SetValue(DataSourceProperty, value);
            }
        }

        /// <summary>
        /// Called when DataSource in dependency property is changed.
        /// </summary>
        /// <param name="o">The dependency object whose data source changed.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnDataSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataHierarchy dh = (DataHierarchy)o;

            // Trace appends to the DebugTrace dependency property, so anything bound to DebugTrace
            // sees each message.
            dh.Trace("Data Hierarchy: Data souce set: " + (e.NewValue == null ? "null" : e.NewValue.ToString()));
            // A value that is not IEnumerable arrives as null, which clears the tree but queues no
            // refresh, so OutputDataSet keeps its previous contents.
            dh.PopulateFromInputData(e.NewValue as IEnumerable);
        }

        /// <summary>
        /// DependencyProperty OutputDataSet
        /// </summary>
        public static readonly DependencyProperty OutputDataSetProperty =
                              DependencyProperty.Register("OutputDataSet",
                              typeof(Collection<object>),
                              typeof(DataHierarchy),
                              new PropertyMetadata(null,
                                                   new PropertyChangedCallback(OnOutputDataSetChanged)));

        /// <summary>
        /// Gets or sets the output data set.
        /// </summary>
        /// <value>The output data set.</value>
        public Collection<object> OutputDataSet
        {
            get
            {
                return (Collection<object>)this.GetValue(OutputDataSetProperty);
            }
            set
            {
                this.SetValue(OutputDataSetProperty, value);
            }
        }

        /// <summary>
        /// Called when OutputDataSet in dependency property is changed.
        /// </summary>
        /// <param name="o">The dependency object whose output data set changed.</param>
        /// <param name="e">The event arguments.</param>
        [SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Expected by framework")]
        [SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "o", Justification = "Expected by framework")]
        private static void OnOutputDataSetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataHierarchy dh = (DataHierarchy)o;
        }

        /// <summary>
        /// DependencyProperty TimeContext
        /// </summary>
        public static readonly DependencyProperty TimeContextProperty =
                              DependencyProperty.Register("TimeContext",
                              typeof(TimeContext),
                              typeof(DataHierarchy),
                              new PropertyMetadata(null,
                                                   new PropertyChangedCallback(OnTimeContextChanged)));

        /// <summary>
        /// Gets or sets the time context.
        /// </summary>
        /// <value>The time context.</value>
        public TimeContext TimeContext
        {
            get
            {
                return (TimeContext)this.GetValue(TimeContextProperty);
            }
            set
            {
                this.SetValue(TimeContextProperty, value);
            }
        }

        /// <summary>
        /// Called when TimeContext in dependency property is changed.
        /// </summary>
        /// <param name="o">The dependency object whose time context changed.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnTimeContextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataHierarchy dh = (DataHierarchy)o;
            // Levels are rebuilt before the refresh is queued so the refresh sees the new level
            // set; the tree itself is only refilled by PopulateFromInputData.
            dh.InvalidateLevels();
            dh.InvalidateDataSet("TimeContextChanged");
        }

        /// <summary>
        /// DependencyProperty Levels
        /// </summary>
        public static readonly DependencyProperty LevelsProperty =
                              DependencyProperty.Register("Levels",
                              typeof(DataHierarchyLevelCollection),
                              typeof(DataHierarchy),
                              new PropertyMetadata(null,
                                                   new PropertyChangedCallback(OnLevelsChanged)));

        /// <summary>
        /// Gets or sets the levels.
        /// </summary>
        /// <value>The levels.</value>
        public DataHierarchyLevelCollection Levels
        {
            get
            {
                return (DataHierarchyLevelCollection)this.GetValue(LevelsProperty);
            }
            set
            {
                this.SetValue(LevelsProperty, value);
            }
        }

        /// <summary>
        /// Called when Levels in dependency property is changed.
        /// </summary>
        /// <param name="o">The dependency object whose levels changed.</param>
        /// <param name="e">The event arguments.</param>
        [SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Expected by framework")]
        [SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "o", Justification = "Expected by framework")]
        private static void OnLevelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataHierarchy dh = (DataHierarchy)o;
        }

        /// <summary>
        /// DependencyProperty AggregationRules
        /// </summary>
        public static readonly DependencyProperty AggregationRulesProperty =
                              DependencyProperty.Register("AggregationRules",
                              typeof(Collection<DataHierarchyAggregationRule>),
                              typeof(DataHierarchy),
                              new PropertyMetadata(null,
                                                   new PropertyChangedCallback(OnAggregationRulesChanged)));

        /// <summary>
        /// Gets or sets the aggregation rules.
        /// </summary>
        /// <value>The aggregation rules.</value>
        public Collection<DataHierarchyAggregationRule> AggregationRules
        {
            get
            {
                return (Collection<DataHierarchyAggregationRule>)this.GetValue(AggregationRulesProperty);
            }
            set
            {
                this.SetValue(AggregationRulesProperty, value);
            }
        }

        /// <summary>
        /// Called when AggregationRules in dependency property is changed.
        /// </summary>
        /// <param name="o">The dependency object whose aggregation rules changed.</param>
        /// <param name="e">The event arguments.</param>
        [SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Expected by framework")]
        [SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "o", Justification = "Expected by framework")]
        private static void OnAggregationRulesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataHierarchy dh = (DataHierarchy)o;
        }

        /// <summary>
        /// Gets the data from the hierarcy, optionally starting from the
        /// specific subnode of tree and optionally use specific hierarchy
        /// level for child nodes (can be used to stop aggregation at the
        /// specific level of the tree).
        /// </summary>
        /// <param name="parent">The parent node or <c>null</c> to start from the root.</param>
        /// <param name="dataLevel">The hierarchy level to stop at.</param>
        /// <returns>List of output data items.</returns>
        public Collection<object> GetData(DataHierarchyNode parent, DataHierarchyLevel dataLevel)
        {
            // A null parent means the whole tree, starting from Root.
            if (parent == null)
            {
                parent = this.Root;
            }

            // Without a dataLevel, the depth passed to GetSubnodes is the full number of levels.
            int levels = Levels.Count;

            if (dataLevel != null)
            {
                // The depth is the distance between the two levels in Levels; for example, with
                // levels [Year, Month, Day], a parent on the Year level (index 0) and dataLevel
                // Day (index 2), the depth is 2.
                levels = Levels.IndexOf(dataLevel)
                       - Levels.IndexOf(parent.Level);
            }

            Collection<object> result = new Collection<object>();

            foreach (DataHierarchyNode node in parent.GetSubnodes(levels))
            {
                IEnumerable nodeItems = node.GetInputItems();
                // Aggregate returns null for a node without input items, so the result can hold
                // null entries, one position per subnode.
                result.Add(this.Aggregate(nodeItems));
            }

            return result;
        }

        /// <summary>
        /// Gets the level.
        /// </summary>
        /// <param name="levelId">The level id.</param>
        /// <returns>Matching level or <c>null</c>.</returns>
        public DataHierarchyLevel GetLevel(string levelId)
        {
            // A linear scan by Id: with duplicate ids the first level wins, and an unknown id
            // gives null.
            foreach (DataHierarchyLevel level in this.Levels)
            {
                if (level.Id == levelId)
                {
                    return level;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the root of data hierarchy.
        /// </summary>
        /// <value>The root of data hierarchy.</value>
        public DataHierarchyNode Root
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether to use position on
        /// axis based on node width.
        /// </summary>
        /// <value>
        ///   <c>true</c> if positioning should use node width; otherwise, <c>false</c>.
        /// </value>
        public virtual bool UseNodeWidthForPositioning
        {
            // When true, RefreshOutputDataSet lays frontier nodes side by side by Width; for
            // example, widths 2, 3, 1 give ranges [0,2], [2,5], [5,6].
            get
            {
                return true;
            }
        }

        /// <summary>
        /// DependencyProperty DebugTrace
        /// </summary>
        public static readonly DependencyProperty DebugTraceProperty =
                              DependencyProperty.Register("DebugTrace",
                              typeof(string),
                              typeof(DataHierarchy),
                              new PropertyMetadata(null,
                                                   new PropertyChangedCallback(OnDebugTraceChanged)));

        /// <summary>
        /// Gets or sets the debug trace.
        /// </summary>
        /// <value>The debug trace.</value>
        public string DebugTrace
        {
            get
            {
                return (string)this.GetValue(DebugTraceProperty);
            }
            set
            {
                this.SetValue(DebugTraceProperty, value);
            }
        }

        /// <summary>
        /// Called when DebugTrace in dependency property is changed.
        /// </summary>
        /// <param name="o">The dependency object whose debug trace changed.</param>
        /// <param name="e">The event arguments.</param>
        [SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Expected by framework")]
        [SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "o", Justification = "Expected by framework")]
        private static void OnDebugTraceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataHierarchy dh = (DataHierarchy)o;
        }

        #endregion Public properties

        #region Public methods (3)

        /// <summary>
        /// Gets the aggregation rules implied by levels and other properties of this data hierarchy.
        /// The most common example is the date on which data is aggregated in case of date/time
        /// data hierarchy.
        /// </summary>
        /// <returns>
        /// Collection of implied aggregation rules.
        /// </returns>
        public virtual Collection<DataHierarchyAggregationRule> GetImpliedAggregationRules()
        {
            // A fresh collection is built on every call, so PrepareActuaAggregationRules can
            // append the explicit rules to it without touching any level's own list.
            Collection<DataHierarchyAggregationRule> result = new Collection<DataHierarchyAggregationRule>();

            foreach (DataHierarchyLevel level in Levels)
            {
                Collection<DataHierarchyAggregationRule> levelRules = level.GetImpliedAggregationRules();

                // Levels that return null contribute nothing; rule order follows the order of
                // Levels.
                if (levelRules != null)
                {
                    foreach (DataHierarchyAggregationRule rule in levelRules)
                    {
                        result.Add(rule);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called when output data set is created. Can be used by the overridden class to further
        /// manipulate it (for example, to combine nodes in case of uneven date/time hierarchy).
        /// </summary>
        /// <param name="outputDataSet">The output data set.</param>
        public virtual void OnFrontierCreated(Collection<object> outputDataSet)
        { }

        /// <summary>
        /// Invalidates the hierarchy levels. The levels will be recreated
        /// on next pass of the data hierarchy.
        /// </summary>
        public virtual void InvalidateLevels()
        { }

        /// <summary>
        /// Invalidates the data set. The output data set will be refreshed
        /// during the next layout pass.
        /// </summary>
        /// <param name="reason">The reason.</param>
        public void InvalidateDataSet(string reason)
        {
            // At most one refresh is queued at a time, and requests made while a refresh runs are
            // dropped, so hooks such as OnFrontierCreated cannot start another pass by
            // invalidating.
            if (!this.isRefreshDataSetScheduled && !this.isRefreshInProgress)
            {
                this.Trace("Data Hierarchy.InvalidateDataSet(" + reason + "): Data set invalidated - processing scheduled.");
                this.isRefreshDataSetScheduled = true;
                // The refresh runs later on the control's dispatcher, so several invalidations in
                // one pass produce a single rebuild.
                this.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                this.RefreshOutputDataSet();
                                            }));
            }
        }

        /// <summary>
        /// Populates the hierarchy with the specified input data.
        /// </summary>
        /// <param name="inputData">The input data set.</param>
        internal void PopulateFromInputData(IEnumerable inputData)
        {
            // InvalidateLevels runs before PrepareLevels so that rebuilt levels get their
            // Hierarchy set and, in the date/time subclass, are moved behind any other levels
            // before items are placed.
            this.InvalidateLevels();
            this.PrepareLevels();

            /* clear input data - this triggers setting of most
             * of the statistics to zero */
            Root.Children.Clear();

            // With null input the tree stays empty and no refresh is queued.
            if (inputData != null)
            {
                foreach (object inputItem in inputData)
                {
                    // Items are placed in enumeration order, which fixes the order of children and
                    // of each node's stored items.
                    this.ProcessInputItem(inputItem);
                }

                this.InvalidateDataSet("PopuateFromInputData");
            }
        }

        /// <summary>
        /// Creates hierarchy node for the specified input item.
        /// </summary>
        /// <param name="inputItem">The input item.</param>
        /// <returns>Hierarchy node.</returns>
        internal DataHierarchyNode CreateNode(object inputItem)
        {
            // The input item is ignored; every node is a plain DataHierarchyNode, and
            // GetResultingDataItemFactory uses this method to learn the node type for the Node
            // property.
            return new DataHierarchyNode();
        }

        #endregion Public methods

        #region Protected fields (1)

        /// <summary>
        /// Tells whether refresh of the data set has been requested.
        /// </summary>
        protected bool isRefreshDataSetScheduled;

        #endregion Protected fields

        #region Private fields (2)

        /// <summary>
        /// Tells whether the control has been loaded.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Tells whether refresh is currently in progress (to prevent reentrancy
        /// and other onslaughts).
        /// </summary>
        private bool isRefreshInProgress;

        #endregion Private fields

        #region Private methods (9)

        /// <summary>
        /// Processes the input item (puts it in the proper node).
        /// </summary>
        /// <param name="inputItem">The input item.</param>
        private void ProcessInputItem(object inputItem)
        {
            // The item descends one tree depth per level, reusing a child whose label equals the
            // level's label and creating one otherwise. For example, with Year/Quarter/Month
            // levels, an item labelled 2010, Q1, Mar goes Root→2010→Q1→Mar; a later item labelled
            // 2010, Q2 reuses 2010 and adds Q2.
            DataHierarchyNode node = Root;
            DataHierarchyNode leaf = null;

            for (int i = 0; i < Levels.Count; i++)
            {
                object label = Levels[i].GetLabel(inputItem);

                // A null label stops the descent, so the item is stored on the last node reached;
                // when the first level returns null, leaf stays null and the item is not stored at
                // all.
                if (label == null)
                    break;

                /* search among the children of the current node */
                DataHierarchyNode childNode = null;
                // Children are searched linearly with object.Equals, so labels need value equality
                // to be merged into one node.
                for (int j = 0; j < node.Children.Count; j++)
                {
                    DataHierarchyNode other = node.Children[j];
                    if (object.Equals(other.Label, label))
                    {
                        childNode = other;
                        break;
                    }
                }

                if (childNode == null)
                {
                    /* node not found, create it */
                    childNode = this.CreateNode(inputItem);
                    node.Children.Add(childNode);
                }

                /* descend to node */
                childNode.Label = label;
                leaf = childNode;
                node = childNode;
            }

            /* if this is the last column, add input item to input data */
            if (leaf != null)
            {
                // Only the deepest node reached stores the item; inner nodes get their items later
                // through PopulateWithInputData.
                leaf.InputDataCollection.Add(inputItem);
            }
        }

        /// <summary>
        /// Traces the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        protected void Trace(string message)
        {
            /* system time could be useful for measuring performance! */
            DateTime now = DateTime.Now;
            // Messages are prefixed with minutes and seconds including milliseconds; for example,
            // a time of 12:14:07.250 gives "DH[14:07.250] ".
            message = string.Format("DH[{0:00}:{1:00.000}] ", now.Minute, (now.Second + now.Millisecond * 0.001)) + message;
            if (string.IsNullOrEmpty(this.DebugTrace))
                this.DebugTrace = message;
            else
                this.DebugTrace = this.DebugTrace + "\n" + message;
        }

        /// <summary>
        /// Uses the list of input data items to re-create output data set.
        /// </summary>
        internal void RefreshOutputDataSet()
        {
            // The return covers calls made when no refresh was requested through
            // InvalidateDataSet.
            if (!this.isRefreshDataSetScheduled)
            {
                return;
            }

            // The flag is cleared before the early exits below, so a later InvalidateDataSet can
            // queue again even when this pass is skipped.
            this.isRefreshDataSetScheduled = false;

            /* skip pass when DataSource is undefined */
            if (DataSource == null || !this.isLoaded)
            {
                // Without a source or before Loaded the pass is dropped; the Loaded handler and
                // OnDataSourceChanged queue a new one.
                return;
            }

            Trace("Data Hierarchy: RefreshDataSet() invoked.");

            // While this is true, InvalidateDataSet ignores requests.
            this.isRefreshInProgress = true;

            try
            {
                // Rules are rebuilt on every refresh, so changes to AggregationRules or to the
                // levels' implied rules take effect on the next pass.
                this.PrepareActuaAggregationRules();

                Trace("Data Hierarchy: 1 - Aggreation rules preppared.");

                /* create resulting item factory type */
                this.dataItemFactory = this.GetResultingDataItemFactory();

                // The factory is null when DataSource is not enumerable or is empty; then nothing
                // is published and OutputDataSet keeps its previous value.
                if (this.dataItemFactory != null)
                {
                    /* get collection of nodes in the hierarchy that need to be represented on output */
                    Collection<DataHierarchyNode> frontier = new Collection<DataHierarchyNode>();
                    this.PopulateNonexpandedNodes(Root, frontier);

                    Trace("Data Hierarchy: 2 - Frontier populated.");

                    Collection<object> outputDataSet = new Collection<object>();

                    foreach (DataHierarchyNode node in frontier)
                    {
                        // Output order is the depth-first order of the frontier, one aggregated
                        // item per frontier node.
                        outputDataSet.Add(this.AggregateNode(node));
                    }

                    Trace("Data Hierarchy: 3 - Aggregations computed.");

                    // compute position on axis if necessary
                    if (this.UseNodeWidthForPositioning)
                    {
                        double left = 0;

                        for (int i = 0; i < frontier.Count; i++)
                        {
                            var right = left + frontier[i].Width;

                            frontier[i].XMinimum = left;
                            frontier[i].XMaximum = right;

                            left = right;
                        }
                    }

                    Trace("Data Hierarchy: 4 - Frontier created, Count = " + outputDataSet.Count);

                    // Subclasses may merge or replace items here, so the count traced after this
                    // call can be lower than the one traced before it.
                    this.OnFrontierCreated(outputDataSet);

                    Trace("Data Hierarchy: 5 - Output data set created, Count = " + outputDataSet.Count);

                    // The set is published only after the hook has run, so bindings never see the
                    // unmerged list.
                    this.OutputDataSet = outputDataSet;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an unreadable rule property reported by
                // GetResultingDataItemFactory, is written to DebugTrace, and OutputDataSet is left
                // unchanged.
                Trace("Exception: " + ex.Message);
                Trace(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Trace("Inner: " + ex.InnerException.Message);
                }
            }
            
            // The flag is cleared on both the normal and the failure path, since the catch does
            // not rethrow.
            this.isRefreshInProgress = false;
        }
        
        /// <summary>
        /// Prepares the levels after layout (when sizes have been determined, e.g. Actual... properties
        /// of the underlying element are valid).
        /// </summary>
        public virtual void PrepareLevels()
        {
            // Each level gets a back-reference to this hierarchy before any GetLabel call.
            foreach (DataHierarchyLevel level in Levels)
            {
                level.Hierarchy = this;
            }
        }

        /// <summary>
        /// Prepares a list of actual aggregation rules based on rules given in AggregationRules
        /// collection and rules implied by the current state of the data hierarchy.
        /// </summary>
        private void PrepareActuaAggregationRules()
        {
            // Implied rules come first and explicit AggregationRules are appended after them; the
            // list is replaced, never added to, so rules do not pile up across refreshes.
            this.actualAggregationRules = this.GetImpliedAggregationRules();

            foreach (DataHierarchyAggregationRule rule in this.AggregationRules)
            {
                this.actualAggregationRules.Add(rule);
            }
        }
    
        /// <summary>
        /// Name of the node property
        /// </summary>
        private string nodePropertyName = "Node";

        /// <summary>
        /// Name of the input records property
        /// </summary>
        private string inputRecordsPropertyName = "InputRecords";

        /// <summary>
        /// Creates an instance of  type that contains all of the necessary
        /// fields to hold results of the aggregation.
        /// </summary>
        /// <returns>Result type.</returns>
        private DynamicType GetResultingDataItemFactory()
        {
            /* aggregated object should have both node reference + all
             * of the aggregated fields + collection of input records
             * that it aggregates */
            DynamicType typeFactory = new DynamicType();

            // Each result object carries a Node property, typed as the node class, that points
            // back to the tree node it was aggregated from.
            typeFactory.AddProperty(this.nodePropertyName, this.CreateNode(null).GetType());

            IEnumerable inputDataSource = DataSource as IEnumerable;

            object firstInputDataItem = null;
            IEnumerator inputDataSourceEnumerator = inputDataSource == null ? null : inputDataSource.GetEnumerator();
            
            // An empty or non-enumerable source gives no factory, and Aggregate then returns null.
            if (inputDataSource == null || !inputDataSourceEnumerator.MoveNext())
            {
                return null;
            }

            // Only the first item is inspected, so the result property types come from that item's
            // properties.
            firstInputDataItem = inputDataSourceEnumerator.Current;

            foreach (DataHierarchyAggregationRule rule in this.actualAggregationRules)
            {
                GenericPropertyInfo property = new GenericPropertyInfo(rule.PropertyName);
                if (!property.CanRead(firstInputDataItem))
                {
                    // A rule naming a property the first item lacks stops the whole refresh; the
                    // exception is caught and traced in RefreshOutputDataSet.
                    throw new Exception("DataHierarchy cannot read property '"
                        + rule.PropertyName + "' from data source.");
                }

                // The result property is named by ActualResultName but typed like the source
                // property, matching the conversion back to the source type in SetAggregate.
                typeFactory.AddProperty(rule.ActualResultName, property.PropertyType);
            }

            // InputRecords holds the records each output item was built from; AggregateNode fills
            // it.
            typeFactory.AddProperty(this.inputRecordsPropertyName, typeof(Collection<object>));

            return typeFactory;
        }

        /// <summary>
        /// Populates the frontier - list of the nodes that need to be represented
        /// on the output axis.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="collection">The collection.</param>
        private void PopulateNonexpandedNodes(DataHierarchyNode node, Collection<DataHierarchyNode> collection)
        {
            // Depth-first walk: a collapsed or childless node becomes one frontier entry, and its
            // descendants are skipped. For example, Root with 2010 collapsed and 2011 expanded
            // into Q1 and Q2 gives [2010, Q1, Q2].
            if (!node.Expanded || node.Children.Count == 0)
            {
                collection.Add(node);
            }
            else
            {
                for (int i = 0; i < node.Children.Count; i++)
                {
                    this.PopulateNonexpandedNodes(node.Children[i], collection);
                }
            }
        }

        /// <summary>
        /// Aggregates the node and returns a data item that contains aggregation results.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>A data item that contains aggregation results.</returns>
        internal object AggregateNode(DataHierarchyNode node)
        {
            // Leaf nodes use their own stored items; inner nodes have none and collect all
            // descendant items instead.
            Collection<object> inputItems = node.InputDataCollection;

            if (inputItems.Count == 0)
            {
                inputItems = new Collection<object>();
                this.PopulateWithInputData(node, inputItems);
            }

            // Aggregate works on the combined list, so a collapsed year node totals the records of
            // all its months.
            object result = this.Aggregate(inputItems);

            /* set the node */
            GenericPropertyInfo nodePI = new GenericPropertyInfo(this.nodePropertyName);
            GenericPropertyInfo inputPI = new GenericPropertyInfo(this.inputRecordsPropertyName);

            if (nodePI != null)
            {
                // The Node and InputRecords properties are set after the rules run, so rule
                // results and back-references appear together on one object.
                nodePI.SetValue(result, node);
            }

            if (inputPI != null)
            {
                inputPI.SetValue(result, inputItems);
            }

            return result;
        }

        /// <summary>
        /// Populates the collection (recursively) with input data items.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="collection">The collection.</param>
        private void PopulateWithInputData(DataHierarchyNode node, Collection<object> collection)
        {
            // Collection stops at the first node that holds items; the children of such a node are
            // not visited, and the order follows the tree's depth-first order.
            if (node.InputDataCollection.Count > 0)
            {
                for (int i = 0; i < node.InputDataCollection.Count; i++)
                {
                    collection.Add(node.InputDataCollection[i]);
                }
            }
            else
            {
                for (int i = 0; i < node.Children.Count; i++)
                {
                    this.PopulateWithInputData(node.Children[i], collection);
                }
            }
        }

        /// <summary>
        /// Aggregates the specified collection of items and returns an aggregated
        /// data item that can be used for charting.
        /// </summary>
        /// <param name="inputItems">The input items.</param>
        /// <returns>Aggregated data item.</returns>
        internal object Aggregate(IEnumerable inputItems)
        {
            // The lazy setup lets callers such as GetData aggregate before any refresh has built
            // the rules and the factory.
            if (this.dataItemFactory == null)
            {
                this.PrepareActuaAggregationRules();
                this.dataItemFactory = this.GetResultingDataItemFactory();
            }

            // MoveNext on a fresh enumerator only tests for emptiness; each rule enumerates the
            // items again in SetAggregate.
            if (inputItems == null || !inputItems.GetEnumerator().MoveNext() || this.dataItemFactory == null)
            {
                return null;
            }

            object result = this.dataItemFactory.CreateInstance();

            foreach (DataHierarchyAggregationRule rule in this.actualAggregationRules)
            {
                // Each rule writes one property of the new instance, in the order set by
                // PrepareActuaAggregationRules.
                rule.SetAggregate(result, inputItems);
            }

            return result;
        }

        /// <summary>
        /// List of currently active aggregation rules
        /// </summary>
        private Collection<DataHierarchyAggregationRule> actualAggregationRules;

        /// <summary>
        /// The factory of type where the result of aggregated data is created.
        /// </summary>
        private DynamicType dataItemFactory;

        #endregion Private methods
    }
}
