/*
 * Specializes the hierarchy for dates. It builds one level per time unit flagged in
 * TimeContext.Levels, from Decade down to Second, and keeps those levels after any other levels.
 * It collapses the tree at the chosen TimeUnit and adds a First rule on DatePropertyName so every
 * output item carries a date. After the frontier is built, it merges neighbouring output items
 * whose time labels are equal and sets each node's X range from its time label's Start and End
 * rather than from widths.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System.Collections.ObjectModel;
    using System.Windows;

    /// <summary>
    /// Defines an aggregation/display hierarchy of date/time.
    /// </summary>
    public class DataHierarchyDateTime : DataHierarchy
    {
        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataHierarchyDateTime"/> class.
        /// </summary>
        public DataHierarchyDateTime()
            : base()
        {
        }

        #endregion Public constructors

        #region Public properties (3)

        /// <summary>
        /// Gets a value indicating whether to use position on
        /// axis based on node width or time duration.
        /// </summary>
        public override bool UseNodeWidthForPositioning
        {
            get
            {
                // False makes RefreshOutputDataSet skip width-based placement; OnFrontierCreated
                // sets the X range from time labels instead.
                return false;
            }
        }

        /// <summary>
        /// DependencyProperty TimeUnit
        /// </summary>
        public static readonly DependencyProperty TimeUnitProperty =
                              DependencyProperty.Register("TimeUnit",
                              typeof(TimeUnit),
                              typeof(DataHierarchyDateTime),
                              new PropertyMetadata(TimeUnit.Root,
                                                   new PropertyChangedCallback(OnTimeUnitChanged)));

        /// <summary>
        /// Gets or sets the granularity.
        /// </summary>
        /// <value>The granularity.</value>
        public TimeUnit TimeUnit
        {
            get
            {
                return (TimeUnit)this.GetValue(TimeUnitProperty);
            }
            set
            {
                this.SetValue(TimeUnitProperty, value);
            }
        }

        /// <summary>
        /// Called when TimeUnit in dependency property is changed.
        /// </summary>
        /// <param name="o">The dependency object whose time unit changed.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnTimeUnitChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataHierarchyDateTime dhdt = (DataHierarchyDateTime)o;

            if (e.NewValue == null)
            {
                return;
            }

            // Levels are rebuilt and the tree is collapsed again at the new unit before the
            // refresh is queued.
            dhdt.InvalidateLevels();
            dhdt.InvalidateDataSet("TimeUnitChanged");
        }

        /// <summary>
        /// DependencyProperty DatePropertyName.
        /// </summary>
        public static readonly DependencyProperty DatePropertyNameProperty =
                              DependencyProperty.Register("DatePropertyName",
                              typeof(string),
                              typeof(DataHierarchyDateTime),
                              new PropertyMetadata(null,
                                                   new PropertyChangedCallback(OnDatePropertyNameChanged)));

        /// <summary>
        /// Gets or sets the name of the date/time property.
        /// </summary>
        /// <value>The name of the property.</value>
        public string DatePropertyName
        {
            get
            {
                return (string)this.GetValue(DatePropertyNameProperty);
            }
            set
            {
                this.SetValue(DatePropertyNameProperty, value);
            }
        }

        /// <summary>
        /// Called when DatePropertyName in dependency property is changed.
        /// </summary>
        /// <param name="o">The dependency object whose date property name changed.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnDatePropertyNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataHierarchyDateTime dhdt = (DataHierarchyDateTime)o;
        }

        #endregion Public properties

        #region Public methods (4)

        /// <summary>
        /// Gets the aggregation rules implied by time granularity.
        /// </summary>
        /// <returns>
        /// Collection of implied aggregation rules.
        /// </returns>
        public override Collection<DataHierarchyAggregationRule> GetImpliedAggregationRules()
        {
            // The date rule is appended after the level rules; a new rule object is made on each
            // call, so its cached accessors start empty on each refresh.
            Collection<DataHierarchyAggregationRule> result = base.GetImpliedAggregationRules();
            result.Add(new DataHierarchyAggregationRule()
            {
                PropertyName = this.DatePropertyName,
                Rule = AggregationKind.First
            });

            return result;
        }
        
        /// <summary>
        /// Prepares the levels after layout (when sizes have been determined, e.g. Actual... properties
        /// of the underlying element are valid).
        /// </summary>
        public override void PrepareLevels()
        {
            // The base call runs first so every level already points back to this hierarchy.
            base.PrepareLevels();

            /* Move node-level levels at the end */
            DataHierarchyLevelCollection levelsToMove = new DataHierarchyLevelCollection();

            // Levels are gathered first and removed in a second pass, since removing items from
            // Levels while enumerating it would break the enumeration.
            foreach (DataHierarchyLevel dashboardLevel in Levels)
            {
                if (dashboardLevel is DataHierarchyLevelDateTime)
                {
                    levelsToMove.Add(dashboardLevel);
                }
            }

            foreach (DataHierarchyLevelDateTime dashboardLevel in levelsToMove)
            {
                Levels.Remove(dashboardLevel);
            }

            foreach (DataHierarchyLevelDateTime dashboardLevel in levelsToMove)
            {
                // Re-adding moves date/time levels behind the other levels in their original
                // order; for example, [Year, Custom, Month] becomes [Custom, Year, Month].
                Levels.Add(dashboardLevel);
            }
        }

        /// <summary>
        /// Invalidates the hierarchy levels. The levels will be recreated
        /// on next pass of the data hierarchy.
        /// </summary>
        public override void InvalidateLevels()
        {
            // Coarse to fine: the order here becomes the tree's depth order.
            TimeUnit[] levels = new TimeUnit[]
            {
                TimeUnit.Decade,
                TimeUnit.Year,
                TimeUnit.Quarter,
                TimeUnit.Month,
                TimeUnit.Week,
                TimeUnit.Day,
                TimeUnit.Hour,
                TimeUnit.Minute,
                TimeUnit.Second,
            };

            if (this.Levels == null)
            {
                this.Levels = new DataHierarchyLevelCollection();
            }
            else
            {
                /* remove previous level items */
                while (Levels.Count > 0 && Levels[Levels.Count - 1] is DataHierarchyLevelDateTime)
                {
                    Levels.RemoveAt(Levels.Count - 1);
                }
            }

            // TimeUnit values are tested as bit flags; for example, a mask of Year | Month | Day
            // adds three levels in that order.
            TimeUnit levelsMask = TimeContext.Levels;

            for (int i = 0; i < levels.Length; i++)
            {
                TimeUnit level = levels[i];

                if ((levelsMask & level) != 0)
                {
                    DataHierarchyLevelDateTime dashboardLevel = new DataHierarchyLevelDateTime()
                    {
                        Hierarchy = this,
                        TimeUnit = level
                    };

                    this.Levels.Add(dashboardLevel);
                }
            }

            // The existing tree is collapsed at the current TimeUnit so the next frontier stops at
            // that unit.
            this.CollapseAtCurrentTimeLevel(Root);
        }

        /// <summary>
        /// Collapses time axis at the current time level.
        /// </summary>
        /// <param name="node">The tree.</param>
        private void CollapseAtCurrentTimeLevel(DataHierarchyNode node)
        {
            // With TimeUnit.Root no node's Expanded state is changed.
            if (this.TimeUnit != TimeUnit.Root)
            {
                TimeNode timeNode = node.Label as TimeNode;

                if (timeNode != null && timeNode.TimeUnit == this.TimeUnit)
                {
                    // A node at the chosen unit becomes a frontier entry, and its subtree is left
                    // as it is.
                    node.Expanded = false;
                    return;
                }
                else
                {
                    // Every node above the chosen unit is expanded; for example, with TimeUnit
                    // Month the root, year and quarter nodes are expanded and the month nodes are
                    // collapsed, giving one output item per month.
                    node.Expanded = true;

                    for (int i = 0; i < node.Children.Count; i++)
                    {
                        CollapseAtCurrentTimeLevel(node.Children[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Called when output data set is created. Combines nodes that were
        /// split because of uneven hierarchy.
        /// </summary>
        /// <param name="outputDataSet">The output data set.</param>
        public override void OnFrontierCreated(Collection<object> outputDataSet)
        {
            /* nothing to do */
            if (outputDataSet == null || outputDataSet.Count == 0)
            {
                return;
            }

            /* check for combining */
            DataHierarchyNode previousNode = null;

            Collection<int> toBeCombined = new Collection<int>();

            // The name must match the Node property that DataHierarchy adds to every result type.
            this.nodePI = new GenericPropertyInfo("Node");

            /* we need to iterate though all the output data items to find out
             * whether any new ones need to be created out of existing pieces */
            for (int i = 0; i < outputDataSet.Count; i++)
            {
                object item = outputDataSet[i];
                DataHierarchyNode node = nodePI.GetValue(item) as DataHierarchyNode;
                TimeNode nodeTimeNode = node.Label as TimeNode;

                if (previousNode != null)
                {
                    TimeNode previousNodeTimeNode = previousNode.Label as TimeNode;

                    if (nodeTimeNode.Equals(previousNodeTimeNode))
                    {
                        // An adjacent pair is recorded by its lower index, so three equal labels
                        // in a row record two pairs.
                        toBeCombined.Add(i - 1);
                    }
                }

                /* since this method is called before the axis limits are set,
                 * it's safe to add XMinimum, XMaximum values here as they have
                 * no significance for aggregation/grouping. */
                node.XMinimum = nodeTimeNode.Start;
                // Positions come from the time label, so the X axis reflects time rather than node
                // count.
                node.XMaximum = nodeTimeNode.End;
                
                previousNode = node;
            }

            /* now go from top (highest index) to bottom, doing actual
             * combinations */
            if (toBeCombined.Count > 0)
            {
                // Merging from the highest index down keeps the lower recorded indices valid. For
                // example, labels A, B, B, B give pairs 1 and 2: merging 2 and 3 first, then 1
                // with that result, leaves A and a single B.
                for (int i = toBeCombined.Count - 1; i >= 0; i--)
                {
                    int rootIndex = toBeCombined[i];
                    object combinedItem = this.JoinDataItems(outputDataSet[rootIndex],
                                                             outputDataSet[rootIndex + 1]);

                    outputDataSet.RemoveAt(rootIndex);
                    outputDataSet.RemoveAt(rootIndex);
                    // The two items are replaced by one at the same position, so output order is
                    // preserved.
                    outputDataSet.Insert(rootIndex, combinedItem);
                }
            }
        }

        /// <summary>
        /// Joins the data items into one (re-aggregation).
        /// </summary>
        /// <param name="item1">The item1.</param>
        /// <param name="item2">The item2.</param>
        /// <returns>Joined data items.</returns>
        private object JoinDataItems(object item1, object item2)
        {
            // nodePI is set by OnFrontierCreated, which must run before this method.
            DataHierarchyNode node1 = nodePI.GetValue(item1) as DataHierarchyNode;
            DataHierarchyNode node2 = nodePI.GetValue(item2) as DataHierarchyNode;

            /* create a new node from the nodes of two items of
             * the same hash (that need to be joined) */
            DataHierarchyNode tempNode = new DataHierarchyNode()
            {
                Label = node1.Label,
                Parent = node1.Parent,
                Expanded = node1.Expanded
            };

            /* move the nodes to temp node (aggregate code doesn't work
             * on output data unless it's "unaggregated" ;-) */
            for (int i = 0; i < node1.Children.Count; i++)
            {
                // Children and stored items of both nodes are gathered, the first node's before
                // the second's, so AggregateNode can aggregate them as one group.
                tempNode.Children.Add(node1.Children[i]);
            }

            for (int i = 0; i < node2.Children.Count; i++)
            {
                tempNode.Children.Add(node2.Children[i]);
            }

            for (int i = 0; i < node1.InputDataCollection.Count; i++)
            {
                tempNode.InputDataCollection.Add(node1.InputDataCollection[i]);
            }

            for (int i = 0; i < node2.InputDataCollection.Count; i++)
            {
                tempNode.InputDataCollection.Add(node2.InputDataCollection[i]);
            }

            // Both nodes share an equal time label, so the first node's Start and End cover the
            // merged item.
            tempNode.XMinimum = (node1.Label as TimeNode).Start;
            tempNode.XMaximum = (node1.Label as TimeNode).End;

            // When neither node stores items directly, AggregateNode collects the leaf items
            // through the gathered children.
            object result = this.AggregateNode(tempNode);

            return result;
        }

        /// <summary>
        /// Stores the node PI.
        /// </summary>
        private GenericPropertyInfo nodePI;

        #endregion Public methods
    }
}
