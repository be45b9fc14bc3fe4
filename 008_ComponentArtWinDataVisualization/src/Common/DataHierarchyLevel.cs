/*
 * Defines one depth of the tree: a level turns an input item into a label and may contribute
 * implied aggregation rules. The base returns null for both, so a base level stops
 * ProcessInputItem at its depth and adds no rules; subclasses supply real labels.
 * DataHierarchyLevelCollection is a plain ordered list whose order is the tree's depth order.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System.Collections.ObjectModel;
    using System.Windows;

    /// <summary>
    /// Implements a level of a <c>DataHierarchy</c>.
    /// </summary>
    public class DataHierarchyLevel : DependencyObject
    {
        #region Public constructors

        public DataHierarchyLevel()
        {
        }

        #endregion Public constructors

        #region Public properties (2)

        /// <summary>
        /// Gets or sets the hierarchy.
        /// </summary>
        /// <value>The hierarchy.</value>
        public DataHierarchy Hierarchy
        {
            // Assigned by PrepareLevels before labels are requested.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id
        {
            // Matched by DataHierarchy.GetLevel; duplicate ids resolve to the first level.
            get;
            set;
        }

        #endregion Public properties

        #region Public methods (2)

        /// <summary>
        /// Gets the label for specified input data item.
        /// </summary>
        /// <param name="inputDataItem">The input data item.</param>
        /// <returns>Label for the specified data item.</returns>
        public virtual object GetLabel(object inputDataItem)
        {
            // A null label stops the descent at this level; non-null labels are matched with
            // object.Equals, so labels need value equality.
            return null;
        }

        /// <summary>
        /// Gets the aggregation rules implied by this level. The most common
        /// example is the date on which data is aggregated in case of
        /// date/time data hierarchy.
        /// </summary>
        /// <returns>
        /// Collection of implied aggregation rules.
        /// </returns>
        public virtual Collection<DataHierarchyAggregationRule> GetImpliedAggregationRules()
        {
            // Null means no rules; DataHierarchy skips null results.
            return null;
        }

        #endregion Public methods
    }

    /// <summary>
    /// Collection of data hierarchy levels.
    /// </summary>
    public class DataHierarchyLevelCollection : Collection<DataHierarchyLevel>
    {
        public DataHierarchyLevelCollection()
        { }
    }
}
